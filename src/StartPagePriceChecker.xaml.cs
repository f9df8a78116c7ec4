/*
 * Start page that subscribes to a DataLayer's ExecuteCommand event and, on its first appearance,
 * pushes the price-checking page onto the navigation stack. When the HostURL setting is "Setup" or
 * "SRVCP1", it first shows an alert and opens the settings modal before starting live. A
 * "settings" command from the data layer reopens that modal, and a button handler pushes a fresh
 * price-checker page. Status text is set through the main thread, whatever thread raises the
 * command.
 */
using LanvaTix.Data;
using LanvaTix.ViewModels;
using LanvaTix.Views;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPagePriceChecker : ContentPage
    {
        /// <summary>
        /// haveStarted limits the startup path to the first OnAppearing, since the page appears
        /// again whenever pages pushed over it are popped.
        /// </summary>
        DataLayer dataSource; bool haveStarted = false;
        private string startImagePath = "startmaintablet.png";

        public StartPagePriceChecker(DataLayer dataLayer)
        {
            InitializeComponent();
            try
            {
                // A null argument is reported through an alert instead of propagating, and in that
                // case no command handler is subscribed.
                if (dataLayer == null) { throw new System.Exception("Repository is null"); }
                dataSource = dataLayer;
                dataSource.ExecuteCommand += HandleCommand;
            }
            catch (System.Exception ex) { DisplayAlert("Startup Error:", ex.Message, "OK"); }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (!haveStarted) //Previent startup code from executing more than once. Do not do startup in Constructor as startup code can call methods that need entire page to already be loaded (which does not happen in constructor).
            {
                haveStarted = true; //Previent this from executing more than once
                //If start up, open main settings. Otherwise, start normally
                if ((dataSource.SettingValue("HostURL") == "Setup") || (dataSource.SettingValue("HostURL") == "SRVCP1"))
                {
                    await DisplayAlert("First Time Startup", "Scan the left QR code found on the Live Inventory screen of any desktop computer", "OK");
                    // ShowSettings completes once the modal has been pushed, not when it is
                    // closed, so StartLive runs right after the push.
                    await ShowSettings();
                    StartLive();
                }
                else { StartLive(); }
            }
        }
        /// <summary>
        /// Always returns true after the push completes.
        /// </summary>
        public async Task<bool> ShowSettings()
        {
            dataSource.LogUIMessage("Pushing Main Settings Modal.");
            ViewModelSettings viewModel = new ViewModelSettings(dataSource, Navigation, "");
            var page = new SettingsMain(viewModel);
            await Navigation.PushModalAsync(page);
            dataSource.LogUIMessage("Pushed Main Settings Modal.");
            return true;
        }       
        /// <summary>
        /// Each call builds a new view model and PriceChecker page and pushes it, so repeated calls
        /// stack additional pages.
        /// </summary>
        private async void StartLive()
        {
            StatusLabel.Text = "DrasaRa Live Inventory and Product Information";

            ViewModelPriceCheck viewModelPriceCheck = new ViewModelPriceCheck(dataSource);
            PriceChecker page = new PriceChecker(viewModelPriceCheck, Navigation);
            
            await Navigation.PushAsync(page); //Push live home page            
        }
        private async void ReOpenButtonClicked(object sender, System.EventArgs e)
		{
			StartLive();
        }
        public string StartImagePath
        {
            get { return startImagePath; }
            // A null assignment is ignored, keeping the previous path and raising no change
            // notification.
            set { if (value != null) { startImagePath = value; OnPropertyChanged("StartImagePath"); } }
        }
        public async void HandleCommand(string command)
        {
            UpdateStatusMessage("Barcode Command:" + command);
            // The comparison ignores case, so "SETTINGS" also opens the modal; any other command
            // only updates the status label.
            if (command.Equals("settings", System.StringComparison.OrdinalIgnoreCase))
            {
                await ShowSettings();
            }
        }        
        private void UpdateStatusMessage(string message)
        {
            // The change is queued on the UI thread and this method returns without waiting for
            // it.
            Device.BeginInvokeOnMainThread(() => { StatusLabel.Text = message; });
        }
    }
}
