using LanvaTix.Models;
using LanvaTix.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditOrderPage : ContentPage
    {
        public EditOrderPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Forces the item list to re-measure each time the page is shown.
            ItemCollectionView.InvalidateMeasure();
        }

        protected override bool OnBackButtonPressed()
        {
            // The save runs on a background thread and is not awaited, so navigation back proceeds
            // at once and a failed update is not seen by the page.
            Task.Run(async () =>
            {
                //This method of backing out requires the update of the database
                if (App.SchedulerViewModel.OrderMaintenanceViewModel != null)
                    await App.SchedulerViewModel.OrderMaintenanceViewModel.UpdateOrderTable();
            });

            // Returning false lets the default back navigation pop the page.
            return false;
        }
    }
}
