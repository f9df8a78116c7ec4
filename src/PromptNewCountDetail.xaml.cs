/*
 * Confirms or discards adding the pending count detail item to the count held by the shared view
 * model. The constructor chooses which labels and the retail-location switch to show from the
 * pending item and the selected count. Accept stores the user's choices on the view model, pops
 * the page, then adds the item; discard stores its choices and pops.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptNewCountDetail : ContentPage
    {
        public ViewModels.ViewModelCount viewModelCount;
        public PromptNewCountDetail(ViewModels.ViewModelCount vmc)
        {
            InitializeComponent();
            viewModelCount = vmc;
            BindingContext = viewModelCount;
            // The price label shows only for a nonzero retail price, and the location label only
            // for a non-empty current location.
            PriceLabel.IsVisible = viewModelCount.PendingCountDetailItem.RetailPrice != 0;
            LocationLabel.IsVisible = viewModelCount.PendingCountDetailItem.CurrRLoc != string.Empty;
            // When the count updates retail locations, new items always go to the retail location,
            // so the user gets no choice.
            if (viewModelCount.SelectedCount.UpdRetlocFl)
            {
                viewModelCount.AddNewItemsToRetailLocation = true;
                AddItemToRetailLocationSwitch.IsVisible = false;
                AddItemToRetailLabel.IsVisible = false;
            }
            else 
            {
                // Case-insensitive, so "abc" and "ABC" count as the same location.
                bool isDiff = !(viewModelCount.PendingCountDetailItem.CurrRLoc).Equals
                                (viewModelCount.SelectedCount.Keyfld, StringComparison.OrdinalIgnoreCase);

                if (isDiff && viewModelCount.SelectedCount.CountTy != "R")
                {
                    // The alert is not awaited, so the constructor finishes without waiting for
                    // OK.
                    DisplayAlert("Retail Location Difference", 
                        "Indicate whether this item will be moved to retail location '" +
                            viewModelCount.SelectedCount.Keyfld + "' on the following screen.", "OK");
                    AddItemToRetailLocationSwitch.IsVisible = true;
                    AddItemToRetailLabel.IsVisible = true;
                }
                else
                {
                    AddItemToRetailLocationSwitch.IsVisible = false;
                    AddItemToRetailLabel.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Clears both always flags; with the always switch on, exactly one is set, and the
        /// retail-location flag becomes true only when adding with that switch on.
        /// </summary>
        private void SetAlwaysValues(bool add)
        {
            viewModelCount.AlwaysAddItems = false;
            viewModelCount.AlwaysDiscardItems = false;
            if (AlwaysDoThisSwitch.IsToggled)
            {
                viewModelCount.AlwaysAddItems = add;
                viewModelCount.AlwaysDiscardItems = !add;
                viewModelCount.AddNewItemsToRetailLocation = AddItemToRetailLocationSwitch.IsToggled && add;
}
        }
        private async void OnAcceptButtonClicked(object sender, EventArgs e)
        {
            SetAlwaysValues(true);
            // A visible switch overrides any value set above.
            if (AddItemToRetailLocationSwitch.IsVisible)
            {
                viewModelCount.AddNewItemsToRetailLocation = AddItemToRetailLocationSwitch.IsToggled;
            }
            await Navigation.PopAsync();
            await viewModelCount.AddItem(viewModelCount.PendingCountDetailItem);
        }
        private async void OnDiscardButtonClicked(object sender, EventArgs e)
        {
            SetAlwaysValues(false);
            await Navigation.PopAsync();
        }
    }
}
