/*
 * Code-behind for an order receiving page, which hands almost all work to a shared
 * ViewModelReceive that is also its binding context. The constructor wires the item template and
 * the view model's scroll requests, and turns off automatic adding and discarding of scans.
 * Barcode handling is switched on only while the page is showing. The button handlers call view
 * model operations and show warnings when these fail. Closing needs a network connection unless
 * forced, and the page is popped only after the session has ended. Inventory editing uses a second
 * view model that is created on first use.
 */
using LanvaTix.ViewModels;
using LanvaTix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecvOrderPage : ContentPage
    {
        INavigation navigation;
        ViewModelReceive viewModel;
        ViewModelEditInv viewModelEditInv; //lazy init only if needed.
        public RecvOrderPage(ViewModelReceive vmRecv, INavigation nav)
        {
            InitializeComponent();
            // The loader's LoadDataTemplate method is passed as the factory, so the collection
            // view calls it to build each item's view.
            PalmItemCollectionView.ItemTemplate = new DataTemplate(new ItemTemplateLoader().LoadDataTemplate);
            navigation = nav;
            viewModel = vmRecv;
            // The view model raises ScrollTo with an item, and the page brings that item into
            // view.
            viewModel.ScrollTo += ScrollToItem;
            //We have to bind the viewmodel at contentpage level inorder to get the styles
            //bindings to work.
            this.BindingContext = viewModel;
            // These two flags are reset on the shared view model each time a page is built,
            // whatever earlier pages set.
            viewModel.AlwaysAddItems = false;
            viewModel.AlwaysDiscardScansNotfound = false;
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Scans are acted on only while the page is visible; OnDisappearing turns this off
            // again.
            viewModel.RespondToBarcode = true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.RespondToBarcode = false;
        }
        List<PalmItem> LocalPalmItems { get; }
        async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {//Note - this is not easy to do because there is some bug with the way the collection view works
         //and the way the checkbox and events and bindings work, we can get a second (duplicated SelectionChanged event.
         //force scroll does not help with this.
            try
            {
                // The previously selected item is passed on first. FirstOrDefault gives null when
                // nothing was selected before, and that null is passed as is.
                await viewModel.AddorUpdatePalmItem(e.PreviousSelection.FirstOrDefault() as PalmItem, false);
                //here we need to display a message to user - there may be messages about the item special order etc.
                PalmItem SelItem = e.CurrentSelection.FirstOrDefault() as PalmItem;
                if (SelItem == null) return;
                // Once the list exists, iCount is simply its Count.
                if (SelItem.SpecialOrderStrings == null) SelItem.SpecialOrderStrings = new List<String>();
                int iCount = SelItem.SpecialOrderStrings == null ? 0 : SelItem.SpecialOrderStrings.Count;
                // For item A1 with 2 special orders and promo P5, this gives "A1  Spec:2  Pr:P5".
                // A null PromoID makes the comparison false, so its part is left out.
                string sMsg = $"{SelItem.ItemNumber} " + ((iCount > 0) ?$" Spec:{iCount}" : "") + " "
                                                        + ((SelItem.PromoID?.Length > 0) ? " Pr:" + SelItem.PromoID : "");
                viewModel.ModelStatus = sMsg;
            }
            catch (Exception ex)
            {
                // The whole exception text, stack trace included, goes to DataStatus.
                viewModel.DataStatus = $"Selection Chg Error:{ex.ToString()}";
            }
        }

        async void OnSaveButtonClicked(object sender, EventArgs e)
        {
           await viewModel.SaveChangesToServer();
        }

        async void OnCloseButtonClicked(object sender, EventArgs e)
        {
           await ClosePage(false);
        }
        async Task<bool> ClosePage(bool force)
        {
            // Without force, closing is refused while offline. With force, the check is skipped.
            if (!viewModel.NetworkIsAvailable&!force)
            {
                HandleWarning("You cannot close a session without a network connection.");
                return false;
            }
            // The scanner is released and the page popped only when EndSession reports success.
            bool bOk = await viewModel.EndSession(force);
            if (bOk)
            {
                await viewModel.DoNotListenToScanner();
                await navigation.PopAsync();
                return true;
            }
            else
            {
                // The failure message depends on whether the network is up at this moment.
                if (viewModel.NetworkIsAvailable)
                {
                    HandleWarning($"Unable to end session. Check CPConnect on your server.");
                }
                else
                {
                    HandleWarning($"You cannot close a session without a network connection.");
                }
                 return false;
            }
        }
        async void OnManualEntryClicked(object sender, EventArgs e)
        {
            // Manual entry shares this page's data source and navigation and is given the
            // "Receive" mode string.
            ViewModelManualEntry vmManEntry = new ViewModelManualEntry(viewModel.DataSource, "Receive", navigation);
            ManualEntryPage page = new ManualEntryPage(vmManEntry);
            await navigation.PushAsync(page);
        }
        public void ScrollToItem(PalmItem item)
        {//force scroll to the position
            PalmItemCollectionView.ScrollTo(item, position: ScrollToPosition.MakeVisible,animate:false);
        }

        async void OnSetScanButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Throwing here sends a missing selection through the same catch, so it is
                // reported with error feedback like any other failure.
                if (viewModel.SelectedPalmItem == null)
                {
                    throw new Exception("No item selected.");
                }
                await viewModel.SetItemScanned(viewModel.SelectedPalmItem, true, false);
            }
            catch (Exception ex)
            {
                viewModel.DataStatus = ex.ToString();
                await viewModel.PlayFeedback(FeedbackType.GeneralError);
            }
        }

        async void OnQuantityCorrectClicked(object sender, EventArgs e)
        {
            // SelectedPalmItem is passed even when null, and a false result is shown as a warning.
            bool bOk = await viewModel.SetItemQtyCorrect(viewModel.SelectedPalmItem);
            if (!bOk)
            {
                HandleWarning($"Item not changed.");
            }
        }


        async void OnPrintLabelButtonClicked(object sender, EventArgs e)
        {   
            viewModel.ModelStatus =  await viewModel.PrintBTLabel();
    
        }
        /// <summary>
        /// Created on first access and then reused. It gets this page's own Navigation rather than
        /// the navigation passed to the constructor.
        /// </summary>
        public ViewModelEditInv ViewModelEditInv
        {
            get
            {
                if (viewModelEditInv == null)
                {
                    viewModelEditInv = new ViewModelEditInv(viewModel.DataSource, this.Navigation);
                }
                return viewModelEditInv;
            }
        }
        async void OnEditInventoryButtonClicked(object sender, EventArgs e)
        {
            // With no selected item, the click does nothing.
            if (this.viewModel.SelectedPalmItem != null)
            {
                this.viewModel.ModelStatus = "Preparing Inventory Form...";
                // Init runs before the tabbed page is pushed. The search runs afterwards, and the
                // status is cleared only when the search ends.
                await ViewModelEditInv.Init();
                await navigation.PushAsync(new EditItemTabbed(ViewModelEditInv));
                await ViewModelEditInv.SearchForAsync(this.viewModel.SelectedPalmItem.ItemNumber, "itemNumber");
                this.viewModel.ModelStatus = "";
            }
        }
        private void OnEntryFocussed(object sender, FocusEventArgs e)
        {
            // The work is queued on the main thread, so it runs after the focus event has been
            // handled.
            this.Dispatcher.BeginInvokeOnMainThread(
                () =>
                {
                    {
                        Entry qtyEntry = (Entry)sender;
                        // Null or empty text is left alone.
                        if (qtyEntry.Text==null) return;
                        if (qtyEntry.Text.Length==0) return;
                        double dummy =0;
                        // Text that is not a number, for example "abc", is replaced with "0".
                        if (!Double.TryParse(qtyEntry.Text, out dummy))
                        {
                            qtyEntry.Text = "0";
                        }
                        // Selecting the whole text means typed digits replace the old quantity.
                        qtyEntry.CursorPosition = 0;
                        qtyEntry.SelectionLength = qtyEntry.Text.Length;
                    }
                }
                );
        }
        private void HandleError(string message)
        {
            viewModel.ModelStatus = "Error:" + message;
            // DisplayAlert is not awaited, so the method returns before the alert is dismissed.
            DisplayAlert("Error:", message, "OK");
        }
        private void HandleWarning(string message)
        {
            viewModel.ModelStatus = "Warning:" + message;
            DisplayAlert("Warning:", message, "OK");
        }
    }
}
