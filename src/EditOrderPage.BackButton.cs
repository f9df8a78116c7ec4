using LanvaTix.Models;
using LanvaTix.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    public partial class EditOrderPage : ContentPage
    {
        protected override bool OnBackButtonPressed()
        {
            // The save runs on a background thread and is not awaited, so navigation back proceeds
            // at once and a failed update is not seen by the page.
            Task.Run(async () =>
            {
                //This method of backing out requires the update of the database
                if (viewModel != null)
                    await viewModel.SaveAllChanges();
            });

            // Returning false lets the default back navigation pop the page.
            return false;
        }
    }
}
