/*
 * A Xamarin.Forms page whose button handlers each forward to a pricer view model that is passed in
 * and used as the binding context. Barcode handling in that view model is switched on while the
 * page is visible and off when it leaves. Closing the page uses the navigation object given at
 * construction.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanvaTix.ViewModels;

namespace LanvaTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PricerLink : ContentPage
    {
        private ViewModelPricer viewModel;
        /// <summary>
        /// Kept from construction and used only by the close handler to pop this page.
        /// </summary>
        private INavigation navigation;

        public PricerLink(ViewModelPricer vm, INavigation nav)
        {
            InitializeComponent();
            navigation = nav;
            viewModel = vm;
            BindingContext = viewModel;

            // Hides the navigation bar, so the close button is the page's own way back.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Barcode handling stays on only while this page is shown, and OnDisappearing switches
            // it off again.
            viewModel.RespondToBarcode = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.RespondToBarcode = false;
        }

        // Methods and event handlers…
        private async void OnManualEntryButtonClicked(object sender, EventArgs e)
        {
            // This local shadows the field, so this.viewModel is needed to reach the pricer model.
            // The manual-entry model gets its data source, the "Pricer" tag and its Navigation.
            ViewModelManualEntry viewModel = new ViewModelManualEntry(this.viewModel.DataSource, "Pricer", this.viewModel.Navigation);
            ManualEntryPage pg = new ManualEntryPage(viewModel);
            // Pushes on the page's own Navigation property, not on the navigation field stored at
            // construction.
            await Navigation.PushAsync(pg);
        }

        private async void OnDeleteItemButtonClicked(object sender, EventArgs e)
        {
            // Deletes only when an item is loaded, and otherwise reports through the status text.
            if (viewModel.PricerItem != null)
            {
                await viewModel.DeleteItem(viewModel.PricerItem);
            }
            else
            {
                viewModel.ModelStatus = "No Pricer Item to Delete";
            }
        }

        private async void OnRefreshItemButtonClicked(object sender, EventArgs e)
        {
            await viewModel.Refresh();
        }

        private async void OnFlashButtonClicked(object sender, EventArgs e)
        {
            await viewModel.FlashLabel();
        }

        private async void OnFlashButton1Clicked(object sender, EventArgs e)
        {
            await viewModel.FlashLabel1();
        }

        private async void OnFlashButton2Clicked(object sender, EventArgs e)
        {
            await viewModel.FlashLabel2();
        }

        private async void OnFlashButton3Clicked(object sender, EventArgs e)
        {
            await viewModel.FlashLabel3();
        }

        private async void OnLinkButtonClicked(object sender, EventArgs e)
        {
            await viewModel.Link();
        }

        private async void OnUpdateItemButtonClicked(object sender, EventArgs e)
        {
            await viewModel.UpdateItemFromInventoryItem();
        }

        private async void OnUnlinkButtonClicked(object sender, EventArgs e)
        {
            await viewModel.Unlink();
        }

        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // The status is set to "Close" before the page is popped.
            viewModel.ModelStatus = "Close";
            // Pops through the navigation passed in at construction, the way the page was shown.
            if (viewModel.DataSource.IsModal(this))
                await navigation.PopModalAsync();
            else
                await navigation.PopAsync();
        }
    }
}
