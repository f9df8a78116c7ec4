/*
 * Code-behind for a utilities page that binds to its own status, progress and mode properties.
 * Button handlers open support addresses built from stored settings, reset settings, toggle kiosk
 * mode, start a server search, and push viewer pages for logs, pricer items and the database. The
 * data layer reports progress through an event that feeds the Progress property. The page shares
 * its navigation object with the pages it opens, and it returns by modal or stack pop depending on
 * how it was shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using LanvaTix.Data;
using LanvaTix.ViewModels;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Utilities : ContentPage
    {
        DataLayer dataSource;
        INavigation navigation;
        bool _devMode = false;
        string dataStatus;
        string modelStatus;
        float progress;
        public Utilities(DataLayer dataSource, INavigation navigation)
        {
            InitializeComponent();
            this.navigation = navigation;
            this.dataSource = dataSource;
            // Each percentage the data layer reports is turned into the 0-to-1 Progress value that
            // the bound progress bar reads.
            this.dataSource.ProgressPercent += ProgressPercentUpdate;
            // The page is its own binding source, so XAML bindings resolve to DataStatus,
            // ModelStatus, Progress and DevModeString on this class.
            this.BindingContext = this;
            ModelStatus = "Utilities";
            NavigationPage.SetHasNavigationBar(this, false);
        }

        #region Private Methods
        private void OnbuttonSupport1Clicked(object sender, EventArgs e)
        {
            // Launcher hands the built address to the system's default handler; the returned task
            // is not awaited.
            Launcher.OpenAsync(support1ScreenConnect);
        }
        private void OnbuttonSupport2Clicked(object sender, EventArgs e)
        {
            Launcher.OpenAsync(support2ScreenConnect);
        }
        private void OnbuttonDownloadsClicked(object sender, EventArgs e)
        {
            Launcher.OpenAsync(support2Website);
        }
        private void OnbuttonScreenConnectClicked(object sender, EventArgs e)
        {
            // The file path is appended to the support2 website base, so in developer mode the LAN
            // host from settings is used instead of the public one.
            Launcher.OpenAsync(support2Website + "/ScreenConnect_23.3.14916.8657_Release.apk");
        }

        private void OnbuttonCPWebsiteClicked(object sender, EventArgs e)
        {
            Launcher.OpenAsync("http://pos-vendor.example");
        }

        private void OnbuttonResetSettingsClicked(object sender, EventArgs e)
        {
            dataSource.SettingMan.ResetSettingsToDefault();
            this.ModelStatus = "Settings Reset";
        }
        private void OnbuttonResetLabelSettingsClicked(object sender, EventArgs e)
        {
            dataSource.SettingMan.ResetSettingsToDefault("Labels");
            this.ModelStatus = "Label Settings Reset";
        }
        private void OnbuttonCloseClicked(object sender, EventArgs e)
        {
            Pop();
        }

        private async void OnbuttonKioskClicked(object sender, EventArgs e)
        {
            try 
            {
                var ehs = new ZebraEnterpriseHomeScreenFileModder();
                // DisplayAlert returns true only when "Toggle" is chosen, and the prompt shows the
                // kiosk state read before any change.
                if (await DisplayAlert("Kiosk Mode", "WARNING: KIOSK MODE is for use with price checkers only. Kiosk Mode may lock you out of your device! Kiosk mode is " + (ehs.KioskModeIsEnabled ? "Enabled" : "Disabled") + "." , "Toggle", "Keep"))
                    ehs.KioskModeIsEnabled = !ehs.KioskModeIsEnabled;
                // This runs whether the user toggled or kept, and it logs whatever state the
                // property reports after the prompt.
                dataSource.LogDataLayerMessage("User has toggled kiosk Mode" + (ehs.KioskModeIsEnabled ? "On" : "Off"));
            } 
            catch (Exception e1) 
            {
                // Any failure reading or writing kiosk state is shown in ModelStatus, prefixed
                // with the current progress percentage.
                UpdateStatusMessage("Kiosk Error: " + e1.Message);
            }
        }
        private async void OnbuttonFindServerClicked(object sender, EventArgs e)
        {
            await dataSource.StartServerIPSearch(5000);
        }

        private async void OnbuttonViewLogsClicked(object sender, EventArgs e)
        {
            var dvm = new ViewModelDisplayInfo(navigation, dataSource);
            var dInfo = new DisplayInfo(dvm, navigation);
            dvm.TitleText = "File Viewer";
            dvm.SubTitleText = "Choose a log file";
            // Data and UI log file entries are merged into one list and then sorted by creation
            // time, oldest first.
            var files =  dataSource.DataLogFileInfos(false);
            files.AddRange( dataSource.UILogFileInfos(false));
            dvm.FileInfoItems = files.OrderBy(o => o.CreationTime).ToList();
            await navigation.PushModalAsync(dInfo);
        }

        private async void OnbuttonViewPricerClicked(object sender, EventArgs e)
        {
            var vm = new ViewModelPricer(dataSource, navigation);
            var pl = new LanvaTix.Views.PricerLink(vm, navigation);
            // Opened the way this page was shown (modal from the price checker's settings), as
            // PricerLink's close pops that way.
            if (dataSource.IsModal(this))
                await navigation.PushModalAsync(pl);
            else
                await navigation.PushAsync(pl);
        }
        private async void OnbuttonViewItemsClicked(object sender, EventArgs e)
        {
            var dvm = new ViewModelDisplayInfo(navigation, dataSource);
            var dInfo = new DisplayInfo(dvm, navigation);
            dvm.TitleText = "Pricer View";
            IEnumerable<Models.Pricer.Item> items = await dataSource.PricerMan.Items.GetAll("S");
            // Items are sorted by ItemId, and each one becomes a line "id name price". For
            // example, item 12 "Soap" priced 1.5 gives "12 Soap 1.5".
            dvm.StringItems = items.OrderBy(o => o.ItemId).Select(s => string.Format("{0} {1} {2}", s.ItemId, s.ItemName, s.Price)).ToList();
            await navigation.PushModalAsync(dInfo);
        }
        private async void OnbuttonDatabaseClicked(object sender, EventArgs e)
        {
            // Errors raised while building the view model or browser page are shown as an alert
            // rather than escaping the async void handler.
            try
            {
                var vm = new ViewModelDataPalm(dataSource, navigation);
                var browser = new PalmItemBrowse(vm);
                await navigation.PushModalAsync(browser);
            }
            catch (Exception m)
            {
                await DisplayAlert("Error:", m.Message, "OK");
            }
        }
        private async void Pop()
        {
            // The page closes the same way it was opened, so a modal presentation is popped from
            // the modal stack and any other is popped from the navigation stack.
            if(dataSource.IsModal(this))
                await navigation.PopModalAsync();
            else
                await navigation.PopAsync();
        }
        #endregion

        #region Properties
        private string support1ScreenConnect
        {
            get { return @"http://" + Support1ScreenConnectURL + @":" + ScreenConnectPort; }
        }
        private string support2ScreenConnect
        {
            // In developer mode the host comes from Support2WebURL, which itself reads the
            // Support2LAN setting when DevMode is on.
            get { return @"http://" + (DevMode ? Support2WebURL : Support2ScreenConnectURL) + @":" + ScreenConnectPort; }
        }
        private string Support1ScreenConnectURL
        {
            get { return dataSource.SettingValue("Support1ScreenConnectURL"); }
        }
        private string Support2ScreenConnectURL
        {
            get { return dataSource.SettingValue("Support2ScreenConnectURL"); }
        }
        private string ScreenConnectPort
        {
            get { return dataSource.SettingValue("ScreenConnectPort"); }
        }            
        private string support1Website
        {
            get { return @"http://" + dataSource.SettingValue("Support1URL"); }
        }
        private string support2Website
        {
            get { return @"http://" + Support2WebURL; }
        }
        private string Support2WebURL
        {
            // DevMode picks between the LAN and public setting, so both support2 website links and
            // the developer-mode ScreenConnect link follow this switch.
            get { return (DevMode ? dataSource.SettingValue("Support2LAN") : dataSource.SettingValue("Support2URL")); }
        }
        public bool DevMode
        {
            get { return _devMode; }
            set 
            { 
                _devMode = value;
                // Only DevModeString is announced because it is the bound text derived from
                // _devMode; no change notice is raised for DevMode itself.
                OnPropertyChanged("DevModeString");
            }
        }
        public string DevModeString
        {
            get { return _devMode ? "Developer Mode" : "Normal Mode"; }
        }

        private void OnbuttonDevClicked(object sender, EventArgs e)
        {
            DevMode = !DevMode;
        }
        private void UpdateDataStatusMessage(string message)
        {
            // The "0." format rounds to a whole number and PadLeft(3) right-aligns it. For
            // example, progress 0.5 gives " 50% message" and progress 1 gives "100% message".
            DataStatus = (progress * 100).ToString("0.").PadLeft(3) + "% " +  message;
        }
        public string DataStatus
        {
            get { return this.dataStatus; }
            set
            {
                // Setting an equal value raises no PropertyChanged, which avoids redundant UI
                // refreshes.
                if (value != this.dataStatus)
                {
                    this.dataStatus = value;
                    OnPropertyChanged();
                }
            }
        }
        private void UpdateStatusMessage(string message)
        {
            // This uses the same percent prefix as UpdateDataStatusMessage but writes to
            // ModelStatus.
            ModelStatus = ((progress * 100).ToString("0.").PadLeft(3) + "% " + message);
        }
        public string ModelStatus
        {
            get { return this.modelStatus; }
            set
            {
                if (value != this.modelStatus)
                {
                    this.modelStatus = value;
                    OnPropertyChanged();
                }
            }
        }
        protected void ProgressPercentUpdate(int percent)
        {
            // Converting to float first avoids integer division. For example, 45 becomes 0.45,
            // where 45 / 100 on ints would give 0.
            float t = percent;
            Progress = t / 100;
        }
        /*  PROPERTY: Progress
        *   DESCRIPTION: A float value from 0 to 1 used to denote
        *   status progress in relation to a Progress Bar
        ******************/
        public float Progress
        {
            get { return progress; }
            set
            {
                // An exact float comparison means a repeated percentage raises no change notice.
                if (progress != value)
                {
                    progress = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion
    }


}
