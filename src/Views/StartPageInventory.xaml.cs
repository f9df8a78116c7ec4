/*
 * Code-behind for the start page: it binds the page to the ViewModelStartPage it is given and
 * hands each tap and button click to an async view-model method. OnAppearing checks for a local
 * database, turns the store info timer on, enables the scanner and warns on low battery.
 * OnDisappearing turns the timer off again, so it runs only while the page is shown.
 */
using System;
using Honeywell.AIDC.CrossPlatform;
using LanvaTix.Data;
using LanvaTix.Views;
using LanvaTix.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPageInventory : ContentPage
    {
        /// <summary>
        /// Held so the lifecycle overrides and every handler below can reach the same view model
        /// that the XAML binds to.
        /// </summary>
        private ViewModelStartPage viewModel;
        private DataLayer dsource;
        private bool betaMessagehasAppeared = false;
        private bool hasAppeared = false;
        public StartPageInventory(ViewModelStartPage viewModel)
        {
            InitializeComponent();
            try
            {
                this.viewModel = viewModel;
                viewModel.Navigation = Navigation;          //  connect the Navigation to the model
                this.BindingContext = viewModel;          //  Contact the model to the xaml view

                // This alert is not awaited, so construction still finishes; OnAppearing repeats
                // the check and leaves the page.
                if (viewModel.DataSource == null)
                {
                    DisplayAlert("Startup Error", "No local database", "OK");
                }

            }
            catch (Exception ex)
            {
                DisplayAlert("Startup Error", ex.ToString(), "OK");
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Returning here, after popping the page, keeps the timer and scanner from starting
            // without a database.
            if (viewModel.DataSource == null)
            {
                await DisplayAlert("Database", "Local Database is null!", "OK");
                await Navigation.PopAsync();
                return;
            }

            // StoreInfo
            viewModel.StoreInfoTimerEnabled = true;


            // Runs on every appearance, not just the first, so returning to this page from another
            // one enables the scanner again.
            await viewModel.EnableScannerAsync();

            // Checked after the scanner is enabled, so the warning comes on top of a page that is
            // already working.
            if (viewModel.BatteryLevelLow)
            {
                await DisplayAlert("Battery", "Battery Level is LOW!", "OK");
            }
        }

        protected override void OnDisappearing()
        {
            // The timer switched on in OnAppearing is switched off here, so it does not keep
            // running while another page covers this one.
            base.OnDisappearing();

            // StoreInfo
            viewModel.StoreInfoTimerEnabled = false;
        }

        // ------------  Store Info ------------------//

        private async void OnStoreLogoTapped(object sender, EventArgs e)
        {
            await viewModel.RefreshStoreInfo();
        }


        // ------------   Buttons --------------------//

        private async void OnSettingsButtonClicked(object sender, EventArgs e)
        {
            await viewModel.ShowSettings();
        }

        private async void OnSignInButtonClicked(object sender, EventArgs e)
        {
            await viewModel.SignIn();
        }

        private async void OnSignOutButtonClicked(object sender, EventArgs e)
        {
            await viewModel.SignOut();
        }

        private async void OnConnectButtonClicked(object sender, EventArgs e)
        {
            // Does the same as tapping the store logo.
            await viewModel.RefreshStoreInfo();
        }

        private async void OnSearchButtonClicked(object sender, EventArgs e)
        {
            await viewModel.StartIPSearch();
        }

        private async void OnLiveButtonClicked(object sender, EventArgs e)
        {
            await viewModel.StartLive();
        }

        private async void OnBatchButtonClicked(object sender, EventArgs e)
        {
            await viewModel.StartBatch();
        }

        private async void OnReceiveButtonClicked(object sender, EventArgs e)
        {
            await viewModel.StartReceive();
        }

        private async void OnEditOrderButtonClicked(object sender, EventArgs e)
        {
            await viewModel.StartEditOrder();
        }

        private async void OnPricerButtonClicked(object sender, EventArgs e)
        {
            await viewModel.StartPricer();
        }

    }      // -------- End of class --------------//

}           // --------- end of namespace ---------//
