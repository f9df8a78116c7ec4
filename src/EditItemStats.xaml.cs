/*
 * A Xamarin.Forms page that uses the ViewModelEditInv handed in by its creator as its binding
 * context and passes its button clicks to it. The view model holds the current item, the status
 * text and the barcode-assign flag.
 */
using System;

namespace LanvaTix
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EditItemStats : global::Xamarin.Forms.ContentPage
    {
        private LanvaTix.ViewModels.ViewModelEditInv viewModel;
        
        public EditItemStats(LanvaTix.ViewModels.ViewModelEditInv vmEdit)
        {
            InitializeComponent();
            viewModel = vmEdit;
            // Bindings declared in the XAML resolve against the shared view model only once this
            // is set.
            this.BindingContext = viewModel;
        }
        
        protected override void OnAppearing()
        {
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            base.OnAppearing();
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        
        async void OnAssignBCButtonClicked(object sender, EventArgs e)
        {
            // The same button toggles assign mode, starting or cancelling it depending on the view
            // model's current flag.
            if (!(viewModel.AssignBarcodeMode))
            {
                // A null item or item number makes the length comparison false, so only an item
                // with a non-empty number starts assign mode.
                if (((viewModel.InvPair != null) 
                            && (viewModel.InvPair.CurrentItem?.ItemNumber?.Length > 0)))
                {
                    viewModel.StartAssignBarcodeMode();
                }

                else
                {
                    await DisplayAlert("Error", "Please find a valid item before adding a barcode.", "OK");
                }
            }

            else
            {
                viewModel.CancelAssignBarcodeMode();
            }
        }
        
        async void OnLabelButtonClicked(object sender, EventArgs e)
        {
            if (((viewModel.InvPair != null) 
                        && (viewModel.InvPair.CurrentItem != null)))
            {
                // Set before the await so the status shows while the label print is running.
                viewModel.ModelStatus = "Sending Label Print";
                string response = await viewModel.PrintBTLabel(viewModel.InvPair.CurrentItem);
            }

            else
            {
                viewModel.ModelStatus = "No Item to Print.";
            }
        }
        
        async void OnGetSalesButtonClicked(object sender, EventArgs e)
        {
            await viewModel.GetSalesHistory();
        }
    }
}
