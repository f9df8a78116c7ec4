/*
 * Lets the user pick a vendor before viewing its orders, in one of two modes fixed by the
 * constructor used: receiving (ViewModelReceive) or order editing (ViewModelEditOrder). Only one
 * of the two view-model fields is set, and each handler checks _vmRecv for null to choose its
 * path. When the page appears, the vendor list is refreshed. The view-orders button needs a
 * selected vendor, loads that mode's order summaries, then pushes the next page onto the
 * navigation passed in.
 */
using Android.Bluetooth;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.CurrentActivity;
using System.Net.Http;
using Newtonsoft.Json;
using LanvaTix.ViewModels;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickVendorForOrders : ContentPage
    {
        /// <summary>
        /// Set only by the receive constructor; when null the page is in edit-order mode.
        /// </summary>
        private ViewModelReceive _vmRecv;
        private ViewModelEditOrder _vmEdOrd;
        private INavigation navigation;

        public PickVendorForOrders(ViewModelReceive vmRec, INavigation mainNav)
        {
            InitializeComponent();
            navigation = mainNav;
            NavigationPage.SetHasNavigationBar(this, false);
            _vmRecv = vmRec;
            this.BindingContext = _vmRecv;
            try
            {
                // With exactly one vendor it is preselected so the user can go straight to its
                // orders.
                if (vmRec.VendorSummaries.Count == 1) //auto select first/only vendor
                {
                    vmRec.SelectedVendorSummary = vmRec.VendorSummaries[0];
                }
            }
            catch (Exception err)
            {
                // Any exception here is shown in an alert instead of leaving the constructor; the
                // alert is not awaited.
                DisplayAlert("Error:", err.Message, "OK");
            }
        
        }

        public PickVendorForOrders(ViewModelEditOrder vmEditOrder, INavigation mainNav)
        {
            InitializeComponent();
            navigation = mainNav;
            NavigationPage.SetHasNavigationBar(this, false);
            _vmEdOrd = vmEditOrder;
            this.BindingContext = _vmEdOrd;

        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including a return from the pushed order page, so the list
            // is reloaded each time.
            if (_vmRecv != null)
                await _vmRecv.RefreshVendorList();
            else
                await _vmEdOrd.RefreshVendorList(false, false);
        }

        private void UpdateProgressPercent(int percent)
        {
        }

      
        async void OnViewOrdersClicked(object sender, EventArgs e)
        {
            if (_vmRecv != null)
                await ViewOrdersRecv();
            else
                await ViewOrdersEditOrder();
        }

        private async Task<bool> ViewOrdersRecv()
        {
            // Without a selected vendor, nothing loads and nothing is pushed; callers ignore the
            // false result.
            if (_vmRecv.SelectedVendorSummary == null)
            {
                await DisplayAlert("No Vendor", "Choose a vendor", "OK");
                return false;
            }

            // Summaries are loaded before the push so the next page opens on filled data.
            await _vmRecv.RefreshOrderSummaries();
            await navigation.PushAsync(new PickOrderSummary(_vmRecv, navigation));

            return true;

        }

        private async Task<bool> ViewOrdersEditOrder()
        {
            if (_vmEdOrd.SelectedVendorSummary == null)
            {
                await DisplayAlert("No Vendor", "Choose a vendor", "OK");
                return false;
            }

            await _vmEdOrd.RefreshOrderSummaries();
            await navigation.PushAsync(new PickEditOrder(_vmEdOrd));
            
            return true;

        }


       
        private async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            // Pops the stack given to the constructor rather than this page's own Navigation.
            await navigation.PopAsync();
        }
    }
}
