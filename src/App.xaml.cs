/*
 * Builds the app's root page. It creates one shared DataLayer on first use, hands it the broadcast
 * receiver, and reads its price-checker flag to choose between the price-checker start page and
 * the inventory start page, each wrapped in a NavigationPage.
 */
using System;

namespace LanvaTix
{
    public partial class App : global::Xamarin.Forms.Application
    {
        private static LanvaTix.Data.DataLayer clientData;

        public App(IBroadcastReceiver myBR)
        {
            this.InitializeComponent();

            bool PriceCheckerMode = false;
            // When the data layer fails to build, the property yields null, so the receiver is
            // never attached and the inventory page gets a null data layer.
            if(ClientDatabase != null)
            {
                ClientDatabase.BR = myBR;
                PriceCheckerMode = ClientDatabase.PriceCheckerMode;
            }
            if(PriceCheckerMode)
            {
                this.MainPage = new Xamarin.Forms.NavigationPage( new StartPagePriceChecker(ClientDatabase));
                // Returning keeps the inventory page below from replacing the price-checker page.
                return;
            }

            ViewModels.ViewModelStartPage VMStartPage = new ViewModels.ViewModelStartPage(ClientDatabase, null);

            this.MainPage = new Xamarin.Forms.NavigationPage( new LanvaTix.Views.StartPageInventory(VMStartPage));
        }

        /// <summary>
        /// Caches the instance in the static field; a failed creation leaves the field null, so the
        /// next access tries again.
        /// </summary>
        private static LanvaTix.Data.DataLayer ClientDatabase
        {
            get
            {
                try
                {
                    if (clientData == null)
                    {
                        clientData = new LanvaTix.Data.DataLayer();
                    }
                    return clientData;
                }
                catch (Exception ex)
                {
                    // The first access comes from the constructor before MainPage is set, so that
                    // failure shows no alert.
                    if (Xamarin.Forms.Application.Current.MainPage != null)
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error:", "Create Client Database error: " + ex.ToString(), "OK");

                    return null;
                }
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
