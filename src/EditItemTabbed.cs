/*
 * Builds a three-tab editing page whose Main, Loc'n and Stats tabs all share the one view model
 * passed in. The Loc'n and Stats tabs are wrapped in their own navigation pages, while this page's
 * own bar is hidden. The shared view model's barcode flag is set on while the page is showing and
 * cleared when it leaves.
 */
#pragma warning disable

using Xamarin.Forms;

namespace LanvaTix {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EditItemTabbed : global::Xamarin.Forms.TabbedPage {
        
        private LanvaTix.ViewModels.ViewModelEditInv viewModel;

        public EditItemTabbed(LanvaTix.ViewModels.ViewModelEditInv vmEdit) {
            this.InitializeComponent();

            this.viewModel = vmEdit;

            EditItemMain2 tabMain = new EditItemMain2(viewModel);
            tabMain.Title = "Main";

            // Wrapping a tab in a NavigationPage gives that tab its own navigation stack, separate
            // from the Main tab.
            NavigationPage tabRetail = new NavigationPage(new EditItemRetail(vmEdit));
            tabRetail.Title = "Loc'n";

            NavigationPage tabStats = new NavigationPage(new EditItemStats(vmEdit));
            tabStats.Title = "Stats";

            Children.Add(tabMain);
            Children.Add(tabRetail);
            Children.Add(tabStats);

            // Turn off the navigation bar
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.RespondToBarcode = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.RespondToBarcode = false;

        }
    }
}
