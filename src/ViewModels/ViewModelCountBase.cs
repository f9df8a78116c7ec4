/*
 * Keeps the state of a count session on top of the shared data layer: the count headers fetched
 * for types "C" and "U", the selected count, and the item being worked on. A scanned item gets its
 * quantity from SetQtyBasedOnScanRules (through ProcessFoundItem) and is then sent by SaveItem to
 * the server. When the network is down or the server save fails, SaveItem keeps a copy in the
 * local SQL store. SaveStoredItems later replays those rows one by one and deletes each row only
 * after a synchronous server save succeeds. Progress text goes to DataStatus and ModelStatus, and
 * sound cues go through PlayFeedback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using LanvaTix.Models;
using LanvaTix.Data;

namespace LanvaTix.ViewModels
{
    /// <summary>
    /// Derived view models can override SaveItemToLocal and use CreateCountItemfromInvItem and the
    /// protected fields.
    /// </summary>
    public class ViewModelCountBase : ViewModelBaseWithData
    {
        protected bool searching = false;
        public bool Searching;
        protected object searchLock = new object();
        public delegate void ScrollToItemEventHandler(CountDetailPlus item);
        /// <summary>
        /// Raised by the CurrentItem setter with each new non-null item, so a subscribed view can
        /// scroll to it.
        /// </summary>
        public event ScrollToItemEventHandler ScrollTo;

        public ViewModelCountBase(DataLayer repo, INavigation mainPageNav) : base(repo, mainPageNav)
        {
        }
        private List<CountHeaderPlus> _counts;
        private CountHeaderPlus selectedCount;
        private CountDetailPlus currentItem;
        public List<CountHeaderPlus> Counts
        {
            get
            {
                return _counts;
            }
            set
            {
                if (value != _counts)
                {
                    _counts = value;
                    // With exactly one count, the selection is written straight to the field, so
                    // no SelectedCount change is announced. With zero or several counts, the
                    // earlier selection is kept even if it is not in the new list.
                    if ((_counts != null && _counts.Count == 1) )
                    {
                        selectedCount = _counts[0]; //always set to sole selection.
                    }
                    OnPropertyChanged(nameof(Counts));
                }
            }
        }

        /// <summary>
        /// Returns "0" when there are no counts or none is selected, and also when reading the id
        /// throws; in that case the message lands in ModelStatus.
        /// </summary>
        public string CountID
        {
            get
            {
                try
                {
                    if (Counts?.Count > 0 && selectedCount != null)
                    {
                        return selectedCount.CountId;
                    }
                }
                catch (Exception e)
                {
                    ModelStatus = "err:" + e.Message;
                }
                return "0";
            }
        }
        public CountHeaderPlus SelectedCount
        {
            get
            {
                return selectedCount;
            }
            set
            {
                if (selectedCount != value)
                {
                    selectedCount = value;
                    OnPropertyChanged(nameof(SelectedCount));
                }
            }
        }
        public string CountStats
        {
            get
            {
                if (SelectedCount == null)
                {
                    return "None";
                }
                string stats = "";
                // Example: ProgressPercent 40, ItemsCounted 20 and ItemCount 50 give "40%
                // complete. 20 of 50 updated."
                stats = $"{SelectedCount.ProgressPercent}% complete. {selectedCount.ItemsCounted} of {selectedCount.ItemCount} updated.";
                return stats;
            }
        }

        /// <summary>
        /// Returns false with no network or no selected count, and when the fetch throws. The
        /// filtered fetch result is not stored by this method, so true only means the call
        /// completed.
        /// </summary>
        public async Task<bool> RefreshStats()
        {
            try
            {
                if (!NetworkIsAvailable)
                {
                    return false;
                }
                if (SelectedCount == null)
                {
                    return false;
                }
                await DataSource.Counts("C", true, CountID);
                var numcts = Counts.Count;
                return true;
            }
            catch (Exception e )
            {

            }
            return false;
        }
        public async Task<bool> RefreshCounts()
        {
            try
            {
                // The "U" headers are appended to the "C" list before Counts is assigned. A single
                // header across both lists is therefore auto-selected by the setter. Any failure
                // leaves Counts unchanged and writes the message to ModelStatus.
                var cts = await DataSource.Counts("C",true,"");
                cts.AddRange ( await DataSource.Counts("U",true,"") );
                Counts = cts;
                
                return true;

            }
            catch (Exception e)
            {
                ModelStatus = "Cannot refresh counts:" + e.Message;
            }
            return false;
        }

        /// <summary>
        /// Looks up one detail line of a count and sets DataStatus and the feedback cue from
        /// whether it was found. The exception for empty search text is not caught here and goes to
        /// the caller.
        /// </summary>
        public async Task<CountDetailPlus> CountDetailItem(string countID, string searchString)
        {
            // Only an exactly empty string is rejected; null or whitespace text still reaches the
            // data layer.
            if (searchString == string.Empty)
            {
                throw new Exception("Cannot search for 'blank'");
            }
            CountDetailPlus theItem = await DataSource.CountDetailItem(countID, searchString);

            if (theItem == null)
            {
                DataStatus = "Item not found for " + searchString;
                PlayFeedback(FeedbackType.ItemNotFound);
            }
            else
            {
                DataStatus = "Found item by '" + searchString + "'";
                await PlayFeedback(FeedbackType.ItemFound);
            }
            return theItem;
        }
        public CountDetailPlus CurrentItem
        {
            get
            {
                return currentItem;
            }
            set
            {
                if (value != currentItem)
                {
                    currentItem = value;
                    OnPropertyChanged(nameof(CurrentItem));
                    // Setting null clears the item without raising ScrollTo.
                    if (currentItem != null)
                    {
                        ScrollTo?.Invoke(CurrentItem);
                    }
                }
            }
        }
        /// <summary>
        /// The quantity must be set before Scanned becomes true. With fullCount false,
        /// SetQtyBasedOnScanRules treats an unscanned item as a first scan, so flipping Scanned
        /// first would turn every first scan into a rescan.
        /// </summary>
        public void ProcessFoundItem(CountDetailPlus item)
        {
            //set quantity
            SetQtyBasedOnScanRules(item, false);

            //scan item
            if (!item.Scanned)
            {
                item.Scanned = true;
            }

            //set as current item. set qty first
            CurrentItem = item;
            PlayFeedback(FeedbackType.ItemFound);
        }
        public void SetQtyBasedOnScanRules(CountDetailPlus item, bool fullCount)
        {
            // fullCount picks which flag marks an item as already handled: IsUpdated for a full
            // count, Scanned otherwise.
            bool isFirstscan = (fullCount) ? !item.IsUpdated : !item.Scanned;
            bool isRescan = false;
            string statusMessage = "";
            // A first scan takes its quantity from the settings in priority order: CountAssume1
            // gives 1, else CountAssume0 gives 0, else CurrOnHand is copied. For example,
            // CurrOnHand 7 with both settings off gives 7.
            if (isFirstscan)
            {
                if (DataSource.CountAssume1)
                {
                    item.EditedOnHand = 1;
                }
                else if (DataSource.CountAssume0)
                {
                    item.EditedOnHand = 0;
                }
                else
                {
                    item.EditedOnHand = item.CurrOnHand;
                }
                statusMessage = "First Scan. ";
            }
            else
            {
                // A rescan changes the quantity only when CountRescanAdd1 is on, turning
                // EditedOnHand 3 into 4 with the text "Rescan add 1. Quantity 4.". Otherwise the
                // quantity stays and isRescan stays false, so nothing is spoken.
                statusMessage = "Rescan";
                //rescanned item	
                if (DataSource.CountRescanAdd1)
                {
                    isRescan = true;
                    item.EditedOnHand = item.EditedOnHand + 1;
                    statusMessage += " add 1. ";
                }
            }
            statusMessage += $"Quantity {item.EditedOnHand}.";

            // && binds tighter than ||. Speech happens for a first scan with first-scan speech on,
            // or for an add-1 rescan with edited-quantity speech on.
            if (isFirstscan && DataSource.SpeechFirstScanEnable
                || (isRescan && DataSource.SpeechEditedQtyEnable))
            {
                Speak(statusMessage);
            }

            // Example: a first scan of item "A100" with CountAssume1 on gives "First Scan.
            // Quantity 1. A100."
            DataStatus = statusMessage + " " + item.ItemNumber + ".";
            return;
        }
        /// <summary>
        /// Resets the edited quantity to CurrOnHand whatever the item's scan flags, and speaks it
        /// only when edited-quantity speech is on.
        /// </summary>
        public void SetQtyCorrect(CountDetailPlus item, bool fullCount)
        {
            string statusMessage = "";
            item.EditedOnHand = item.CurrOnHand;
            statusMessage+=$"Counted {item.EditedOnHand}.";
         
            if (DataSource.SpeechEditedQtyEnable)
            {
                Speak(statusMessage);
            }
            DataStatus = statusMessage + " " + item.ItemNumber + ".";
            return;
        }

        /// <summary>
        /// Prefers the server and falls back to local storage. It returns false only when an
        /// exception is caught, so a save that lands only locally still returns true.
        /// </summary>
        public async Task<bool> SaveItem(CountDetailPlus detail)
        {
            try
            {
                if (detail == null)
                {
                    throw new Exception("Item is null");
                }
                var success = false;
                // AcceptEdits runs only when ThereWereChanges is set, and always before either
                // save path.
                if (detail.ThereWereChanges)
                {
                    detail.AcceptEdits();
                }
                if (NetworkIsAvailable)
                {
                    // A blind-scanned item is re-read from the server with its edited values
                    // copied over, and its local row is removed before the server save. If the
                    // re-read throws, the local row is kept, and the catch reports the error
                    // instead of falling back.
                    if (detail.BlindScan)
                    {
                        detail = await GetRefreshedDetail(detail);
                        DeleteLocalItem(detail.CountId, detail.ItemNumber);
                    }
                    success = await SaveItemToServer(detail, false);
                }
                if (success)
                {
                    warnedOfLocalSave = false;
                }
                else
                {
                    // Any failed or skipped server save marks the item BlindScan. A later SaveItem
                    // of it then refreshes it from the server and clears its local row first.
                    detail.BlindScan = true;
                    if (SaveItemToLocal(detail))
                    {
                        if (NetworkIsAvailable)
                        {
                            PlayFeedback(FeedbackType.NetworkError);
                            DataStatus = "Could not save item to network.  Backup Saved Locally. Check CPConnect on your Server!.";
                        }
                        else
                        {
                            // Offline, the ItemAdded cue plays only once per run of local saves;
                            // warnedOfLocalSave resets only after a successful server save.
                            if (!warnedOfLocalSave)
                            {
                                PlayFeedback(FeedbackType.ItemAdded);
                                warnedOfLocalSave = true;
                            }
                            DataStatus = "Backup Saved Locally. WiFi not connected.";
                        }
                    }
                    else
                    {
                        PlayFeedback(FeedbackType.GeneralError);
                        // Thrown inside the try, so it ends in the catch below, which sets the
                        // save-error status and plays the error cue twice.
                        throw new Exception("Unable to save local item");
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                DataStatus = "*** Save Error ***: " + e.Message;
                await PlayFeedback(FeedbackType.GeneralError);
                await PlayFeedback(FeedbackType.GeneralError);
            }
            return false;
        }
        private bool warnedOfLocalSave;
        /// <summary>
        /// Read from the setting on every access, so a changed setting applies to the next save.
        /// </summary>
        public bool UseAsyncSave
        {
            get
            {
                return DataSource.SettingValueBoolean("BatchCountUseAsyncSave");
            }
        }
        /// <summary>
        /// forceSync makes the save wait for the server even when the async setting is on.
        /// SaveStoredItem uses it so a local row is deleted only after a confirmed save.
        /// </summary>
        public async Task<bool> SaveItemToServer(CountDetailPlus item, bool forceSync = false)
        {
            try
            {
                if (item == null)
                {
                    throw new ArgumentException("Null item");
                }
                if (!NetworkIsAvailable)
                {
                    throw new Exception("Unable to save item. Network is not available.");
                }
                if (UseAsyncSave && !forceSync)
                {
                    ModelStatus = "Save item " + item.ItemNumber + " async";
                    Stopwatch clock = new Stopwatch();
                    clock.Start();
                    // The call is not awaited here. The stopwatch therefore covers only making the
                    // call, and true is returned before any server result.
                    DataSource.AddUpdateCountDetailItemAsync(item, true);
                    clock.Stop();
                    ModelStatus = $"Saved item {item.ItemNumber} async elapsed {clock.ElapsedMilliseconds}ms.";
                    return true;
                }
                else
                {
                    ModelStatus = "Saving item " + item.ItemNumber;
                    var id = await DataSource.AddUpdateCountDetailItem(item, true);
                    if (!id)
                    {
                        throw new Exception("Unable to save item " + item.ItemNumber + ".");
                    }
                    ModelStatus = "Saved item " + item.ItemNumber;
                    return true;
                }
            }
            catch (Exception e)
            {
                ModelStatus = "Save " + item.ItemNumber + " to Server Error:" + e.Message;
                await PlayFeedback(FeedbackType.GeneralError);
            }
            return false;
        }

        /// <summary>
        /// Replays every locally stored detail of the current count against the server. Returns
        /// true when nothing is left locally, which includes the case where there was nothing to
        /// save.
        /// </summary>
        public async Task<bool> SaveStoredItems()
        {
            var itemCount = LocalItemCount;
            int itemCountAfter = 0;
            if (itemCount > 0)
            {
                if (!NetworkIsAvailable)
                {
                    DataStatus = "Network Not Available";
                    return false;
                }
                else
                {
                    ModelStatus = "Saving " + itemCount.ToString() + " local items.";
                }
                var itemsLocal = DataSource.SQLDb.CountItems(CountID);
                int errorCount = 0;
                foreach (CountDetailPlus countDetailLocal in itemsLocal)
                {
                    var success = await SaveStoredItem(countDetailLocal);
                    
                    if (success)
                    {
                        DataStatus = "Saved " + countDetailLocal.Label;
                    }
                    else
                    {
                        DataStatus = "Failed to Save " + countDetailLocal.Label;
                        errorCount++;
                    }
                    // The loop stops at the fifth failure. For example, with 12 local items
                    // failing at items 2, 4, 6, 8 and 9, items 10 to 12 are not tried.
                    if (errorCount == 5)
                    {
                        //abort!
                        DataStatus = "5 Items have failed to save! Quitting.";
                        await PlayFeedback(FeedbackType.NetworkError);
                        // Keeps the abort message visible for three seconds before the summary
                        // message replaces it.
                        await Task.Delay(3000);
                        break;
                    }
                }
                // The remaining local count, not the number of successes, decides the summary
                // message and the return value.
                itemCountAfter = LocalItemCount;
                if (itemCountAfter > 0)
                {
                    DataStatus = "Warning: Did not save " + itemCountAfter.ToString() + " items.";
                    await PlayFeedback(FeedbackType.GeneralError);
                }
                else
                {
                    DataStatus = "Saved " + itemCount.ToString() + " locally stored items.";
                    await PlayFeedback(FeedbackType.GeneralSuccess);
                }
            }
            return itemCountAfter == 0;
        }
        /// <summary>
        /// Re-reads the item from the server by item number and copies the stored quantity, date
        /// and status onto it, then saves synchronously. The local row is deleted only after that
        /// save succeeds, so a failure leaves it for the next run. Each lookup also sets DataStatus
        /// and plays a found or not-found cue.
        /// </summary>
        public async Task<bool> SaveStoredItem(CountDetailPlus countDetailLocal)
        {
            ModelStatus = "Reading count detail " + countDetailLocal.ItemNumber;
            var detail = await CountDetailItem(SelectedCount.CountId, countDetailLocal.ItemNumber);
            if (detail != null)
            {
                detail.EditedOnHand = countDetailLocal.NewOnHand;
                detail.UpdateDateTime = countDetailLocal.UpdateDateTime;
                detail.EditedStatusTy = countDetailLocal.StatusTy;
                detail.AcceptEdits();
                bool success = NetworkIsAvailable; ;
                if (success)
                {
                    success = await SaveItemToServer(detail, true);
                }
                if (success)
                {
                    DataSource.SQLDb.DeleteCountDetailItem(countDetailLocal);
                    return success;
                }
                
            }
            return false;
        }
        /// <summary>
        /// Throws when the server has no match, which SaveItem's catch reports as a save error.
        /// BlindScan is cleared on the returned copy, so a failed save that follows sets it again.
        /// </summary>
        public async Task<CountDetailPlus> GetRefreshedDetail(CountDetailPlus countDetailLocal)
        {
            var detail = await CountDetailItem(SelectedCount.CountId, countDetailLocal.ItemNumber);
            if (detail == null)
            {
                throw new Exception("RefreshDetail: Cannot get detail from server");
            }
            detail.EditedOnHand = countDetailLocal.NewOnHand;
            detail.UpdateDateTime = countDetailLocal.UpdateDateTime;
            detail.EditedStatusTy = countDetailLocal.EditedStatusTy;
            detail.BlindScan= false;

            return detail;
        }
        /// <summary>
        /// Counts local rows for CountID. With no selected count it therefore asks for count "0".
        /// Errors give 0 and a ModelStatus message.
        /// </summary>
        public int LocalItemCount
        {
            get
            {
                try
                {
                    return DataSource.SQLDb.CountItemCount(CountID);
                }
                catch (Exception e)
                {
                    ModelStatus = "LocalItemCount Error:" + e.Message;
                }
                return 0;
            }
        }
        /// <summary>
        /// Returns the deleted local row, or null when there was none. A failed delete throws, and
        /// LocalItemCount is re-announced only after a real delete.
        /// </summary>
        public CountDetailPlus DeleteLocalItem(string countId,string itemNumber)
        {
            var detail = DataSource.SQLDb.CountItem(countId, itemNumber);
            if (detail != null)
            {
                if (!DataSource.SQLDb.DeleteCountDetailItem(detail))
                {
                    throw new Exception("Unable to delete local item");
                }
                OnPropertyChanged(nameof(LocalItemCount));
            }
            return detail;
        }

        /// <summary>
        /// Derived classes may override this. A false return makes SaveItem throw its local-save
        /// error.
        /// </summary>
        public virtual bool SaveItemToLocal(CountDetailPlus detail)
        {
            if (DataSource.SQLDb.AddorUpdateCountDetail(detail))
            {
                OnPropertyChanged(nameof(LocalItemCount));
                return true;
            }
            return false;
        }

        protected CountDetailPlus CreateCountItemfromInvItem(InventoryItemPlus invItem, int seqno)
        {
            try
            {
                // Seeds the current, new and edited copies of max, min, on-hand and location with
                // the same inventory values. Null Barcodes give null BarcodeStrings. Any
                // exception, such as a null invItem or no selected count, makes the method return
                // null.
                var item = new CountDetailPlus
                {
                    NotYetInCount = true,
                    ItemNumber = invItem.ItemNumber,
                    Description = invItem.Description1,
                    Description2 = invItem.Description2,
                    BarcodeStrings = invItem.Barcodes?.Select(s => s.Data).ToList(),
                    CountId = selectedCount.CountId,
                    CreateDateTime = DateTime.Now,
                    UpdateDateTime = DateTime.Now,
                    CurrMax = invItem.Maximum,
                    NewMax = invItem.Maximum,
                    EditedMax = invItem.Maximum,
                    CurrMin = invItem.Minimum,
                    NewMin = invItem.Minimum,
                    EditedMin = invItem.Minimum,
                    CurrOnHand = invItem.QuantityOnHand,
                    NewOnHand = invItem.QuantityOnHand,
                    EditedOnHand = invItem.QuantityOnHand,
                    CurrRLoc = invItem.RetailLocationCode,
                    NewRLoc = invItem.RetailLocationCode,
                    EditedRLoc = invItem.RetailLocationCode,
                    InvType = invItem.Invtype,
                    Seqno = seqno,
                    SeriousFl = false,
                    Scanned = false,
                    StatusTy = "C",
                    EditedStatusTy = "U",
                    RetailPrice = invItem.Price
                };
                return item;
            }
            catch (Exception e)
            {
            }
            return null;
        }

        protected async Task<InventoryItemPlus> InventoryItem(string searchData)
        {
            return await DataSource.GetInventoryItem(searchData, true);
        }
        /// <summary>
        /// Needs the network up front, then saves the current item and flushes the local store,
        /// returning only the flush result. A current item whose server save fails lands locally
        /// and is then replayed by the flush.
        /// </summary>
        public async Task<bool> EndEditSession()
        {
            if (!NetworkIsAvailable)
            {
                DataStatus = "Network is not available.";
                return false;
            }
            if (CurrentItem != null)
            {
                await SaveItem(CurrentItem);
            }
            return await SaveStoredItems();
        }
        private bool _setScannedAsUpdated;
        /// <summary>
        /// Plain stored option; setting it always raises a change notice, even for the same value.
        /// </summary>
        public bool OptionSetScannedAsUpdated
        {
            get
            {
                return _setScannedAsUpdated;
            }
            set
            {
                _setScannedAsUpdated = value;
                OnPropertyChanged(nameof(OptionSetScannedAsUpdated));
            }
        }

        public bool AllowPriceChange
        {
            get
            {
                // True only for the text "True" in any letter case; any other text gives false.
                return DataSource.SettingValue("AllowPriceChange").Equals("True", StringComparison.OrdinalIgnoreCase);
            }
        }
        public string BarcodeButtonText
        {
            get
            {
                if (AssignBarcodeMode)
                {
                    return "Cancel Assign Barcode";
                }
                return "Assign Barcode";
            }
        }
    }
}
