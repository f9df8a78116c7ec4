/*
 * Runs a page where the user edits the lines of one order, handing all data work to the
 * ViewModelEditOrder given by the caller. The constructor binds that view model, subscribes to its
 * ScrollTo event and starts its session. The first OnAppearing loads the lines from one of three
 * sources: the local database in buy guide mode, locally saved lines the user chose to review, or
 * the server. Barcode responses are switched on whenever the page appears and off when it
 * disappears. Save and Close both go through UploadChanges, which checks save state, network and
 * quantity warnings before saving; Close then ends the session and pops the caller's navigation
 * stack.
 */
using LanvaTix.Models;
using LanvaTix.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Honeywell.AIDC.CrossPlatform;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditOrderPage : ContentPage
    {
        /// <summary>
        /// View model shared by every handler; assigned once in the constructor and used as the
        /// BindingContext.
        /// </summary>
        ViewModelEditOrder viewModel;

        /// <summary>
        /// Navigation stack supplied by the caller, which Close pops. The inventory and manual
        /// entry pages are pushed through the page's own Navigation property instead.
        /// </summary>
        INavigation navigation;

        /// <summary>
        /// Makes the initial load run only on the first appearance. Coming back from a pushed page,
        /// such as inventory editing or manual entry, only turns barcode responses back on.
        /// </summary>
        bool HasAppeared = false;



        /// <summary>
        /// Created on first use by the ViewModelEditInv property and then reused for every later
        /// inventory edit.
        /// </summary>
        ViewModelEditInv viewModelEditInv;
        /// <summary>
        /// Quantity parsed when the quantity entry gains focus, then compared when it loses focus.
        /// For example, focusing on "12" and leaving "15" gives the status "Q:12-&gt;15". Text that
        /// cannot be parsed on focus leaves this at 0.
        /// </summary>
        double lastvalue;

        public EditOrderPage(ViewModelEditOrder vmEditOrder, INavigation nav)
        {
            InitializeComponent();
            // CreateOrderItem builds each row's view in code instead of using a XAML template.
            ItemCollectionView.ItemTemplate = new DataTemplate(CreateOrderItem);

            try
            {
                navigation = nav;
                viewModel = vmEditOrder;
                // Clears lines left from any earlier use of the view model, so the list stays
                // empty until OnAppearing loads this order.
                viewModel.OrderItems.Clear();
                // Lets the view model ask the page to scroll the list to a specific line.
                viewModel.ScrollTo += ScrollToItem;

                BindingContext = viewModel;
                NavigationPage.SetHasNavigationBar(this, false);
                // Called after binding so that any status the session sets shows on this page.
                viewModel.StartSession();

            }
            catch (Exception ex)
            {
                // If setup fails, the page is still built and the message is shown in an alert.
                HandleError(ex.Message);
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (!HasAppeared)
                {
                    HasAppeared = true;
                    if (viewModel.BuyGuideMode)
                    {
                        // Buy guide lines come from the local database, so this path skips the
                        // check for locally saved lines and the server load.
                        viewModel.SortAndDisplayOrders(await viewModel.PromoOrdersFromLocalDb(viewModel.SelectedOrderSummary, "9300"));
                        viewModel.RespondToBarcode = true;
                        return;
                    }
                    // Locally saved lines come from an earlier session that was not uploaded.
                    // Resolving them here may switch on LocalOrderMaintenanceMode.
                    if (viewModel.SelectedOrderSummary.NumberOfLocallySavedLines > 0)
                    {
                        //Handle a previous session not saved
                        await DealWithLocalOrders();
                    }
                    
                    // Locally saved lines shown for review (local order maintenance mode) stay on
                    // screen, so Close uploads them; otherwise the server lines are shown.
                    if (!viewModel.LocalOrderMaintenanceMode)
                        viewModel.SortAndDisplayOrders(await viewModel.OrdersFromServer(viewModel.SelectedOrderSummary));


                    
                    // Scans are accepted only after the lines are on screen.
                    viewModel.RespondToBarcode = true;
                }
                else
                {
                    viewModel.RespondToBarcode = true;
                }

            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
            return;
        }
        /// <summary>
        /// First deletes locally saved orders whose Orderdt is more than seven days old and
        /// recounts the summary. If lines remain, it asks the user to review or discard them.
        /// Review turns on LocalOrderMaintenanceMode and shows those lines, which stops OnAppearing
        /// from replacing them with server lines. Discard deletes all remaining local orders.
        /// </summary>
        public async Task DealWithLocalOrders()
        { 
            // Clean up stale locals
            //  Check to see if there are any local orders that are older than a week
            List<Order> todelete=   viewModel.SelectedOrderSummary.LocallySavedOrders.Where(w => w.Orderdt < DateTime.Now.AddDays(-7)).ToList();
            if(todelete.Count()>0)
            {
                viewModel.DataStatus = "Deleting " + todelete.Count().ToString() + " stale locally saved orders...";

                 // For example, an order saved eight days ago is deleted and one saved six days
                 // ago is kept.
                 await viewModel.DeleteLocalOrders(viewModel.SelectedOrderSummary.LocallySavedOrders.Where(w => w.Orderdt < DateTime.Now.AddDays(-7)).ToList());
                // Recounts so the check below only sees lines that survived the purge.
                viewModel.UpdateOrderSummaryWithLocallySavedOrders(viewModel.SelectedOrderSummary);

            }



            // If the purge removed every local line, there is nothing to ask about.
            if (viewModel.SelectedOrderSummary.NumberOfLocallySavedLines == 0)
            {
                return;
            }
             
            

            // DisplayAlert returns true for the accept button, "Review", and false for "Discard".
            viewModel.LocalOrderMaintenanceMode = await DisplayAlert("Locally Saved Changes", 
                string.Format("This order has {0} locally saved line(s). Do you want to review them or discard them?",
                viewModel.SelectedOrderSummary.NumberOfLocallySavedLines),
                "Review","Discard");

         
            if (viewModel.LocalOrderMaintenanceMode)
            {
                viewModel.SortAndDisplayOrders(viewModel.SelectedOrderSummary.LocallySavedOrders);
                return;
            }
            viewModel.DataStatus = "Discarding locally saved orders...";
            await viewModel.DeleteLocalOrders(viewModel.SelectedOrderSummary.LocallySavedOrders.ToList());
            viewModel.UpdateOrderSummaryWithLocallySavedOrders(viewModel.SelectedOrderSummary);
        }

        /// <summary>
        /// Stops scans from changing this order while another page is on top or after the page has
        /// closed.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.RespondToBarcode = false;
        }
        /// <summary>
        /// Created on first access and shares the order view model's DataSource, so inventory edits
        /// use the same data source.
        /// </summary>
        public ViewModelEditInv ViewModelEditInv
        {
            get
            {
                if (viewModelEditInv == null)
                {
                    viewModelEditInv = new ViewModelEditInv(viewModel.DataSource, Navigation);
                }
                return viewModelEditInv;
            }
        }

        async void OnClearWarningButtonClicked(object sender, EventArgs e)
        {
            viewModel.ClearWarning();
        }
        /// <summary>
        /// Does nothing when no line is selected.
        /// </summary>
        async void OnEditInventoryButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (viewModel.SelectedItem != null)
                {
                    viewModel.ModelStatus = "Preparing Inventory Form...";
                        // Init runs before the push so the form is ready. The search runs after
                        // the push, so the pushed page shows the selected item's record.
                        await ViewModelEditInv.Init();
                    await Navigation.PushAsync(new EditItemTabbed(ViewModelEditInv));
                    await ViewModelEditInv.SearchForAsync(viewModel.SelectedItem.ItemNumber, "itemNumber");
                    viewModel.ModelStatus = "";

                }
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
        }

        async void OnShowBuyGuideInfoButtonClicked(object sender, EventArgs e)
        {
            try
            {
                await DisplayAlert("Paste Buyguide", "Buy Guide Version: " + viewModel.BuyGuideVersion.ToString() +
                    "    Date: " + viewModel.BuyGuideCreation.ToString("MMM dd, yyyy")
                    + Environment.NewLine + viewModel.SelectedOrderSummary.VendorName
                    , "OK");
 
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
        }
        async void OnBuyGuideUploadButtonClicked(object sender, EventArgs e)
        {
            try
            {
                 await UploadBuyGuide();
                return;
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
        }
        /// <summary>
        /// Needs a selected line; otherwise it shows a status and plays error feedback.
        /// </summary>
        async void OnDeleteButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (viewModel.SelectedItem == null)
                {
                    viewModel.ModelStatus = "Select an Item";
                    await viewModel.PlayFeedback(FeedbackType.GeneralError);
                    return;
                }
                string itemno = viewModel.SelectedItem.ItemNumber;
                 
                await viewModel.DeleteOrderLine(viewModel.SelectedItem);
            

            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
        }
        async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (viewModel.BuyGuideMode)
                {
                    await DisplayAlert("Save", "Use Upload BuyGuide Button", "OK");
                    return;
                }
                await UploadChanges();
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when UploadBuyGuideChanges reports more than zero. It returns false
        /// while a save is already running, when there is no network, or after an exception, which
        /// is shown in an alert.
        /// </summary>
        async Task<bool> UploadBuyGuide()
        {
            try
            {
                if (viewModel.IsSaving)
                { viewModel.ModelStatus = "Already saving. Please wait...";
                    return false;
                }
                if (!viewModel.NetworkIsAvailable)
                {
                    viewModel.ModelStatus = "Cannot upload: No Network Connection";
                    await viewModel.PlayFeedback(FeedbackType.NetworkError);
                    return false;
                }
       

       

                return (await viewModel.UploadBuyGuideChanges(false)>0); 
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Checks run in this order: buy guide mode, a save already running, then network. Lines
        /// with edit factor warnings need the user's consent before FixEditFactors and
        /// SaveAllChanges run. Returns true only when SaveAllChanges reports more than zero.
        /// </summary>
        async Task<bool> UploadChanges()
        {
            try
            {
                if (viewModel.BuyGuideMode)
                {
                    await DisplayAlert("Save", "Use Upload BuyGuide Button", "OK");
                    return false;
                }
               

                if (viewModel.IsSaving)
                { viewModel.ModelStatus = "Already saving. Please wait...";
                    return false;
                }
                if (!viewModel.NetworkIsAvailable)
                {
                    viewModel.ModelStatus = "Cannot upload: No Network Connection";
                    await viewModel.PlayFeedback(FeedbackType.NetworkError);
                    return false;
                }
  

                // Counts lines flagged with a minimum or multiple quantity exception.
                int cnt = viewModel.OrderItems.Where(w => w.ThereIsEditFactorWarningMessage == true).Count();
                if (cnt > 0)
                {
                    bool answer = await DisplayAlert("Warning:", String.Format(String.Format("There are {0} orders with quantity exceptions (minimum/multiple).  Continue anyway?",cnt), Array.Empty<Object>()), "Yes", "No");
                    if (!answer)
                    {
                        return false;
                    }
                }

                // Runs only when there are no warnings or the user chose to continue, and always
                // before the save.
                await viewModel.FixEditFactors();

                return (await viewModel.SaveAllChanges() > 0);

            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// In buy guide mode, Close just ends the session. Otherwise it may warn about a save in
        /// progress, tries to upload, and then handles maintenance mode, unsaved edits, local
        /// cleanup and discontinued items before ending the session and popping the page.
        /// </summary>
        async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (viewModel.BuyGuideMode)
                {
                    viewModel.EndSession();
                    await navigation.PopAsync();
                    return;
                }


                if (viewModel.IsSaving)
                {
                    string message = "WARNING: The order is being saved.  Please wait for the save operation to complete." + Environment.NewLine;
                    message += "Do you want to close anyways ? (Not recommended: changes may be lost)";
                    bool answer = await DisplayAlert("Warning:", message, "Yes", "No");
                    if (!answer)
                    {
                        return;
                    }
                }

                // The result is ignored: closing goes on whether or not the upload worked, and
                // OutstandingEditCount below shows what is still unsaved.
                await UploadChanges();


                // Lines from maintenance mode were just uploaded. The page closes without the
                // outstanding edit or discontinued checks, and the mode is reset for the next time
                // the order is opened.
                if (viewModel.LocalOrderMaintenanceMode == true)
                {
                    string message = "You are currently in Local Order Maintenance Mode.  Please re-open this order to make further changes." + Environment.NewLine;
                    await DisplayAlert("Reminder:", message, "OK");
                    this.viewModel.LocalOrderMaintenanceMode = false;
                    viewModel.EndSession();
                    await navigation.PopAsync();
                    return;
                }



                // The wording depends on whether the edits can be uploaded now or only when the
                // network is back.
                if (viewModel.OutstandingEditCount > 0)
                {
                    if (viewModel.NetworkIsAvailable)
                    {
                        string message = "WARNING: " + viewModel.OutstandingEditCount.ToString() + " changes not saved to the server!" + Environment.NewLine;
                        message += "Do you want to close anyways ?";
                        bool answer = await DisplayAlert("Warning:", message, "Yes", "No");
                        if (!answer)
                        {
                            return;
                        }
                    }
                    else
                    {
                        
                        string message = "Note: There is no connection to your server.  Please remember to re-open this order when your local Wi-Fi is available. " + viewModel.OutstandingEditCount.ToString() + " outstanding changes." + Environment.NewLine;
                        message += "Do you want to close anyways ?";
                        bool answer = await DisplayAlert("Warning:", message, "Yes", "No");
                        if (!answer)
                        {
                            return;
                        }
                    }
                }
                else
                {
                    //Clean up locals
                    //only gets here with no outstanding changes 
                    List<Order> locals = await viewModel.LocalOrders(viewModel.SelectedOrderSummary.VendorGuid.ToString(), viewModel.SelectedOrderSummary.PONo);
                    // Local copies are deleted only when nothing is outstanding, so unsaved edits
                    // are never discarded here.
                    if (locals.Count > 0)
                    {
                        await viewModel.DeleteLocalOrders(locals);
                        
                    }
                }
                //See if items are discontinued
                int cnt = viewModel.OrderItems.Where(w => w.Discontinued==true ).Count();
                // Any discontinued line asks for confirmation; answering No keeps the page open.
                if (cnt > 0) 
                {
                    bool answer = await DisplayAlert("Warning:",  String.Format("There are {0} orders for discontinued items. Continue anyway?",cnt), "Yes", "No");
                    if (!answer)
                    {
                        return;
                    }
                }


                // The session ends only just before leaving, so every No answer above leaves it
                // active.
                viewModel.EndSession();
                await navigation.PopAsync();
                return;
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
        }
        
       
        async void OnManualEntryClicked(object sender, EventArgs e)
        {
            try
            {
                // Tells the manual entry page which screen opened it ("EditOrder") and gives it
                // the view model's navigation.
                var vModel = new ViewModelManualEntry(viewModel.DataSource, "EditOrder", viewModel.Navigation);
                ManualEntryPage dataEntryPage = new ManualEntryPage(vModel);
                await Navigation.PushAsync(dataEntryPage);
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
        }
        /// <summary>
        /// Checks that a line is selected and the quantity entry has text, resets the warning,
        /// marks a new entry and sets the status. It then places the cursor after the first
        /// character and selects up to 20 characters.
        /// </summary>
        async void OnCorrectButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (viewModel.SelectedItem == null)
                {
                    viewModel.ModelStatus = "Select an Item";
                    await viewModel.PlayFeedback(FeedbackType.GeneralError);
                    return;
                }
                viewModel.NewEntry = true;
                viewModel.ClearWarning();
                if ( String.IsNullOrEmpty(_quantityEntry.Text))
                {
                    viewModel.ModelStatus = "Enter a Quantity...";
                    await viewModel.PlayFeedback(FeedbackType.GeneralError);
                    return;
                }
                viewModel.DataStatus = "Updating...";
                _quantityEntry.CursorPosition = 1;
                _quantityEntry.SelectionLength = 20;



            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
        }
      
        /// <summary>
        /// Called through the view model's ScrollTo event; scrolls just enough to make the line
        /// visible, without animation.
        /// </summary>
        public void ScrollToItem(Order item)
        {

            try
            {
                ItemCollectionView.ScrollTo(item, null, ScrollToPosition.MakeVisible, false);
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }
        }

        /// <summary>
        /// When the quantity entry gains focus, its text is selected and its value is stored in
        /// lastvalue.
        /// </summary>
        private void OnEntryFocused(object sender, FocusEventArgs e)
        {
            try
            {
                Entry thisEntry = (Entry)sender;

                if (thisEntry == _quantityEntry)
                {
                    if (thisEntry.Text != null)
                    {
                        thisEntry.SelectionLength = thisEntry.Text.Length;
                        double number = 0;
                        lastvalue = 0;
                        if (Double.TryParse(thisEntry.Text, out number))
                        {
                            lastvalue = number;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }

        }

        /// <summary>
        /// When the quantity entry loses focus with a parsable value different from lastvalue, it
        /// reports the change for the selected line and recounts the order's locally saved lines.
        /// </summary>
        private void OnEntryUnfocused(object sender, FocusEventArgs e)
        {
            try
            {
                Entry thisEntry = (Entry)sender;

                if (thisEntry == _quantityEntry)
                {
                    if (thisEntry.Text != null)
                    {
                        double number = 0;
                        if (Double.TryParse(thisEntry.Text, out number))
                        {
                            if (number != lastvalue)
                            {
                                viewModel.DataStatus = $"Update {viewModel.SelectedItem.ItemNumber} Q:{lastvalue}->{number}";
                                viewModel.UpdateOrderSummaryWithLocallySavedOrders(viewModel.SelectedOrderSummary);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }

        }

        /// <summary>
        /// The alert is not awaited, so the caller carries on at once.
        /// </summary>
        void HandleError(string message)
        {
            DisplayAlert("Error:", message, "OK");
        }
        /// <summary>
        /// Same as HandleError but uses a Warning title.
        /// </summary>
        void HandleWarning(string message)
        {
            DisplayAlert("Warning:", message, "OK");
        }

       
    }
}
