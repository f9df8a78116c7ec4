/*
 * A Xamarin.Forms page for editing one inventory item, using a single ViewModelEditInv as both its
 * binding context and the target of every button handler. Handlers first check that
 * viewModel.InvPair and its CurrentItem exist, report problems through ModelStatus or an alert,
 * and hand printing, flashing, linking, saving and ending the session to the view model. Other
 * screens (manual entry, images, adjustment reason) are pushed onto the view model's Navigation,
 * passing its DataSource or the view model itself. Closing saves unless the page is read only,
 * ends the session, then pops the page.
 */
using System;
using LanvaTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class EditItemMain2 : ContentPage
    {

        /// <summary>
        /// Set once in the constructor; every handler dereferences it without a null check.
        /// </summary>
        private ViewModelEditInv viewModel;
        /// <summary>
        /// Makes OnAppearing hide the navigation bar only the first time, so coming back from a
        /// pushed page skips that step.
        /// </summary>
        private bool isUIinitialized = false;

        public EditItemMain2(ViewModelEditInv vmEdit)
        {
            InitializeComponent();
            this.viewModel = vmEdit;
            // Set after InitializeComponent so the XAML bindings resolve against the supplied view
            // model.
            this.BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (isUIinitialized)
                return;

            NavigationPage.SetHasNavigationBar(this, false);
            this.isUIinitialized = true;
        }

        private async void OnSearchButtonClicked(object sender, EventArgs e)
        {
            // The manual entry page gets the same data source and navigation, so its pages go onto
            // the same stack as this one.
            ViewModelManualEntry vmManualEntry = new(viewModel.DataSource, "EditInv", viewModel.Navigation);
            await viewModel.Navigation.PushAsync(new ManualEntryPage(vmManualEntry));
        }

        private async void OnLabelButtonClicked(object sender, EventArgs e)
        {
            if (viewModel.InvPair == null || viewModel.InvPair.CurrentItem == null)
            {
                viewModel.ModelStatus = "No Item to Print.";
                return;
            }
            // The status is set before the await so it shows while the print runs.
            viewModel.ModelStatus = "Sending Label Print";
            string printResult = await viewModel.PrintBTLabel(viewModel.InvPair.CurrentItem);
        }

        private async void OnImageButtonClicked(object sender, EventArgs e)
        {
            if (viewModel.InvPair == null || viewModel.InvPair.CurrentItem == null)
                return;
            viewModel.ModelStatus = "Getting images...";

            ViewModelInventoryImages vmInventoryImages = new(viewModel.DataSource, viewModel.InvPair.CurrentItem, viewModel.Navigation);
            await viewModel.Navigation.PushAsync(new ImageView(vmInventoryImages));
        }

        private async void OnCountedButtonClicked(object sender, EventArgs e)
        {
            if (viewModel.InvPair == null || viewModel.InvPair.CurrentItem == null) return;
            // The item check runs first, so with no item, read-only mode is never reported.
            if (viewModel.ReadOnly)
            {
                viewModel.ModelStatus = "Changes not allowed in read only mode";
                return;
            }
            viewModel.SetCurrentItemAsCounted();
            // Saving straight after marking persists the counted state without a separate Save
            // press.
            await viewModel.Save();
        }

        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            await viewModel.Save();
        }

        private async void OnLinkClicked(object sender, EventArgs e)
        {
            // The link button toggles: pressing it while link mode is on cancels the mode without
            // any item checks.
            if (viewModel.LinkLabelMode) // if label link mode is on, turn it off
            {
                viewModel.CancelLinkLabelMode();
                return;
            }

            // An item with an empty ItemNumber counts as no item.
            if (viewModel.InvPair == null || viewModel.InvPair.CurrentItem == null || viewModel.InvPair.CurrentItem.ItemNumber.Length <= 0)
            {
                await DisplayAlert("Error", "Please scan an inventory item before linking a label.", "OK");
                return;
            }

            viewModel.StartLinkLabelMode();
        }

        private async void OnFlashClicked(object sender, EventArgs e)
        {
            try
            {
                // All three missing-item cases give the same status message.
                if (viewModel.InvPair == null)
                {
                    viewModel.ModelStatus = "No item to flash.";
                    return;
                }
                if (viewModel.InvPair.CurrentItem == null)
                {
                    viewModel.ModelStatus = "No item to flash.";
                    return;
                }
                if (viewModel.InvPair.CurrentItem.ItemNumber.Length == 0)
                {
                    viewModel.ModelStatus = "No item to flash.";
                    return;
                }
                await viewModel.FlashPricerLabel(viewModel.InvPair.CurrentItem);
            }
            catch (Exception ex)
            {
                // Any exception from the checks or from FlashPricerLabel is shown with a
                // "FlashError:" prefix.
                viewModel.ModelStatus = "FlashError:" + ex.Message;
            }
        }

        private async void OnUnLinkClicked(object sender, EventArgs e)
        {
            if (viewModel.InvPair == null || viewModel.InvPair.CurrentItem == null || viewModel.InvPair.CurrentItem.ItemNumber.Length <= 0)
            {
                await DisplayAlert("Error", "Please scan an inventory item before unlinking a label.", "OK");
                return;
            }

            await viewModel.RemoveLinks(viewModel.InvPair.CurrentItem);
        }

        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // In read-only mode the page closes without saving.
            if (!viewModel.ReadOnly)
                await viewModel.Save();

            viewModel.EndSession();
            await viewModel.Navigation.PopAsync();
        }

        private async System.Threading.Tasks.Task<bool> SetAdjustmentReason()
        {
            // With no fixed reason set, the user chooses one; otherwise the fixed reason's code
            // and description are copied onto InvPair.
            if (viewModel.AlwaysUseAdjustmentReason == null)
                return (await ChooseAdjustmentReason());

            viewModel.InvPair.ReasonCode = viewModel.AlwaysUseAdjustmentReason.Code;
            viewModel.InvPair.AdjustmentReasonDescription = viewModel.AlwaysUseAdjustmentReason.Description;
            return true;
        }

        private async System.Threading.Tasks.Task<bool> ChooseAdjustmentReason()
        {
            await viewModel.Navigation.PushModalAsync(new ChooseAdjustment(viewModel));
            // This returns true once the modal is pushed, before the user has chosen anything.
            return true;
        }

        private void OnEntryFocussed(object sender, FocusEventArgs e)
        {
            try
            {
                // The lambda runs later on the main thread, so this try/catch only covers queuing
                // it.
                this.Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    var entry = (Entry)sender;
                    if (entry.Text == null) return;
                    if (entry.Text.Length == 0) return;
                    double qty = 0;
                    // For example, "12" is kept and both characters are selected, while "abc"
                    // becomes "0" and is selected; null or empty text is left alone.
                    if (!double.TryParse(entry.Text, out qty))
                    {
                        entry.Text = "0";
                    }
                    entry.CursorPosition = 0;
                    entry.SelectionLength = entry.Text.Length;
                });
            }
            catch (Exception ex)
            {
                viewModel.DataStatus = ex.Message;
            }
        }

    }
}
