/*
 * Code-behind for a price-check page bound to a view model. Appearing enables the scanner and then
 * turns barcode responses on, and disappearing turns them off. Closing ends the session and pops
 * the page, while manual entry opens a modal page built over the same data source and navigation.
 */
#pragma warning disable 1591

namespace LanvaTix.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PriceChecker : global::Xamarin.Forms.ContentPage {
        
        private global::Xamarin.Forms.INavigation navigation;
        
        private global::LanvaTix.ViewModels.ViewModelPriceCheck viewModel;
        
        private bool isUIinitialized;
        
        public PriceChecker(global::LanvaTix.ViewModels.ViewModelPriceCheck viewModel, global::Xamarin.Forms.INavigation nav) {
            this.InitializeComponent();
            this.navigation = nav;
            this.viewModel = viewModel;
            this.BindingContext = viewModel;
            global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }
        
        protected async override void OnAppearing() {
            base.OnAppearing();
            await this.viewModel.EnableScannerAsync();
            // Set only after the awaited enable finishes, so barcodes are not handled before the
            // scanner is ready.
            viewModel.RespondToBarcode = true;
        }
        
        protected async override void OnDisappearing() {
            base.OnDisappearing();
            // Only the response flag is cleared; the scanner itself is not disabled here.
            viewModel.RespondToBarcode = false;
        }
        
        private async void OnCloseButtonClicked(object sender, global::System.EventArgs e) {
            // The session is ended before the page is popped.
            this.viewModel.EndSession();
            await navigation.PopAsync();
        }
        
        private async void OnManualEntryClicked(object sender, global::System.EventArgs e) {
            // Reuses this page's data source and navigation, so manual entries work on the same
            // data.
            global::LanvaTix.ViewModels.ViewModelManualEntry manualEntryVm = new global::LanvaTix.ViewModels.ViewModelManualEntry(viewModel.DataSource, "PriceChecker", this.navigation);
            ManualEntryPage manualEntryPage = new ManualEntryPage(manualEntryVm);
            await navigation.PushModalAsync(manualEntryPage);
        }
    }
}
#pragma warning restore 1591
