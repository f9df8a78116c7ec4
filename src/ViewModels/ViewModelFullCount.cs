/*
 * Drives a full inventory count from barcode scans: the constructor subscribes to the data
 * source's NewBarcode event and EndSession detaches it. Each accepted scan reaches SearchFor,
 * which either assigns the barcode to the current item or looks it up online, then in the local
 * SQLite store, and otherwise builds a placeholder item. The result becomes CurrentItem and gets
 * its quantity set by the scan rules. It then either raises a warning if it was already updated or
 * is marked updated and saved. A shared lock and the Searching flag stop two searches from running
 * at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using LanvaTix.Data;
using LanvaTix.Models;
using SQLite;
using Newtonsoft.Json;

namespace LanvaTix.ViewModels
{
    public class ViewModelFullCount : ViewModelCountBase
    {

        #region Constructor
        public ViewModelFullCount(DataLayer repo, INavigation nav) : base(repo, nav)
        {

            // The data source holds a reference to this handler, so EndSession must be called to
            // stop scans arriving here and to let this view model be released.
            DataSource.NewBarcode += HandleNewBarcode;

        }

        public void EndSession()
        {
            DataSource.NewBarcode -= HandleNewBarcode;
        }

        #endregion
        #region Methods

        public async void HandleNewBarcode(object sender, ScanEventArgs e)
        {
            // Scans are processed only while RespondToBarcode is true, except manual edits
            // labelled "Manual:EditFullCount", which always go through; anything else only updates
            // ModelStatus.
            if (RespondToBarcode || e.LabelType == "Manual:EditFullCount")
            {
                await SearchFor(e.Data, e.LabelType);
            }
            else
            {
                ModelStatus = "FullCount:Ignored '" + e.Data + "'";
            }
        }

        public async Task<InventoryItemPlus> SearchFor(string data, string labelType)
        {
            // Records whether this call set Searching, so the finally block clears only a flag it
            // owns; a call rejected with "Already searching..." leaves the running search's flag
            // alone.
            bool searchAcquired = false;
            try
            {
                lock (searchLock)
                {
                    if (Searching)
                        throw new Exception("Already searching...");
                    Searching = true;
                    searchAcquired = true;
                }
                EnsureDataIsOK(data, false);

                // In assign mode the scan is attached to CurrentItem's item number instead of
                // being searched, and CurrentItem is not replaced.
                if (this.AssignBarcodeMode == true)
                {
                    if (CurrentItem == null)
                    {
                        throw new Exception("Cannot assign " + data + " to blank item.");
                    }
                    await AssignBarcodeToItemNumber(CurrentItem.ItemNumber, data, "");
                    return null;

                }

                ModelStatus = "Scanned " + data;        

                CountDetailPlus countItem = null;

                // Online, a server miss throws, so the local lookups below run only when the
                // network is unavailable.
                if (DataSource.NetworkIsAvailable)
                {
                    DataStatus = "Searching " + data;
                    countItem = await this.CountDetailItem(SelectedCount.CountId, data);
                    if (countItem == null)
                        throw new Exception(data + " not found!");
                }






                if (countItem != null)
                {
                    // Seeds the editable on-hand quantity with the server's NewOnHand value.
                    countItem.EditedOnHand = countItem.NewOnHand;
                    DataStatus = "Found " + countItem.Description;

                }
                else
                {

                    // check localDb anyway.
                    countItem = DataSource.SQLDb.CountItem(this.CountID, data);

                    if(countItem == null)
                    {
                        // check after removeing labelID to see if it's a found item.
                        countItem = DataSource.SQLDb.CountItem(this.CountID, ItemNumberFrom4000Barcode(data, labelType));

                    }

                    if (countItem != null)
                    {
                        DataStatus = "Found Local " + countItem.Description;
                    }
                    else
                    {
                        // Nothing matched, so a placeholder carries the raw scan as its item
                        // number.
                        countItem = new CountDetailPlus();
                        countItem.CountId = CountID;
                        countItem.ItemNumber = data;
                        countItem.Description = "Scanned Barcode " + data;
                        countItem.StatusTy = "C"; // in case they update qty's
                        ModelStatus = "Scanned Barcode " + data;
                        DataStatus = DataSource.NetworkIsAvailable ? "Not recognized." : "No SKU until connected";

                    }
                }

                this.CurrentItem = countItem;

                SetQtyBasedOnScanRules(CurrentItem, true);

                if (CurrentItem.IsUpdated)
                {

                    // trigger feedback
                    PlayFeedback(FeedbackType.GeneralPrompt);
                    // notify user

                    TimeSpan ts = DateTime.Now.Subtract(CurrentItem.UpdateDateTime);

                    // Example: 2 h 5 m since the update gives "Already Updated 02 hours 05 minutes
                    // ago!", since dd, hh and mm pad to two digits; 25 h gives "Yesterday at
                    // ...!"; 30 min gives "30 minutes ago!".
                    string tmpMsg = "Already Updated ";

                    String tmpDays = String.Format("{0:dd} day", ts);

                    string tmpHours = String.Format("{0:hh} hour", ts);
                    string tmpMinutes = String.Format("{0:mm} minute", ts);
                    tmpDays += ts.Days != 1 ? "s" : "";
                    tmpHours += ts.Hours != 1 ? "s" : "";
                    tmpMinutes += ts.Minutes != 1 ? "s" : "";

                    // e.g. "Yesterday at 10:12 PM!"
                    if (ts.TotalHours > 24)
                    {
                        if (ts.Days == 1)
                            tmpMsg += "Yesterday at " + CurrentItem.UpdateDateTime.ToShortTimeString() + "!";
                        else
                            tmpMsg += tmpDays + " ago at " + CurrentItem.UpdateDateTime.ToShortTimeString() + "!";
                    }
                    else if (ts.TotalMinutes > 60)
                    {
                        tmpMsg += tmpHours + " " + tmpMinutes + " ago!";
                    }
                    else
                    {
                        tmpMsg += tmpMinutes + " ago!";
                    }
                    // Searching stays true until this alert is dismissed, so scans made while it
                    // shows are rejected.
                    await App.Current.MainPage.DisplayAlert("Warning:", tmpMsg + Environment.NewLine + ModelStatus, "OK");
                }
                else { 
                    // Only items not already updated are auto-marked and saved, and only when the
                    // option is on.
                    if (OptionSetScannedAsUpdated)
                    {
                        SetFullCountItemAsUpdated(CurrentItem);
                        await SaveItem(CurrentItem);

                    }
                }




            }

            catch (Exception ex)
            {
                // Every failure ends here with a status message and error feedback; SearchFor
                // returns null on all paths, so callers see the outcome through CurrentItem and
                // the status properties.
                DataStatus = "Search Error: " + ex.Message;
                await this.PlayFeedback(FeedbackType.GeneralError);
            }
            finally
            {
                lock (searchLock)
                {
                    if (searchAcquired)
                        Searching = false;
                }

            }
            return null;
        }

        /// <summary>
        /// ItemsNotCountedCount drops only on an item's first transition to updated, so repeated
        /// calls do not double-count; the timestamp is refreshed on every call, and false is
        /// returned only for null.
        /// </summary>
        public bool SetFullCountItemAsUpdated(CountDetailPlus item)
        {

            if (item != null)
            {
                if (!item.EditedIsUpdated)
                {

                    item.EditedIsUpdated = true;
                    this.SelectedCount.ItemsNotCountedCount--;
                    OnPropertyChanged("CountStats");
                }
                item.UpdateDateTime = DateTime.Now;
                return true;

            }
            return false;
        }


        #endregion


    }

    /// <summary>
    /// An ObservableCollection of orders seeded from the given collection, with a Name that only
    /// the constructor sets.
    /// </summary>
    public class OrderGroup : ObservableCollection<Order>
    {
        public string Name { get; private set; }

        public OrderGroup(string name, ObservableCollection<Order> orderItems) : base(orderItems)
        {
            this.Name = name;
        }
    }

}
