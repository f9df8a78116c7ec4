/*
 * Handles three button events on the order-editing page by changing view-model state, and passes
 * any exception's message to HandleError so none escapes the async void handlers.
 */
using System;
using Xamarin.Forms;

namespace LanvaTix
{
    public partial class EditOrderPage : ContentPage
    {
        #region BuyGuideLine Methods

        private async void OnApplyEditFactor(object sender, EventArgs e)
        {
            try
            {
                // With nothing selected the handler does nothing, so ModelStatus keeps its
                // previous text.
                if (viewModel.SelectedItem != null)
                {
                    // The returned flag only picks the status text; the item itself decides
                    // whether the factor is required.
                    bool EditApplied = viewModel.SelectedItem.ApplyEditFactorIfRequired();
                    if (EditApplied)
                    {
                        viewModel.ModelStatus = "Edit factor applied";
                    }
                    else
                    {
                        viewModel.ModelStatus = "Edit factor not applied";
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
        }

        private async void OnDetailsShow(object sender, EventArgs e)
        {
            try
            {
                // Each click flips the flag, so two clicks restore the earlier state.
                viewModel.ShowBuyGuideLineDetails = !viewModel.ShowBuyGuideLineDetails;
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
        }

        private async void OnSortButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Toggles like the details flag: every click inverts the current sort setting.
                viewModel.EntrySort = !viewModel.EntrySort;
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
        }

        #endregion
    }
}
