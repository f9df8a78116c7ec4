/*
 * Runs a batch inventory count session driven by barcode scans. StartSession subscribes
 * BarcodeHandler to the data layer's barcode event, and EndSession removes it and resets state.
 * RefreshItems loads the selected count's detail lines into Items and builds a barcode-to-item
 * lookup from them. Each scan is matched through that lookup; unmatched scans become new lines via
 * an inventory lookup, a prompt page, or the AlwaysAddItems and AlwaysDiscardItems switches. Edits
 * stay in memory until SaveAllChanges sends queued barcodes, resolves blind-scanned placeholder
 * lines and saves every changed line, while ItemsToDisplay filters Items for variance or unscanned
 * views.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using Honeywell.AIDC.CrossPlatform;
using System.Linq;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using LanvaTix.Data;
using LanvaTix.Models;
using LanvaTix.Views;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;

namespace LanvaTix.ViewModels
{
    public class ViewModelCount : ViewModelCountBase
    {
        /// <summary>
        /// ProcessUnrecognizedScanData checks the discard flag before the add flag, so when both
        /// are true an unknown scan is discarded. ResetVariables sets both back to false.
        /// </summary>
        public bool AlwaysAddItems = false;
        public bool AlwaysDiscardItems = false;
        /// <summary>
        /// When true, AddItem moves new lines into the count's Keyfld retail location even if the
        /// count's UpdRetlocFl is off.
        /// </summary>
        public bool AddNewItemsToRetailLocation = false;
        /// <summary>
        /// Rebuilt from the loaded lines in RefreshItems and extended by AddItem with a new line's
        /// barcodes, so later scans of those barcodes match in FindCountDetail.
        /// </summary>
        private BarcodeRepository barcodes = new BarcodeRepository();
        private List<CountDetailPlus> dupes = new();

        /// <summary>
        /// Barcodes queued for SaveNewBarcodes; after each save attempt only the ones that failed
        /// remain, so they are retried on the next save.
        /// </summary>
        public List<Barcode> NewBarcodes = new();

        public string LastError = "";
      
       public ViewModelCount(DataLayer repo, INavigation mainPageNav) : base(repo, mainPageNav)
        {
        }

        /// <summary>
        /// Each call adds another subscription, so pair it with EndSession, which removes it.
        /// </summary>
        public void StartSession()
        {
            DataSource.NewBarcode += BarcodeHandler!;
            DataStatus = "Batch Count Session Started";
        }
        /// <summary>Turn off barcode input</summary>
        public async Task<bool> EndSession()
        {
            DataSource.NewBarcode -= BarcodeHandler!;
            // Resetting clears SelectedCount, so the RefreshItems call inside leaves Items empty.
            await ResetVariables();
            DataStatus = "Batch Count Session Completed";
            return true;
        }

        public async Task<bool> ResetVariables()
        {
            // This must come before RefreshItems: with no count selected, RefreshItems skips the
            // server load and returns an empty list.
            SelectedCount = null;
            await RefreshItems();
            AlwaysAddItems = false;
            AlwaysDiscardItems = false;
            AddNewItemsToRetailLocation = false;
            // Clearing searching lets the next scan pass BarcodeHandler's guard even if a previous
            // handler left the flag set.
            searching = false;
            AssignBarcodeMode = false;
            return true;
        }

        /// <summary>
        /// Backing field; read and write it through Items, which never returns null and raises the
        /// ItemsToDisplay change on assignment.
        /// </summary>
        private ObservableCollection<CountDetailPlus>? itemsDoNotSet;

        private ObservableCollection<CountDetailPlus> Items
        {
            get
            {
                if (itemsDoNotSet == null)
                {
                    itemsDoNotSet = new ObservableCollection<CountDetailPlus>();
                }
                return itemsDoNotSet;
            }
            set
            {
                itemsDoNotSet = value;
                // Only a whole new collection raises this notification; Items.Add does not, so
                // filtered views built by ItemsToDisplay do not show added lines until the
                // property is raised again.
                OnPropertyChanged(nameof(ItemsToDisplay));
            }
        }



        private bool showUnScanned;
        private bool showVariance;

        /// <summary>
        /// Empties Items and the barcode lookup first, so a failed load leaves nothing stale. A
        /// count in status "C" is switched to "U" on the server before its lines are loaded, and a
        /// failed switch aborts the load. Returns false only when an exception is caught, and
        /// returns true with nothing loaded when no count is selected.
        /// </summary>
        public async Task<bool> RefreshItems()
        {
            barcodes = new();
            List<CountDetailPlus> refreshedItems = new List<CountDetailPlus>();
            Items = new ObservableCollection<CountDetailPlus>(refreshedItems);

            try
            {
                if (SelectedCount != null && SelectedCount.CountId.Length > 0)
                {
                    if (SelectedCount.StatusType == "C")
                    {
                        ModelStatus = "Changing Count Status to Updated...";
                        if (!await DataSource.ChangeCountStatus(SelectedCount.CountId, "U"))
                        {
                            throw new Exception("Unable to change count status from created to updated.");
                        };
                    }

                    ModelStatus = "Getting Items...";
                    refreshedItems = await DataSource.CountDetailItems(SelectedCount.CountId);
                    if (refreshedItems.Count > 0)
                    {
                        ModelStatus = "Preparing Items...";
                        refreshedItems?.ForEach(i => { i.ResetEdits(); }); // ensure all edits start with the saved version
                        ModelStatus = "Getting Barcodes...";
                        // Built only when lines exist; with zero lines the empty repository from
                        // the start of the method stays.
                        barcodes = new BarcodeRepository(refreshedItems!);
                    }

                    Items = new ObservableCollection<CountDetailPlus>(refreshedItems); // stash a copy
                    // Example: expected 50 and loaded 46 gives difference 4, status "Item Count
                    // Mismatch 4" and the ItemDeleted sound. A difference of 2 still shows the
                    // mismatch status but plays GeneralSuccess.
                    if (refreshedItems!.Count == SelectedCount.ItemCount)
                    {
                        ModelStatus = $"{Items.Count} items";
                        await PlayFeedback(FeedbackType.GeneralSuccess);

                    }
                    else
                    {
                        int difference = Math.Abs(SelectedCount.ItemCount - refreshedItems.Count);
                        ModelStatus = $"Item Count Mismatch {difference}";
                        DataStatus = $"Expected {SelectedCount.ItemCount}, found {refreshedItems.Count}";

                        await PlayFeedback(difference > 3 ? FeedbackType.ItemDeleted : FeedbackType.GeneralSuccess);
                    }


                }
                return true;
            }
            catch (Exception ex)
            {
                ModelStatus = ("Cannot refresh items:" + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Variance takes priority over unscanned when both are on. Filtered views are new
        /// collections built on each read, while the unfiltered view is Items itself. The getter
        /// also writes ModelStatus, for example "Showing 12 Items." when unfiltered or "Showing
        /// Variance Items." when filtered.
        /// </summary>
        public ObservableCollection<CountDetailPlus> ItemsToDisplay
        {
            get
            {
                string typeOfItems = ShowVariance ? "Variance" : ShowUnScanned ? "Unscanned" : Items.Count.ToString();
                ModelStatus = $"Showing {typeOfItems} Items.";

                if (ShowVariance)
                {
                    // A line counts as a variance when its edited on-hand quantity differs from
                    // the current one.
                    return new ObservableCollection<CountDetailPlus>((Items.Where(w => w.EditedOnHand != w.CurrOnHand).ToList()));
                }

                if (ShowUnScanned)
                {
                    return new ObservableCollection<CountDetailPlus>((Items.Where(w => !w.Scanned).ToList()));
                }

                return Items;
            }
        }

        /// <summary>
        /// Returns one more than the highest Seqno, so gaps are not filled. For Seqnos 3, 7 and 5
        /// it returns 8; with no lines it returns 1.
        /// </summary>
        private int NextSeqNo()
        {
            if (Items != null && Items.Count > 0)
            {
                return (Items.Max(m => m.Seqno) + 1);
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// This is an async void event handler, so every exception is caught inside it. The first
        /// block drops scans when RespondToBarcode is off unless the label type is
        /// "Manual:EditCount", then validates the data. Under searchLock it claims the searching
        /// flag, so only one scan is processed at a time and a scan arriving meanwhile is reported
        /// and dropped. These early exits return before the second try, so they do not clear the
        /// flag held by the scan in progress.
        /// </summary>
        public async void BarcodeHandler(object sender, ScanEventArgs e)
        {
            try
            {
                   if (!(RespondToBarcode || (e.LabelType == "Manual:EditCount")))
                {
                    throw new Exception("EditCount:Ignored '" + e.Data + "'");
                }

                EnsureDataIsOK(e.Data);

                lock (searchLock)
                {
                    if (searching == true)
                    {
                        throw new Exception("Already searching");
                    }
                    else
                    {
                        searching = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ModelStatus = ("Unable to process '" + e.Data + "' Error:" + ex.Message);
                return;
            }

            try
            {
                ModelStatus = "Scanned " + e.Data;
                
                // In assign mode the scan becomes a new barcode for CurrentItem and is not
                // counted.
                if (AssignBarcodeMode)
                {
                    await AssignBarcodeToItemNumber(CurrentItem.ItemNumber, e.Data, "");

                    return;
                }

                CountDetailPlus found = FindCountDetail(e.Data);
                if (found == null)
                {
                    await ProcessUnrecognizedScanData(e.Data);
                    return;
                }
                else
                {
                    ProcessFoundItem(found);
                }


            }
            catch (Exception ex)
            {
                ModelStatus = ("Unable to process '" + e.Data + "' Error:" + ex.Message);
            }
            finally
            {
                // The flag is cleared once the awaited work returns. For an unknown item that is
                // after the prompt page is pushed, not after the user answers it.
                searching = false;
            }
        }

        /// <summary>
        /// The line the prompt page works on; it is set before the page is pushed.
        /// </summary>
        public CountDetailPlus PendingCountDetailItem { get; set; }

        /// <summary>
        /// Checks the discard flag first. An inventory lookup runs only when the network is
        /// available; without a match the code builds a placeholder line marked BlindScan with a
        /// "Missing Inventory" exception. SaveAllChanges later tries to resolve these placeholder
        /// lines through ResolveBlindItemsReturnDupes.
        /// </summary>
        public async Task<bool> ProcessUnrecognizedScanData(string data)
        {
            if (AlwaysDiscardItems==true)
            {
                ModelStatus = "Discarded " + data + " scan";
                PlayFeedback(FeedbackType.ItemDeleted);
                return true;
            }

            CountDetailPlus countItem = null;
            InventoryItemPlus invItem = null;

            if (NetworkIsAvailable)
            {
                invItem = await InventoryItem(data);
            }

            if (invItem != null)
            {

                countItem = CreateCountItemfromInvItem(invItem, NextSeqNo());


            }
            else
            {
                // no inventory item: create a scaffold of the count  item
                countItem = new CountDetailPlus()
                {
                    ItemNumber = data,
                    CountId = SelectedCount.CountId,
                    Description = "Scanned " + data,
                    EditedException = "Missing Inventory",
                    ExceptMsg = "Missing Inventory",
                    BlindScan = true,
                    EditedSeason = "",
                    EditedRLoc = "",
                    EditedOnHand = 0
                };

            }

            // The non-short-circuit | evaluates both sides. When the count type is "s" in any
            // case, or UpdSeasonFl is set, the new line takes Keyfld as its season.
            if (SelectedCount.CountTy.ToLower().Equals("s") | SelectedCount.UpdSeasonFl)
            {
                countItem.EditedSeason = SelectedCount.Keyfld;
            }

            if (AlwaysAddItems == true)
            {
                return await AddItem(countItem);
            }
            else
            {
                await PromptForNewItem(countItem);
            }
            return true;
        }

        /// <summary>
        /// Passes the line over through PendingCountDetailItem and pushes a page that is given this
        /// view model. It returns as soon as the page has been pushed.
        /// </summary>
        private async Task<bool> PromptForNewItem(CountDetailPlus countItem)
        {
            await PlayFeedback(FeedbackType.GeneralPrompt);
            PendingCountDetailItem = countItem;
            PromptNewCountDetail prompt = new PromptNewCountDetail(this);
            await Navigation.PushAsync(prompt);
            return true;
        }

        /// <summary>
        /// Makes two passes: first it maps the scan to an item number through the barcode lookup,
        /// then it tries the item number from ItemNumberFrom4000Barcode with "UPC". Item numbers
        /// are compared ignoring case and the first match wins; a miss also sets the status text.
        /// </summary>
        private CountDetailPlus FindCountDetail(string data)
        {
            String modelnumber = barcodes.LookupItemNumber(data);
            CountDetailPlus found =
                Items.FirstOrDefault(f => f.ItemNumber.Equals(modelnumber, StringComparison.OrdinalIgnoreCase));

            if (found == null)
            {
                found = Items.FirstOrDefault(f => f.ItemNumber.Equals(ItemNumberFrom4000Barcode(data, "UPC"), StringComparison.OrdinalIgnoreCase));
            }


            if (found == null)
            {
                ModelStatus = "Cannot find item for '" + data + "'";
            }
            return found;
        }

        /// <summary>
        /// Tries the raw scan as an item number first. Failing that, it uses the barcode lookup,
        /// and if the lookup returns the scan unchanged, it falls back to
        /// ItemNumberFrom4000Barcode.
        /// </summary>
        private CountDetailPlus FindCountDetailOld(string data)
        {
            CountDetailPlus found = Items.FirstOrDefault(f => f.ItemNumber.Equals(data, StringComparison.OrdinalIgnoreCase));

            if (found == null)
            {
                String modelnumber = "";
                modelnumber = barcodes.LookupItemNumber(data);
                if (modelnumber.Equals(data))
                {
                    modelnumber = ItemNumberFrom4000Barcode(data, "UPC");
                }
                found = Items.FirstOrDefault(f => f.ItemNumber.Equals(modelnumber, StringComparison.OrdinalIgnoreCase));
                if (modelnumber != data)
                {
                    //Inventory Barcode
                    found = Items.FirstOrDefault(f => f.ItemNumber.Equals(modelnumber, StringComparison.OrdinalIgnoreCase));
                }
            }


            if (found == null)
            {
                ModelStatus = "Cannot find item for '" + data + "'";
            }
            return found;
        }

        /// <summary>
        /// Example: with Keyfld "A12", the line's EditedRLoc "B03" and UpdRetlocFl set, EditedRLoc
        /// becomes "A12" and Scanned is reset to false. A blank Keyfld never triggers this. When
        /// offline the server save is skipped and saveOK stays true, so the line is added locally
        /// only. The method returns true even when the save fails; only the status and sound report
        /// that failure.
        /// </summary>
        public async Task<bool> AddItem(CountDetailPlus item)
        {
            ModelStatus = "Item Accepted";

            bool adjustRetailLocation =
                !string.IsNullOrWhiteSpace(SelectedCount.Keyfld) &&
                !item.EditedRLoc.Equals(SelectedCount.Keyfld, StringComparison.OrdinalIgnoreCase) &&
                (SelectedCount.UpdRetlocFl | AddNewItemsToRetailLocation);

            if (adjustRetailLocation == true)
            {
                  item.EditedRLoc = SelectedCount.Keyfld;
                item.Scanned = false;
            }
                

            bool saveOK = true;
            if (NetworkIsAvailable)
            {
                saveOK = await SaveItemToServer(item, false);
            }

            if (saveOK)
            {
                PlayFeedback(FeedbackType.ItemAdded);
               
                item.NotYetInCount = false;
                Items.Add(item);
                if (item.BarcodeStrings?.Count >0)
                {
                    foreach(var barcode in item.BarcodeStrings)
                    {
                        // Registers the line's trimmed barcodes so the next scans match this line.
                        barcodes.AddBarcode(item.ItemNumber, barcode.Trim());
                    }

                }

                 // Counts the current scan against the line just added.
                 ProcessFoundItem(item);


            }
            else
            {
                await PlayFeedback(FeedbackType.GeneralError);
                ModelStatus = "Item not added.";
            }

            return true;
        }

        public int UnsavedChangesCount()
        {
            return Items.Where(f => f.ThereWereChanges).Count();
        }

        /// <summary>
        /// For each blind line, the scanned value is looked up in inventory. If inventory returns a
        /// different item number, the line is either marked as a duplicate (when the count already
        /// has that item) or rewritten to the real item and saved. BlindScan stays true when that
        /// save fails, so the line is retried on the next call. Lines with no inventory match, or
        /// with the same number, are left alone. The result replaces Dupes.
        /// </summary>
        public async Task<List<CountDetailPlus>> ResolveBlindItemsReturnDupes(IEnumerable<CountDetailPlus> blindItems)
        {
            List<CountDetailPlus> dupes = new();

                    foreach (var countDetailItem in blindItems)
                    {
                        ModelStatus = "Resolving " + countDetailItem.ItemNumber;
                        var invItem = await InventoryItem(countDetailItem.ItemNumber);
                        if (invItem != null && !invItem.ItemNumber.Equals(countDetailItem.ItemNumber, StringComparison.OrdinalIgnoreCase))
                        {
                            CountDetailPlus found = FindCountDetail(invItem.ItemNumber);
                            if (found != null)
                            {
                                countDetailItem.Description = $"Duplicate of {invItem.ItemNumber}";
                                dupes.Add(countDetailItem);
                            }
                            else
                            {
                                countDetailItem.ItemNumber = invItem.ItemNumber;
                                countDetailItem.BarcodeStrings = invItem.Barcodes?.Select(s => s.Data)?.ToList();
                                countDetailItem.Description = invItem.Description1;
                                countDetailItem.InvType = invItem.Invtype!;
                                countDetailItem.CurrRLoc = invItem.RetailLocationCode!;
                                // Clears BlindScan only when the server save succeeds.
                                countDetailItem.BlindScan = !await SaveItemToServer(countDetailItem, false); // just push the item number change;
                            }
                        }
                    }
                   Dupes= dupes;
            return Dupes;
        }

        public List<CountDetailPlus> Dupes
        {
            get
            {
                return dupes;
            }
            // Also notifies DupeCount, because that count is derived from this list.
            set
            {
                dupes = value;
                OnPropertyChanged(nameof(Dupes));
                OnPropertyChanged(nameof(DupeCount));
            }
        }
        public int DupeCount
        {
            get
            {
                return dupes.Count;
            }
        }

        /// <summary>
        /// Works in a fixed order: queued barcodes first (a failure only warns and continues), then
        /// blind-line resolution (which can rename and save lines), then each changed line.
        /// Example: 10 changed lines with 9 saved gives "Saved 9 out of 10 changes" and returns
        /// false. Being offline raises InvalidOperationException, which plays NetworkError and
        /// returns false.
        /// </summary>
        public async Task<bool> SaveAllChanges()
        {
            try
            {
                if (Items == null) return true; // nothing to save;

                if (!NetworkIsAvailable)
                {
                    throw new InvalidOperationException("Network is not available");
                }

                // first, save the barcodes
                bool resultNewBarcodes = await SaveNewBarcodes();
                if (!resultNewBarcodes)
                {
                    ModelStatus = "Warning:Unable to save barcodes";
                    await PlayFeedback(FeedbackType.NetworkError);
                }


                // resolve scaffold CD items that were found (they may be found by scanning a barcode)
                var blindItems = Items.Where(f => f.BlindScan);
                await ResolveBlindItemsReturnDupes(blindItems);

                // Get the items that have been changed
                var changedItems = Items.Where(f => f.ThereWereChanges).ToList();
                // Returns true with no status update when nothing has changed.
                if (changedItems.Count == 0) return true;

                int count = 0;
                foreach (var change in changedItems)
                {
                    if (await SaveItemToServer(change, true))
                    {
                        count++;
                    }
                }

                OnPropertyChanged(nameof(ItemsToDisplay));
                ModelStatus = $"Saved {count} out of {changedItems.Count} changes";

                return count == changedItems.Count;
            }
            catch (InvalidOperationException ioex)
            {
                ModelStatus = $"Operation Error: {ioex.Message}";
                PlayFeedback(FeedbackType.NetworkError);
            }
            catch (Exception ex)
            {
                ModelStatus = $"Error: {ex.Message}";
                PlayFeedback(FeedbackType.GeneralError);
            }
            return false;
        }

        /// <summary>
        /// Whether a barcode already on another item may be moved comes from the
        /// AllowBarcodeReassign setting.
        /// </summary>
        public async Task<bool> AddNewBarcode(Barcode bc)
        {
            bool success = await DataSource.AddBarcodeToItemNumber(bc.ItemNumber, bc.Data, bc.CodeType, AllowBarcodeReassign);
            if (!success)
            {
                ModelStatus = $"Unable to save barcode '{bc.Data}'";
                return false;
            }

            return true;
        }

        public bool AllowBarcodeReassign
        {
            get
            {
                return DataSource.SettingValueBoolean("AllowBarcodeReassign");
            }
        }

        public async Task<bool> SaveNewBarcodes()
        {
            // An empty queue succeeds without checking the network.
            if (NewBarcodes?.Count == 0)
            {
                return true;
            }

            try
            {
                if (!NetworkIsAvailable)
                {
                    throw new Exception("Network is not available");
                }

                List<Barcode> failedBarcodes = new();
                foreach (var bc in NewBarcodes)
                {
                    if (!await AddNewBarcode(bc)) failedBarcodes.Add(bc);
                }
                // Keeps only the failures for the next attempt before reporting them.
                NewBarcodes = failedBarcodes;

                if (failedBarcodes.Count > 0)
                {
                    throw new Exception($"Failed to save {failedBarcodes.Count} barcodes");
                }
              
            }
           
            catch (Exception ex)
            {
                ModelStatus = ex.Message;
                await PlayFeedback(FeedbackType.GeneralError);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Returns false when no count is selected, the CountId is empty, or an exception is
        /// caught. LastError is cleared first and takes DataSource.LastError only when the server
        /// reports failure, so it reflects just this call.
        /// </summary>
        public async Task<bool> UpdateCPCount()
        {
            try
            {
                LastError = "";
                if (SelectedCount != null && !SelectedCount.CountId.Equals(string.Empty))
                {
                    bool success = await DataSource.UpdateCPCount(SelectedCount.CountId);
                    if (!success)
                    {
                        LastError = DataSource.LastError;
                    }
                    return success;
                }
            }
            catch (Exception ex)
            {
                ModelStatus = ex.Message;
            }

            return false;
        }
        public bool ShowUnScanned
        {
            get
            {
                return showUnScanned;
            }
            // Notifies only on an actual change; ItemsToDisplay is raised too so bound lists
            // refilter.
            set
            {
                if (showUnScanned != value)
                {
                    showUnScanned = value;
                    OnPropertyChanged(nameof(ShowUnScanned));
                    OnPropertyChanged(nameof(ItemsToDisplay));
                }
            }
        }

        public bool ShowVariance
        {
            get
            {
                return showVariance;
            }
            // Works like ShowUnScanned; when both filters are on, ItemsToDisplay shows variance.
            set
            {
                if (showVariance != value)
                {
                    showVariance = value;
                    OnPropertyChanged(nameof(ShowVariance));
                    OnPropertyChanged(nameof(ItemsToDisplay));
                }
            }
        }




    }


}
