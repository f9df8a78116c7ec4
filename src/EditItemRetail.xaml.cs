/*
 * Page that binds to a shared edit view model and scrolls its retail-location and season lists
 * whenever that view model raises its scroll events, so the view model chooses which item to
 * reveal.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanvaTix.Models;
using LanvaTix.ViewModels;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditItemRetail : ContentPage
    {
        ViewModelEditInv viewModel;

        public EditItemRetail(ViewModelEditInv vmEdit)
        {
            InitializeComponent();

            viewModel = vmEdit;

            // The view model passes the target item through these events, and each handler scrolls
            // only its own list.
            viewModel.ScrollToRetail += ScrollToRetailItem;
            viewModel.ScrollToSeason += ScrollToSeason;

            this.BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so the navigation bar stays hidden when navigating back to
            // this page.
            NavigationPage.SetHasNavigationBar(this, false);

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public void ScrollToRetailItem(RetailLocation item)
        {
            RetailLocationCollectionView.ScrollTo(item);
        }
        public void ScrollToSeason(Season item)
        {
            SeasonCollectionView.ScrollTo(item);
        }
    }
}
