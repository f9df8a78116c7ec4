/*
 * A Xamarin.Forms page where the user picks an order summary and then either receives it or edits
 * it, depending on which constructor built it. Each constructor shares Init and stores exactly one
 * view model, receive or edit-order; every mode-dependent property branches on which one is
 * non-null. The action button checks that an order is selected, then either starts receiving (push
 * the receive page, listen to the scanner) or pushes the editor and drops this page and the vendor
 * picker from the stack. Settings opens a mode-specific settings page, and Cancel pops this page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanvaTix.Models;
using LanvaTix.ViewModels;
using LanvaTix.Data;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickOrderSummary : ContentPage
    {
        /// <summary>
        /// Injected navigation, used to push the receive and edit pages; settings, page removal and
        /// Cancel use the page's own Navigation property instead.
        /// </summary>
        private INavigation navigation;
        private ViewModelReceive _vmRecv = null;
        private ViewModelEditOrder _vmEdOrd = null;
        /// <summary>
        /// Same test as recvMode: true only when built with the receive view model.
        /// </summary>
        public bool ReceivingMode { get => _vmRecv != null; }
        public PickOrderSummary(ViewModelReceive vmRecv, INavigation nav)
        {
            Init(nav);
            _vmRecv = vmRecv;
            this.BindingContext = _vmRecv;
        }
        public PickOrderSummary(ViewModelEditOrder vmEdOrd, INavigation nav)
        {
            Init(nav);
            _vmEdOrd = vmEdOrd;
            this.BindingContext = _vmEdOrd;
        }
        private void Init(INavigation nav)
        {
            InitializeComponent();
            navigation = nav;
            NavigationPage.SetHasNavigationBar(this, false);
        }
        /// <summary>
        /// Forwards to whichever view model is active, so bindings read and write the same
        /// selection the action button checks.
        /// </summary>
        public OrderSummary SelectedOrderSummary { 
            get => recvMode ? _vmRecv.SelectedOrderSummary : _vmEdOrd.SelectedOrderSummary; 
            set { if (recvMode) _vmRecv.SelectedOrderSummary = value; else _vmEdOrd.SelectedOrderSummary = value; } 
        }
        bool recvMode { get => _vmRecv != null; }
        /// <summary>
        /// Each read builds a new settings view model and page, so every Settings click gets a
        /// fresh instance.
        /// </summary>
        private Views.ReceiveCountSettings newPage { get => new Views.ReceiveCountSettings(new ViewModels.ViewModelSettings(dataSource, Navigation, displayMode)); }
        private Views.OrderSettings newOrderSettingsPage { get => new Views.OrderSettings(new ViewModels.ViewModelSettings(dataSource, Navigation, displayMode)); }
        DataLayer dataSource { get => recvMode ? _vmRecv.DataSource : _vmEdOrd.DataSource; }
        string displayMode { get => recvMode ? "Receive" : "Edit Order"; }
        public string EditButtonText { get => recvMode ? "Receive Order" : "Edit Order"; }
        private async void OnSettingsButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (recvMode)
                    await Navigation.PushAsync(newPage);
                else
                    await Navigation.PushAsync(newOrderSettingsPage);
            }
            catch (Exception err)
            {
                await DisplayAlert("Error:", err.Message, "OK");
            }
        }

        bool editButtonEnabled = false;
        public bool EditButtonIsEnabled
        {
            get => editButtonEnabled;
            set { editButtonEnabled = value; OnPropertyChanged("EditButtonIsEnabled"); }
        }

        /// <summary>
        /// In receive mode the button is re-enabled after ReceiveOrder returns, success or not,
        /// because ReceiveOrder catches its own errors. In edit mode it stays disabled, since a
        /// successful edit removes this page from the stack.
        /// </summary>
        private async void OnEditOrderClicked(object sender, EventArgs e)
        {
            if (_vmRecv != null)
                if (_vmRecv.SelectedOrderSummary != null)
                {
                    EditButtonIsEnabled = false;
                    await ReceiveOrder();
                    EditButtonIsEnabled = true;
                }

                else
                    await DisplayAlert("Error:", "Select an Order", "OK");

            else if (_vmEdOrd.SelectedOrderSummary != null)
            {
                EditButtonIsEnabled = false;
                await EditOrder();
            }
            else
                await DisplayAlert("Error:", "Select an Order", "OK");

        }
        private async System.Threading.Tasks.Task<bool> EditOrder()
        {
            try
            {
                var page = new EditOrderPage(_vmEdOrd, navigation);
                await navigation.PushAsync(page);
                // Removing this page and the vendor picker after the push means Back from the
                // editor skips both.
                this.RemovePage<PickOrderSummary>();
                this.RemovePage<PickVendorForOrders>();
            }
            catch (Exception err)
            {
                _vmEdOrd.DataStatus = "Err:" + err.Message;
                return false;
            }
            return true;
        }
        private async System.Threading.Tasks.Task<bool> ReceiveOrder()
        {
            try
            {
                // Failures are reported through ModelStatus rather than an alert, and the method
                // returns false.
                if (dataSource.NetworkIsAvailable == false)
                    throw new Exception("No network");
                if (_vmRecv.SelectedOrderSummary == null)
                    throw new Exception("No Order Selected");
                _vmRecv.ModelStatus = "Retrieving...";
                // The device's own ID is added to the order's list as a string only if absent, so
                // repeated receives add no duplicates.
                var myPalmID = _vmRecv.MyPalmID();
                if (_vmRecv.SelectedOrderSummary.PalmIDs.Contains(myPalmID.ToString()) == false)
                    _vmRecv.SelectedOrderSummary.PalmIDs.Add(myPalmID.ToString());
                _vmRecv.SelectedPalmID = myPalmID;
                bool success = await _vmRecv.Initialize();
                if (success == false)
                    throw new Exception("Failed to initialize receive order");
                await navigation.PushAsync(new RecvOrderPage(_vmRecv, navigation));
                _vmRecv.ModelStatus = "Receive Order";
                // Awaited after the page push, so OnEditOrderClicked keeps the button disabled
                // until scanner listening finishes.
                await _vmRecv.ListenToScanner();
            }
            catch (Exception err)
            {
                _vmRecv.ModelStatus = err.Message;
                return false;
            }
            return true;
        }
        private async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await PopMe();
        }

        public bool RemovePage<T>()
        {
            // Removes only the first page of type T in the stack; returns false if none is
            // present.
            var recvPageFound = Navigation.NavigationStack.FirstOrDefault(p => p is T);
            if (recvPageFound != null)
            {
                Navigation.RemovePage(recvPageFound);
                return true;
            }
            return false;
        }
        async System.Threading.Tasks.Task<bool> PopMe()
        {
            await Navigation.PopAsync();
            return true;
        }
    }
}
