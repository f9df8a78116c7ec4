/*
 * Xamarin.Forms page where the user picks an order summary from a shared edit-order view model and
 * opens it for editing, or goes to settings or cancels. The constructor makes the view model the
 * binding context. When no summary is chosen and exactly one exists, both appearing and the edit
 * click select it automatically. Editing pushes EditOrderPage on the view model's Navigation.
 * Unless BuyGuideMode is set, it then removes earlier PickOrderSummary and PickVendorForOrders
 * pages from this page's stack. Errors go to the view model's status fields or to an alert.
 */
using LanvaTix.Models;
using LanvaTix.ViewModels;
using LanvaTix.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickEditOrder : ContentPage
    {
        /// <summary>
        /// Shared view model; as the binding context, the XAML and this code read and write the
        /// same selection and status fields.
        /// </summary>
        ViewModelEditOrder _vmEdOrd;

        public PickEditOrder(ViewModelEditOrder vmEdOrd)
        {
            InitializeComponent();
            _vmEdOrd = vmEdOrd ?? throw new ArgumentNullException("vmEdOrd");
            BindingContext = _vmEdOrd;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // With zero or several summaries the choice is left to the user.
                if (_vmEdOrd.SelectedOrderSummary is null && _vmEdOrd.OrderSummaries.Count == 1)
                    _vmEdOrd.SelectedOrderSummary = _vmEdOrd.OrderSummaries[0];
            }
            catch (Exception ex)
            {
                // ModelStatus gets the short message and DataStatus the full exception text.
                _vmEdOrd.ModelStatus = ex.Message;
                _vmEdOrd.DataStatus = ex.ToString();
            }
        }

        OrderSettings newOrderSettingsPage
        {
            // A new settings page and view model are built on every read, so each push gets fresh
            // state.
            get => new OrderSettings(
                new ViewModelSettings(_vmEdOrd.DataSource, Navigation, "Edit PO"));
        }

        public string EditButtonText
        {
            get => "Edit PO";
        }

        protected async void OnSettingsButtonClicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(newOrderSettingsPage);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error:", ex.Message, "OK");
            }
        }

        public bool EditButtonIsEnabled
        {
            get => editButtonEnabled;
            set
            {
                editButtonEnabled = value;
                OnPropertyChanged(nameof(EditButtonIsEnabled));
            }
        }
        bool editButtonEnabled;

        protected async void OnEditOrderClicked(object sender, EventArgs e)
        {
            // Repeats the single-summary auto-selection in case the list changed after the page
            // appeared.
            if (_vmEdOrd.SelectedOrderSummary == null && _vmEdOrd.OrderSummaries.Count == 1)
                _vmEdOrd.SelectedOrderSummary = _vmEdOrd.OrderSummaries[0];

            if (_vmEdOrd.SelectedOrderSummary == null)
            {
                await DisplayAlert("Error:", "Select an Order", "OK");
                return;
            }
            // The setter raises PropertyChanged, so bindings see the change before the push is
            // awaited.
            EditButtonIsEnabled = false;
            await EditOrder();
        }
        async Task<bool> EditOrder()
        {
            try
            {
                // Pushed on the view model's Navigation, which need not be this page's Navigation.
                var pickOrder = new EditOrderPage(_vmEdOrd, _vmEdOrd.Navigation);
                await _vmEdOrd.Navigation.PushAsync(pickOrder);
                if (_vmEdOrd.BuyGuideMode)
                    return true;
                // Removing these from this page's stack makes Back from the editor skip them.
                RemovePage<PickOrderSummary>();
                RemovePage<PickVendorForOrders>();
                return true;
            }
            catch (Exception ex)
            {
                // Only DataStatus is set here, prefixed "Err:", and the method returns false.
                _vmEdOrd.DataStatus = "Err:" + ex.Message;
            }
            return false;
        }

        protected async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await PopMe();
            return;
        }

        public bool RemovePage<T>()
        {
            // Only the first matching page, the one nearest the root, is removed; returns false
            // when none matches.
            var page = Navigation.NavigationStack.FirstOrDefault(p => p is T);
            if (page != null)
            {
                Navigation.RemovePage(page);
                return true;
            }
            return false;
        }
        async Task<bool> PopMe()
        {
            // Pops the top page of this page's stack.
            await Navigation.PopAsync();
            return true;
        }
    }
}
