#pragma warning disable

using System;
using System.Threading.Tasks;

namespace LanvaTix {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ChooseAdjustment : global::Xamarin.Forms.ContentPage {
        
        private LanvaTix.ViewModels.ViewModelEditInv _vmEdit;

        public ChooseAdjustment(LanvaTix.ViewModels.ViewModelEditInv vmEdit) {
            InitializeComponent();
            _vmEdit = vmEdit;
            // The XAML list binds AdjustmentReasons and SelectedAdjustmentReason on this shared
            // view model.
            BindingContext = _vmEdit;
        }

        private async void OnOnceButtonClicked(object sender, EventArgs e)
        {
            // Without a reason nothing is saved and the popup stays open.
            if (_vmEdit.SelectedAdjustmentReason == null)
            {
                // Notify the user if the reason description is not there.
                await DisplayAlert("Error:", "Please select an adjustment reason", "OK");
                return;
            }
            else
            {
                // Clear the flag so this reason is used only once.
                _vmEdit.AlwaysUseAdjustmentReason = null;
            }

            await ClosePage();

        }

        private async void OnAlwaysButtonClicked(object sender, EventArgs e)
        {
            if (_vmEdit.SelectedAdjustmentReason == null)
            {
                // Notify the user if the reason description is not there.
                await DisplayAlert("Error:", "Please select an adjustment reason", "OK");
                return;
            }
            else
            {
                // This reason is kept for every later change.
                _vmEdit.AlwaysUseAdjustmentReason = _vmEdit.SelectedAdjustmentReason;
            }

            await ClosePage();


        }

        private async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            // With the selection cleared nothing is recorded or saved; the popup just closes.
            _vmEdit.AlwaysUseAdjustmentReason = null;
            _vmEdit.SelectedAdjustmentReason = null;

            await Navigation.PopModalAsync();

        }

        /// <summary>
        /// Returns the result of Save, or true when no reason is selected.
        /// </summary>
        private async Task<bool> ClosePage()
        {
            // Dismiss the modal popup page if the adjustment reason selection has been set.
            if (_vmEdit.SelectedAdjustmentReason != null)
            {
                // Set the adjustment reason to what was selected.
                _vmEdit.InvPair.ReasonCode = _vmEdit.SelectedAdjustmentReason.Code;
                // The code and description are copied onto the record before Save, so they are
                // stored with it.
                _vmEdit.InvPair.AdjustmentReasonDescription = _vmEdit.SelectedAdjustmentReason.Description;

                // Close the page before continuing.
                await Navigation.PopModalAsync();

                // Then save the record.
                return await _vmEdit.Save();
            }
            // Return that everything went well.
            return true;

        }
    }
}
