/*
 * Runs the page for editing one full-count item. It binds to a ViewModelFullCount supplied by the
 * caller, and passes the quantity entry, save, close, barcode-assignment and label-print actions
 * on to that model. Barcode responses are switched on while the page is visible and off when it is
 * hidden. Results reach the user either as alert dialogs or as text written to the model's
 * ModelStatus.
 */
using Honeywell.AIDC.CrossPlatform;
using LanvaTix.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFullCount : ContentPage
    {
        /// <summary>
        /// Shared with the caller and also set as BindingContext, so bindings and code-behind act
        /// on the same object.
        /// </summary>
        ViewModelFullCount viewModel;

        public EditFullCount(ViewModelFullCount vmodel)
        {
            InitializeComponent();

            viewModel = vmodel;
            BindingContext = viewModel;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            // on showing the page, start responding to barcode scans
            base.OnAppearing();
            viewModel.RespondToBarcode = true;
            _quantityEntry.Focus();
        }
        protected override void OnDisappearing()
        {
            // on leaving the page, stop responding to barcode scans
            base.OnDisappearing();
            viewModel.RespondToBarcode = false;
        }

        /// <summary>
        /// Handles only the quantity entry, and only when it has text. It selects the whole value
        /// so typing replaces it. Text that does not parse is left in place and only posts a
        /// warning, and any exception also becomes a warning.
        /// </summary>
        void OnEntryFocussed(object sender, FocusEventArgs e)
        {
            try
            {
                var entry = (Entry)sender;
                if (entry == _quantityEntry && entry.Text != null)
                {
                    // Select all the text
                    entry.SelectionLength = entry.Text.Length;
                    double quantity;
                    // For example, "12.5" parses silently, while "abc" sets the status to
                    // "Warning: Error: Unable to parse 'abc' as numeric."
                    if (!Double.TryParse(entry.Text, out quantity))
                    {
                        HandleWarning("Error: Unable to parse '" + entry.Text + "' as numeric.");
                    }
                }
            }
            catch (Exception ex)
            {
                HandleWarning(ex.Message);
            }
        }

        async void OnManualEntryClicked(object sender, EventArgs e)
        {
            // The manual entry model gets this model's data source and navigation, so the new page
            // is pushed onto the same navigation stack.
            var manualEntryView = new ViewModels.ViewModelManualEntry(viewModel.DataSource, "EditFullCount", viewModel.Navigation);
            var vwManualEntry = new ManualEntryPage(manualEntryView);
            await viewModel.Navigation.PushAsync(vwManualEntry);
        }

        async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            await Save();
        }

        /// <summary>
        /// Returns true only when the model's SaveItem succeeds. It returns false with an alert
        /// when there is no item, when the item has status "F", or when the save fails.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Save()
        {
            
            if (viewModel.CurrentItem == null)
            {
                await DisplayAlert("Error:", "No item to save", "OK");
                return false;
            }
            if (viewModel.CurrentItem.StatusTy == "F")
            {
                await DisplayAlert("Error:", "This item has been finalized", "OK");
                return false;
            }
            // Items with status "C" or with tracked changes are marked as updated before saving;
            // any other item goes to SaveItem unmarked.
            if (viewModel.CurrentItem.StatusTy == "C" || viewModel.CurrentItem.ThereWereChanges)
            {
                viewModel.SetFullCountItemAsUpdated(viewModel.CurrentItem);
            }
            var saveSuccessful = await viewModel.SaveItem(viewModel.CurrentItem);
            if (!saveSuccessful)
            {
                await DisplayAlert("Error:", "Could NOT save item", "OK");
            }
            return saveSuccessful;
        }

        async void OnCloseButtonClicked(object sender, EventArgs e)
        {
           // EndSession and the page pop run only after EndEditSession reports success. Otherwise
           // the page stays open and the status explains why.
           var endSessionSuccess = await viewModel.EndEditSession();
            if (endSessionSuccess)
            {
                viewModel.EndSession();
                await viewModel.Navigation.PopAsync();
            }
            else
            {
                viewModel.ModelStatus = "Unable to close due to unsaved changes.  Check your network connection.";
            }
        }

        /// <summary>
        /// Toggles assign mode. A press while the mode is on cancels it. A press while it is off
        /// enters the mode only if a current item with a non-empty item number exists. The button
        /// text follows the mode.
        /// </summary>
        async void OnAssignBCButtonClicked(object sender, EventArgs e)
        {
            if (viewModel.AssignBarcodeMode)
            {
                //User is changing the mind about assigning a barcode
                viewModel.AssignBarcodeMode = false;
                viewModel.ModelStatus = "Canceled Assign Barcode Function";
                buttonAssignBCode.Text = "Assign Barcode";
            }
            else if (viewModel.CurrentItem != null && viewModel.CurrentItem.ItemNumber.Length > 0)
            {
                viewModel.AssignBarcodeMode = true;
                viewModel.ModelStatus = "Scan a barcode to add to this item";
                buttonAssignBCode.Text = "Stop Assigning Barcode";
            }
            else
            {
                await DisplayAlert("Error", "Use 'Enter SKU' before adding a barcode.", "OK");
            }
        }

        async void OnLabelButtonClicked(object sender, EventArgs e)
        {
            viewModel.ModelStatus = "Sending Label Print";
            try
            {
                if (viewModel.CurrentItem != null && viewModel.CurrentItem.ItemNumber.Length > 0)
                {
                    // Printing is attempted only when the model reports Bluetooth as available;
                    // otherwise the user gets an alert.
                    if (viewModel.BlueToothIsNotAvailable)
                    {
                        await DisplayAlert("Bluetooth", "Connect a bluetooth printer", "OK");
                    }
                    else
                    {
                        string printResult = await viewModel.PrintBTLabel(viewModel.CurrentItem.ItemNumber);
                        // "Good", in any letter case, counts as success; any other result string
                        // is shown as the status as is.
                        if (printResult.Equals("Good", StringComparison.OrdinalIgnoreCase))
                        {
                            viewModel.ModelStatus = "Label Printed";
                        }
                        else
                        {
                            viewModel.ModelStatus = printResult;
                        }
                    }
                }
                else
                {
                    viewModel.ModelStatus = "No Item to Print";
                }
            }
            catch (Exception)
            {
                throw;
            }
            
        }


        /// <summary>
        /// Shows a dialog without awaiting it, so the method returns before the alert is dismissed.
        /// </summary>
        void HandleError(string message)
        {
            DisplayAlert("Error: ", message, "OK");
        }
        /// <summary>
        /// Reports to the status text rather than a dialog, adding the "Warning: " prefix.
        /// </summary>
        void HandleWarning(string message)
        {
            viewModel.ModelStatus = "Warning: " + message;
        }
    }

}
