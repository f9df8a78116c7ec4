/*
 * Runs the inventory edit screen. Scans from DataSource.NewBarcode go either to electronic-label
 * handling or to a search, and a search first saves the current item, then loads the found item
 * into an InventoryPair and reconciles its label link with the web label service in
 * DataSource.PricerMan. InvPair is the shared state: the selected location and season, the saving
 * flag and the sales list are read from it or written through it. Linking, unlinking and flashing
 * call PricerMan, poll for completion and write the web item back with AddUpdateELabelItem. Init
 * must load the lookup lists before a search, and EndSession detaches the scan handler that the
 * constructor attaches.
 */
using LanvaTix.Data;
using LanvaTix.Models;
using LanvaTix.Models.Pricer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanvaTix.ViewModels
{
    public class ViewModelEditInv : ViewModelBaseWithData
    {
        /// <summary>
        /// Read once in the constructor from the "AlwaysGetSalesStats" setting. When it is true,
        /// each successful search from a scan also loads the sales history.
        /// </summary>
        bool AlwaysGetSalesStats;
        /// <summary>
        /// Busy flag for SearchForAsync. A new search is refused only while this is set and
        /// SearchStartedAt is less than 15 seconds old, so a flag left set expires. For example,
        /// with a start at 10:00:00, a scan at 10:00:10 is refused and one at 10:00:16 proceeds.
        /// </summary>
        public bool Searching = false;
        public DateTime SearchStartedAt = DateTime.MinValue;
        public bool WaitForPricer;
        /// <summary>
        /// Both settings are read once here. The scan subscription stays in place until EndSession
        /// removes it, so each instance that is built must be ended to stop receiving scans.
        /// </summary>
        public ViewModelEditInv(DataLayer repo, INavigation mainPageNav) : base(repo, mainPageNav)
        {
            AlwaysGetSalesStats = repo.SettingValueBoolean("AlwaysGetSalesStats");
            ShowCost = repo.SettingValueBoolean("LiveShowCost");
            DataSource.NewBarcode += HandleNewBarcode;
        }

        bool pricerCheckMode = true;
        /// <summary>
        /// Lock object for the check-and-set of the linking flag in LinkPricerLabeltoInvItem.
        /// </summary>
        object linkingLock = new object();

        public bool ShowCost { get; set; }

        #region Initialization

        /// <summary>
        /// Each lookup list is fetched only while it is still null, so repeated calls reuse lists
        /// that are already loaded. Any failure sets DataStatus and returns false. Lists loaded
        /// before the failure are kept, and the failed one stays null, so the next call fetches it
        /// again.
        /// </summary>
        public async Task<bool> Init()
        {
            try
            {
                if (RetailLocations == null)
                {
                    ModelStatus = "Getting Retail Locations";
                    // Placeholder entry with an empty code, kept at index 0. SearchForAsync
                    // selects it by Code == "" to show that no location is assigned.
                    var emptyLocation = new RetailLocation()
                    {
                        Code = "",
                        Name = "No Location"
                    };
                    var serverLocations = await DataSource.RetailLocations();
                    // The list is assigned only after the server call returns, so a throwing fetch
                    // leaves RetailLocations null rather than holding just the placeholder.
                    RetailLocations = new List<RetailLocation> { emptyLocation };
                    RetailLocations.AddRange(serverLocations);
                }
                if (AdjustmentReasons == null)
                {
                    ModelStatus = "Getting Adjustment Reasons";
                    // Unlike locations and seasons, no empty placeholder is added to the reasons
                    // list.
                    AdjustmentReasons = await DataSource.AdjustmentReasons();
                }
                if (Seasons == null)
                {
                    ModelStatus = "Getting Seasons";
                    // Empty-code placeholder for seasons. It mirrors the location placeholder and
                    // is also picked by SearchForAsync through Code == "".
                    var emptySeason = new Models.Season()
                    {
                        Code = "",
                        Name = "No Season"
                    };
                    var serverSeasons = await DataSource.Seasons();
                    Seasons = new List<Season> { emptySeason };
                    Seasons.AddRange(serverSeasons);
                }

                ModelStatus = "Lists received.";

            }
            catch (Exception ex)
            {
                DataStatus = "Error:" + ex.Message;
                return false;
            }
            return true;
        }

        #endregion

        #region Inventory / Link Pair

        /// <summary>
        /// Backing field for InvPair. The code properties further down read and write it directly,
        /// so they see a null pair as having no codes.
        /// </summary>
        InventoryPair _invPair;

        public List<InventoryImage> Images { get; set; } = new List<InventoryImage>();

        /// <summary>
        /// Assigning a pair first stores it, then re-aligns the location and season selections to
        /// the new pair's codes and clears ItemSales in RefreshLocationAndSeason, and only then
        /// raises the change notices. If that step throws, the new pair is already stored and the
        /// error goes to DataStatus without the notices.
        /// </summary>
        public InventoryPair InvPair
        {
            get
            {
                return _invPair;
            }
            set
            {
                try
                {
                    _invPair = value;
                    RefreshLocationAndSeason();
                    OnPropertyChanged("InvPair");
                    OnPropertyChanged("PricerEnabled");
                }
                catch (Exception ex)
                {
                    DataStatus = "Error trying to assign invpair:" + ex.Message;
                }
            }
        }

        #endregion

        /// <summary>
        /// The flag lives on the pair. With no pair, the getter reads false and writes are dropped.
        /// Save sets it for the duration of a save and clears it in its finally block.
        /// </summary>
        public bool Saving
        {
            get
            {
                return InvPair != null ? InvPair.Saving : false;
            }
            set
            {
                if (InvPair != null)
                {
                    InvPair.Saving = value;
                }
            }
        }

        /// <summary>
        /// Read from and written to the settings store under the key "MinMaxSideBSide" on every
        /// access, so the value is kept between sessions.
        /// </summary>
        public bool MinMaxSideBySide
        {
            get
            {
                return DataSource.SettingValueBoolean("MinMaxSideBSide");

            }
            set
            {
                DataSource.UpdateSettingBool("MinMaxSideBSide", value);
            }
        }

        public bool MinMaxVertical
        {
            get
            {
                // Always the opposite of MinMaxSideBySide, so the two layouts can bind to one
                // setting.
                return !MinMaxSideBySide;
            }
        }

        #region Pricer Methods

        /// <summary>
        /// True while LinkPricerLabeltoInvItem is running, and cleared in its finally block.
        /// </summary>
        bool linking;

        /// <summary>
        /// Add an item to the web so it will show up in the links list when adding a link.
        /// </summary>
        /// <param name="invItem">The inventory item to convert to a web item.</param>
        public async Task<bool> AddItemToWeb(InventoryItemPlus invItem)
        {
            // A null return from GetWebItem counts as "no web item". That covers both a missing
            // item and a lookup that threw, because GetWebItem catches its own errors.
            try
            {
                if (invItem == null)
                {
                    throw new ArgumentNullException(nameof(invItem));
                }

                Item webItem = await GetWebItem(invItem.ItemNumber);
                if (webItem != null)
                {
                    throw new Exception("Web item already exists for " + invItem.ItemNumber);
                }

                webItem = DataSource.PricerMan.CreatePricerItemFromInventoryItem(invItem);
                // AddUpdate returns an id for a queued job. That id, not the item, is then polled
                // as an "items-result" until the service reports it COMPLETED.
                int addUpdateResult = await DataSource.PricerMan.Items.AddUpdate(webItem, webItem.ItemId);
                int result = addUpdateResult;
                return await WaitForItemResult(result, "items-result");
            }
            catch (Exception ex)
            {
                PlayFeedback(FeedbackType.GeneralError);
                DataStatus = "Link Error:" + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Polls every 500 ms for up to 30 seconds until the job status is "COMPLETED". A null
        /// result is retried, and a timeout or any error ends with false and the message in
        /// ModelStatus. For example, a job that completes on the third poll returns true after
        /// about one second.
        /// </summary>
        async Task<bool> WaitForItemResult(int resultId, string resultType)
        {
            Items_Result result = null;

            try
            {
                var timeoutAt = DateTime.Now.AddSeconds(30);

                while (result == null || result.status != "COMPLETED")
                {
                    if (DateTime.Now > timeoutAt)
                    {
                        throw new Exception($"Timeout waiting for result {resultId} of type {resultType}");
                    }
                    // Each pass asks the service again. The loop has no count limit, only the
                    // 30-second deadline checked above.
                    result = await GetResult<Items_Result>(resultId, resultType);
                    if (result == null)
                    {
                        DataStatus = "Wait for Item result: Null";
                    }
                    else
                    {
                        DataStatus = $"Got result {resultId} of type {resultType}: {result.status}";
                        if (result.status == "COMPLETED")
                        {
                            break;
                        }
                    }
                    // ConfigureAwait(false) lets the next poll resume off the original context, so
                    // the status writes in later passes may not run on the UI thread.
                    await Task.Delay(500).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                ModelStatus = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same polling rules as WaitForItemResult, but it reads label job results through
        /// GetLabelsResult into Labels_Result.
        /// </summary>
        async Task<bool> WaitForLinkResult(int resultId, string resultType)
        {
            Labels_Result result = null;

            try
            {
                var timeoutAt = DateTime.Now.AddSeconds(30);

                while (result == null || result.status != "COMPLETED")
                {
                    if (DateTime.Now > timeoutAt)
                    {
                        throw new Exception($"Timeout waiting for result {resultId} of type {resultType}");
                    }
                    result = await GetLabelsResult<Labels_Result>(resultId, resultType);
                    if (result == null)
                    {
                        DataStatus = "Wait for Item result: Null";
                    }
                    else
                    {
                        DataStatus = $"Got result {resultId} of type {resultType}: {result.status}";
                        if (result.status == "COMPLETED")
                        {
                            break;
                        }
                    }
                    await Task.Delay(500).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                ModelStatus = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pass-through to the items endpoint. The type string picks the result kind, such as
        /// "items-result".
        /// </summary>
        public async Task<T> GetResult<T>(int id, string typeString)
        {
            return await DataSource.PricerMan.Items.GetResult<T>(id, typeString);
        }

        /// <summary>
        /// Pass-through to the labels endpoint, with the same arguments as GetResult.
        /// </summary>
        public async Task<T> GetLabelsResult<T>(int id, string typeString)
        {
            return await DataSource.PricerMan.Labels.GetResult<T>(id, typeString);
        }

        /// <summary>
        /// Take a CashierPRO item and a valid ESL barcode and do all that is necessary to
        /// link them in the Pricer database. This includes validating the data.
        /// </summary>
        /// <param name="invItem">The InventoryItemPlus (CashierPRO) item.</param>
        /// <param name="eslBarcode">The barcode string on the label.</param>
        /// <returns>True for success, False for all other conditions.</returns>
        public async Task<bool> LinkPricerLabeltoInvItem(InventoryItemPlus invItem, string eslBarcode)
        {
            // Steps run in this order: claim the linking flag, validate the inputs, make sure a
            // web item exists (creating it and waiting for the job if needed), create the link,
            // update the local item and the web item's link list, write the web item to the local
            // database, and rebuild the pair. A null link returns false without an error tone.
            // Other failures play the error tone and report through DataStatus.
            try
            {
                // The lock makes reading and setting linking one step. A call that finds it
                // already set returns false with a message instead of starting a second link.
                lock (linkingLock)
                {
                    if (linking)
                    {
                        ModelStatus = "Already linking a label. Please wait.";
                        return false;
                    }
                    else
                    {
                        linking = true;
                    }
                }

                if (invItem == null)
                {
                    throw new ArgumentNullException(nameof(invItem));
                }

                if (string.IsNullOrWhiteSpace(eslBarcode))
                {
                    throw new ArgumentException($"'{nameof(eslBarcode)}' cannot be null or whitespace.", nameof(eslBarcode));
                }

                // The barcode is normalised to empty so that the Equals call below cannot be made
                // on null.
                if (invItem.ELabelBarcode == null)
                {
                    invItem.ELabelBarcode = string.Empty;
                }

                // An item that already has a link is refused. The message tells apart a rescan of
                // the same label from an attempt to link a different one.
                if (invItem.ElabelLinked)
                {
                    if (invItem.ELabelBarcode.Equals(eslBarcode))
                    {
                        throw new Exception("Item is already linked to that ESL");
                    }
                    else
                    {
                        throw new Exception("Item " + invItem.ItemNumber + " is already linked to ESL " + invItem.ELabelBarcode);
                    }
                }

                // An existing web item is reused. Otherwise one is built from the inventory item,
                // and an AddUpdate result of 0 counts as failure before any polling starts.
                Item webItem = await GetWebItem(invItem.ItemNumber);
                if (webItem == null)
                {
                    webItem = DataSource.PricerMan.CreatePricerItemFromInventoryItem(invItem);

                    DataStatus = "Creating Pricer Web Item " + webItem.ItemId + " Start";
                    int addUpdateResult = await DataSource.PricerMan.Items.AddUpdate(webItem, webItem.ItemId);
                    int result = addUpdateResult;
                    DataStatus = $"Creating Pricer Web Item {webItem.ItemId} result {result}";
                    if (result == 0)
                    {
                        throw new Exception("Unable to add pricer web item id:" + webItem.ItemId + ".");
                    }
                    bool success = await WaitForItemResult(result, "items-result");
                    if (!success)
                    {
                        throw new Exception($"Failed to add item {webItem.ItemId} to Pricer Cloud.");
                    }
                }

                DataStatus = "Creating Pricer Label " + eslBarcode + " Start";
                Link link = await DataSource.PricerMan.CreateLink(webItem, eslBarcode, true);
                if (link == null)
                {
                    ModelStatus = "Failed to link " + eslBarcode + " in Pricer Cloud";
                    return false;
                }
                // The local barcode and the web item's links change only after the service has
                // returned a link, so a failed link leaves both as they were.
                invItem.ELabelBarcode = eslBarcode;
                webItem.Links.Add(link);


                DataStatus = "Updating CashierPRO w/result";

                // The web item, now holding the new link, is what gets written to the local
                // database. A failed write throws, so the method reports an error even though the
                // label is already linked on the service.
                bool cashierProUpdated = await DataSource.AddUpdateELabelItem(webItem);
                if (!cashierProUpdated)
                {
                    throw new Exception("Unable to update CashierPRO with new link. CP will need audit");
                }
                DataStatus = "Updated CashierPRO";

                // Rebuilds the pair from the updated item. This starts change tracking again and
                // re-aligns location and season.
                RefreshInvPair();
                return true;
            }
            catch (Exception ex)
            {
                PlayFeedback(FeedbackType.GeneralError);
                DataStatus = "Link Error:" + ex.Message;
            }
            finally
            {
                // Runs on every exit from the try block, so both the linking flag and
                // LinkLabelMode are cleared after success, failure or an early return.
                linking = false;
                LinkLabelMode = false;
            }

            return false;
        }

        /// <summary>
        /// Flashes the label linked to an item. The item's web record is looked up, and its first
        /// link's barcode is handed to FlashLabel. A missing web item or a missing link plays the
        /// error tone, and LinkLabelMode is always cleared.
        /// </summary>
        public async Task<bool> FlashPricerLabel(InventoryItemPlus invItem)
        {
            try
            {
                if (invItem == null)
                {
                    throw new ArgumentNullException(nameof(invItem));
                }

                // Normalised as in the link method, so that later uses of ELabelBarcode see empty
                // rather than null.
                if (invItem.ELabelBarcode == null)
                {
                    invItem.ELabelBarcode = string.Empty;
                }

                Item webItem = await GetWebItem(invItem.ItemNumber);
                if (webItem == null)
                {
                    throw new Exception("Cannot find pricer item for item id:" + invItem.ItemNumber + ".");
                }

                // The flash is sent to the label barcode of the first link on the web item, not to
                // the item's own number.
                if (webItem.FirstLink == null)
                {
                    throw new Exception("Cannot find pricer label for item id:" + webItem.ItemId + ".");
                }

                return await FlashLabel(webItem.FirstLink.Barcode);
            }
            catch (Exception ex)
            {
                PlayFeedback(FeedbackType.GeneralError);
                DataStatus = "Link Error:" + ex.Message;
            }
            finally
            {
                LinkLabelMode = false;
            }

            return false;
        }

        /// <summary>
        /// Sends one flash request with fixed parameters: the colour string shown, real-time
        /// delivery, a 2-second duration and the flash type value 10. It returns true only when
        /// PricerMan.FlashLabel reports success. An exception is reported in both status fields and
        /// gives false.
        /// </summary>
        public async Task<bool> FlashLabel(string eslBarcode)
        {
            try
            {
                // Null or empty barcodes are refused before any service call. Whitespace passes
                // this check, unlike in LinkPricerLabeltoInvItem.
                if (string.IsNullOrEmpty(eslBarcode))
                {
                    throw new ArgumentException($"'{nameof(eslBarcode)}' cannot be null or empty.", nameof(eslBarcode));
                }

                string colorNDA = "#ff00ff";
                int durationSeconds = 2;
                int flashBoth = 10;
                var flashParams = new FlashParams()
                {
                    Color = colorNDA,
                    RealTime = true,
                    Duration = durationSeconds,
                    FlashType = flashBoth
                };
                if (await DataSource.PricerMan.FlashLabel(eslBarcode, flashParams))
                {
                    ModelStatus = "Flashed Label " + eslBarcode + ".";
                    return true;
                }
                else
                {
                    ModelStatus = "FAIL: Flash Label " + eslBarcode + ".";
                }

            }
            catch (Exception ex)
            {
                ModelStatus = "Flash failed:" + ex.Message;
                DataStatus = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Builds a fresh pair from the current item and the current employee id, and assigns it
        /// through the InvPair setter so that the selections and sales are reset. InvPair must be
        /// non-null before this call.
        /// </summary>
        public void RefreshInvPair()
        {
            InvPair = new InventoryPair(InvPair.CurrentItem, CurrentEmployeeIdString);
        }

        /// <summary>
        /// Reads the web item, removes all its links, clears the local barcode, optionally deletes
        /// the web item, writes the result to the local database, saves the pair and rebuilds it. A
        /// missing web item or a removed-link count of zero or less stops early with a DataStatus
        /// message.
        /// </summary>
        public async Task<bool> RemoveLinks(InventoryItemPlus invItem)
        {
            try
            {
                if (invItem == null)
                {
                    throw new ArgumentNullException(nameof(invItem));
                }

                Item webItem = await DataSource.PricerMan.Items.Get(invItem.ItemNumber, "L");
                if (webItem == null)
                {
                    DataStatus = "Cannot find Pricer Item " + invItem.ItemNumber + " in Pricer Cloud";
                    return false;
                }

                // The return value is the number of links removed. Zero or a negative value is
                // treated as a failure, and the local data is then left untouched.
                int linksDeleted = await DataSource.PricerMan.RemoveItemLinks(invItem.ItemNumber);
                if (linksDeleted <= 0)
                {
                    DataStatus = "Cannot remove linked ESLs for Item " + invItem.ItemNumber + " in Pricer Cloud";
                    return false;
                }
                else
                {
                    DataStatus = "ELabel(s) have been unlinked.";
                }

                // The in-memory web item and the pair's item are cleared to match the server
                // before the local database write below.
                webItem.Links.Clear();
                InvPair.CurrentItem.ELabelBarcode = "";

                // Controlled by the public DeletePricerItem field, which starts true. The web item
                // is marked DeletedFromWeb before it is written back, so the local write carries
                // that flag.
                if (DeletePricerItem)
                {
                    int itemsDeleted = await DataSource.PricerMan.Items.Delete(invItem.ItemNumber);
                    if (itemsDeleted <= 0)
                    {
                        DataStatus = "Cannot remove Item " + invItem.ItemNumber + " in Pricer Cloud";
                    }
                    webItem.DeletedFromWeb = true;
                }

                bool cashierProUpdated = await DataSource.AddUpdateELabelItem(webItem);
                if (!cashierProUpdated)
                {
                    throw new Exception("Unable to update CashierPRO with web item");
                }

                // Persists the cleared barcode through the normal save path before the pair is
                // rebuilt.
                await Save();

                RefreshInvPair();
            }
            catch (Exception ex)
            {
                PlayFeedback(FeedbackType.GeneralError);
                DataStatus = "Remove links Error:" + ex.Message;
            }
            finally
            {
                LinkLabelMode = false;
            }

            return false;
        }

        /// <summary>
        /// When true, RemoveLinks also deletes the web item after removing its links.
        /// </summary>
        public bool DeletePricerItem = true;

        #endregion

        #region Search Barcode Handler

        /// <summary>
        /// This is an async void event handler, so every error is caught here; nothing can be
        /// awaited by the raiser. The barcode is recorded before filtering. While RespondToBarcode
        /// is false, only label types starting with "Manual" get through. A label type starting
        /// with "ELabel" goes to label handling, and anything else is either assigned to the
        /// current item or searched.
        /// </summary>
        public async void HandleNewBarcode(object sender, ScanEventArgs e)
        {
            try
            {
                LastScannedBarcode = e.Data;
                if (!RespondToBarcode)
                {
                    if (e.LabelType.StartsWith("Manual"))
                    {
                        // Allow it to continue
                    }
                    else
                    {
                        ModelStatus = $"EditInv:Ignored '{e.Data}'";
                        return;
                    }
                }
                EnsureDataIsOK(e.Data, false);

                if (e.LabelType.StartsWith("ELabel"))
                {
                    ModelStatus = "Scanned Electronic Label " + e.Data + " " + e.LabelType;

                    // If we have an active link or unlink item pair, use the ELabel
                    // barcode just scanned to link or unlink the pair. Else we will
                    // post a message and play a tone.
                    await HandleElabelBarcode(sender, e);
                }
                else
                {
                    ModelStatus = "Scanned Barcode " + e.Data + " " + e.LabelType;
                    // In assign mode with a pair loaded, the scan is added as a barcode of the
                    // current item with an empty code type instead of starting a search.
                    if (AssignBarcodeMode && InvPair != null)
                    {
                        await AssignBarcodeToItemNumber(InvPair.CurrentItem.ItemNumber, e.Data, "");
                    }
                    else
                    {
                        // Sales history is fetched only after a search that found an item, and
                        // only when the setting is on.
                        var searchSucceeded = await SearchForAsync(e.Data, e.LabelType);
                        if (searchSucceeded)
                        {
                            if (AlwaysGetSalesStats)
                            {
                                await GetSalesHistory();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                ModelStatus = ex.Message;
                DataStatus = ex.ToString();
                PlayFeedback(FeedbackType.GeneralError);
            }
        }

        /// <summary>
        /// Same routing for non-label scans as HandleNewBarcode, but with no RespondToBarcode
        /// filter and no error handling here. It returns true whatever the outcome.
        /// </summary>
        public async Task<bool> HandleBarcode(object sender, ScanEventArgs e)
        {
            if (AssignBarcodeMode && InvPair != null)
            {
                await AssignBarcodeToItemNumber(InvPair.CurrentItem.ItemNumber, e.Data, "");
            }
            else
            {
                var searchSucceeded = await SearchForAsync(e.Data, e.LabelType);
                if (searchSucceeded)
                {
                    if (AlwaysGetSalesStats)
                    {
                        await GetSalesHistory();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// In link mode, the scanned label is linked to the pair's current item. True is returned
        /// once the link attempt has run, whatever its result, and false on a missing item. Outside
        /// link mode, it only prompts and returns false. LinkLabelMode is cleared after every
        /// attempt.
        /// </summary>
        public async Task<bool> HandleElabelBarcode(object sender, ScanEventArgs e)
        {
            // If LinkLabelMode is enabled, use the ELabel barcode just scanned to link
            // to the stored inventory item in InvPair. Alert the user if the inventory
            // item hasn't been set.
            if (LinkLabelMode)
            {
                try
                {
                    if (_invPair != null && _invPair.CurrentItem != null)
                    {
                        await LinkPricerLabeltoInvItem(_invPair.CurrentItem, e.Data);
                        return true;
                    }
                    else
                    {
                        throw new Exception("Cannot assign label. Inventory item is null.");
                    }                        
                }
                catch(Exception ex)
                {
                    DataStatus = "Error: " + ex.Message;
                }
                finally
                {
                    LinkLabelMode = false;
                }
            }
            else
            {
                DataStatus = "You scanned an ESL " + e.Data;
                PlayFeedback(FeedbackType.GeneralPrompt);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Swallows errors into DataStatus and returns null. Callers therefore cannot tell a
        /// missing web item from a failed lookup.
        /// </summary>
        async Task<Item> GetWebItem(string itemId)
        {
            try
            {
                DataStatus = "Getting Pricer item from web";
                return await DataSource.PricerMan.Items.Get(itemId, "L");
            }
            catch (Exception ex)
            {
                DataStatus = "Get Elabel Error:" + ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Compares the web item with the CashierPRO item and updates the eLabel link
        /// in the CashierPRO database when they differ.
        /// </summary>
        /// <param name="invItem">(required) The InventoryItemPlus</param>
        /// <param name="webItem"></param>
        async Task<bool> GetFreshLinkInfoFromWebAndUpdateCashierPROIfRequired(InventoryItemPlus invItem, Item webItem = null)
        {
            // Fetches the web item when none is passed, compares it with an item built from the
            // inventory record, and writes the web item locally when ItemsMatch returns a
            // non-empty string. It then copies the web link barcode onto the local item when they
            // differ. Returns false after a correction, true when the link already matched, and
            // false on any error.
            try
            {
                if (webItem == null)
                {
                    webItem = await GetWebItem(invItem.ItemNumber);
                }
                if (webItem != null)
                {
                    Item itemPlus = DataSource.PricerMan.CreatePricerItemFromInventoryItem(invItem);
                    // ItemsMatch reports a difference as a non-empty string, so an empty result
                    // means no write is needed.
                    if (DataSource.PricerMan.ItemsMatch(webItem, itemPlus) != string.Empty)
                    {
                        bool cashierProUpdated = await DataSource.AddUpdateELabelItem(webItem);
                        if (!cashierProUpdated)
                        {
                            throw new Exception("Unable to update CashierPRO with web item");
                        }
                    }
                }

                // The web item's LinkedBarcode is taken as the source of truth, and the local
                // value is overwritten with it.
                if (invItem.ELabelBarcode != webItem.LinkedBarcode)
                {
                    DataStatus = "Correcting: '" + invItem.ELabelBarcode + "' to '" + webItem.LinkedBarcode + "'";
                    invItem.ELabelBarcode = webItem.LinkedBarcode;

                    // Now store the new link to the database.

                    bool cashierProUpdated = await DataSource.AddUpdateELabelItem(webItem);
                    if (!cashierProUpdated)
                    {
                        throw new Exception("Unable to update CashierPRO with web item");
                    }
                    DataStatus = "Updated CashierPRO eLabel " + webItem.LinkedBarcode;
                    return false;
                }

                if (!string.IsNullOrWhiteSpace(webItem.LinkedBarcode))
                {
                    DataStatus = "Item " + invItem.ItemNumber + " is linked to " + webItem.LinkedBarcode;
                }
                else
                {
                    DataStatus = "Item " + invItem.ItemNumber + " is not linked to an eLabel.";
                }

                return true;
            }
            catch(Exception ex)
            {
                DataStatus = "Verify Elabel Error:" + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// This is the primary barcode scan message handler.
        /// </summary>
        /// <param name="searchString"></param>
        public async Task<bool> SearchForAsync(string searchString, string labelType)
        {
            // Records whether this call set the busy flag, so that the finally block clears it
            // only then. A call refused as busy leaves another search's flag alone.
            bool startedSearch = false;
            try
            {
                if (Searching && SearchStartedAt.AddSeconds(15) > DateTime.Now)
                {
                    ModelStatus = "Search is busy...";
                    PlayFeedback(FeedbackType.GeneralError);
                    return false;
                }
                ModelStatus = "Search for '" + searchString + "'";
                EnsureDataIsOK(searchString, false);
                Searching = true;
                startedSearch = true;
                SearchStartedAt = DateTime.Now;

                // In read-only mode no save is attempted. Otherwise the current item must save
                // successfully first. Save returns false when the network is down or the reason
                // picker opens, and this ends in "Must save current item first."
                bool okToSwitch = ReadOnly || await Save();

                if (okToSwitch)
                {
                    DataStatus = "Searching... ";

                    // FindInvItem plays the found or not-found tone and sets DataStatus. A null
                    // result falls through to the final return false without an error tone.
                    var invItem = await FindInvItem(searchString);
                    if (invItem != null)
                    {
                        // Assign empty values because the user can't assign it here, only in plan.
                        SelectedRetailLocation = RetailLocations.FirstOrDefault(f => f.Code == "");
                        SelectedSeason = Seasons.FirstOrDefault(f => f.Code == "");

                        // When labels are enabled, the local link is reconciled with the web item
                        // before the new pair is built.
                        if (PricerEnabled)
                        {
                            DataStatus = "Searching for ESL...";

                            var webItem = await DataSource.PricerMan.Items.Get(invItem.ItemNumber, "L");
                            if (webItem != null)
                            {
                                webItem.Properties = webItem.Properties;
                                // A web item with no linked barcode is deleted from the server. If
                                // the local item still records a barcode, the local link record is
                                // deleted too, and the status says whether that happened.
                                if (string.IsNullOrEmpty(webItem.LinkedBarcode))
                                {
                                    /// Clean up invalid data found on the server. (Web items on the server that have no links.)
                                    DataStatus = "Deleting unlinked web item.";
                                    int resultA = await DataSource.PricerMan.Items.Delete(invItem.ItemNumber);                                    
                                    if (!string.IsNullOrEmpty(invItem.ELabelBarcode))
                                    {
                                        DataStatus = "Removing CashierPRO link " + invItem.ELabelBarcode + ".";
                                        bool required = await DataSource.DeleteELabelItemFromCP(invItem.ItemNumber);
                                        DataStatus = (required ? "Deleted" : "Did NOT delete") + " CashierPRO link " + invItem.ELabelBarcode + ".";
                                    }
                                }
                                else if (webItem.LinkedBarcode != invItem.ELabelBarcode)
                                {
                                    // The web link wins: the local barcode is overwritten and the
                                    // web item is written to the local database. The write result
                                    // is not checked here.
                                    invItem.ELabelBarcode = webItem.LinkedBarcode;
                                    dataStatus = "Updating CashierPRO link '" + invItem.ELabelBarcode + "' to web link " + webItem.LinkedBarcode;
                                    bool cashierProUpdated = await DataSource.AddUpdateELabelItem(webItem);
                                }
                            }
                            else
                            {
                                // Clean up invalid data found in database. (CashierPRO has a link and the web server has none.)
                                if (invItem.ELabelBarcode != string.Empty)
                                {
                                    // A local link with no web item only raises the error tone and
                                    // a message. The local barcode is not cleared.
                                    PlayFeedback(FeedbackType.GeneralError);
                                    dataStatus = "CashierPRO expects link to '" + invItem.ELabelBarcode + "' but the web item does not exist";
                                }
                            }
                        }
                        ///  Create the inventory pair (properly named item link.)
                        InvPair = new InventoryPair(invItem, CurrentEmployeeIdString);

                        // Outside read-only mode, the sticky location and season, and the counted
                        // flag, are applied to the newly loaded item.
                        if (!ReadOnly)
                            ApplyAutoAssignFields(_invPair.CurrentItem);
                        // Speech is spoken only when enabled in DataSource, and reads out the
                        // quantity on hand of the found item.
                        if (DataSource.SpeechFirstScanEnable)
                            Speak($"{invItem.QuantityOnHand} on hand.", false);

                        return true;
                    }
                }
                else
                {
                    throw new Exception("Must save current item first.");
                }
            }
            catch (Exception ex)
            {
                DataStatus = "Search Error: " + ex.StackTrace;
                DataStatus = "Search Error: " + ex.Message;
                PlayFeedback(FeedbackType.GeneralError);
            }
            finally
            {
                // The busy flag is cleared on every exit of a search this call started.
                if (startedSearch)
                    Searching = false;
            }
            // Reached when the item was not found or an error was caught. The busy flag has
            // already been cleared in finally.
            return false;
        }

        #endregion

        /// <summary>
        /// Read from the "Scanned=Counted" setting on every access. When it is true,
        /// ApplyAutoAssignFields marks each loaded item as counted.
        /// </summary>
        public bool ScannedIsCounted
        {
            get
            {
                return DataSource.SettingValueBoolean("Scanned=Counted");
            }
        }

        /// <summary>
        /// The manual counted button is shown only when editing is allowed and scans do not already
        /// count the item.
        /// </summary>
        public bool ShowCountedButton
        {
            get
            {
                return !ReadOnly && !ScannedIsCounted;
            }
        }

        /// <summary>
        /// Each sticky value is applied only when its auto-assign flag is on and it differs from
        /// the current selection, and the parts are joined into one status line. For example, a
        /// sticky location "A" and a sticky season "S" give "Assigned item to location A &amp;
        /// season S". Marking as counted runs whether or not anything was assigned.
        /// </summary>
        public void ApplyAutoAssignFields(InventoryItemPlus theItem)
        {
            if (theItem != null)
            {
                string assigned = "";
                if (AutoAssignRetailLocation)
                {
                    // A null sticky location is skipped, so turning auto-assign on with nothing
                    // selected assigns nothing.
                    if (StickyRetailLocation != null && StickyRetailLocation != SelectedRetailLocation)
                    {
                        assigned = "location " + StickyRetailLocation.Code;
                        SelectedRetailLocation = StickyRetailLocation;
                    }
                }
                if (autoAssignSeason)
                {
                    if (StickySeason != SelectedSeason)
                    {
                        if (assigned.Length > 0)
                        {
                            assigned += " & ";
                        }
                        assigned += "season " + StickySeason.Code;
                        SelectedSeason = StickySeason;
                    }
                }
                if (assigned.Length > 0)
                {
                    DataStatus = "Assigned item to " + assigned;
                }
                if (ScannedIsCounted)
                {
                    SetCurrentItemAsCounted();
                }
            }
        }

        public async Task<InventoryItemPlus> FindInvItem(string searchData)
        {
            // The second argument is passed as true to the data layer's lookup. The returned item
            // may be null when nothing matches the search text.
            var theItem = await DataSource.GetInventoryItem(searchData, true);

            DataStatus = "Item " + 
                ( theItem == null ? "not " : "" ) + "found for '" + searchData + "'";
            
            // Not-found plays the general prompt and found plays the item-found tone, so the tone
            // tells the user the outcome without reading the screen.
            await PlayFeedback(
                theItem == null 
                ? FeedbackType.GeneralPrompt 
                : FeedbackType.ItemFound);

            return theItem;
        }

        #region Associate Item Locations and Seasons

        /// <summary>
        /// Determines if the retail location and season should be applied to a new inventory item
        /// when it is first loaded as returned in RefreshLocationAndSeasons.
        /// </summary>
        public void RefreshLocationAndSeason()
        {
            // Aligns each selection with the code stored on the pair, and only when they differ.
            // With a list not yet loaded, the ?. gives a null selection. Clearing ItemSales here
            // also refreshes the monthly sales collection.
            if (SelectedRetailLocationCode != CurrentRetailLocationCode)
            {
                SelectedRetailLocation = RetailLocations?.FirstOrDefault(f => f.Code == CurrentRetailLocationCode);
            }
            if (SelectedSeasonCode != CurrentSeasonCode)
            {
                SelectedSeason = Seasons?.FirstOrDefault(f => f.Code == CurrentSeasonCode);
            }
            ItemSales = new List<ItemslsPlus>();
        }

        /// <summary>
        /// Stamps the pair's last-counted time with the current time. Nothing happens in read-only
        /// mode or without a loaded item.
        /// </summary>
        public void SetCurrentItemAsCounted()
        {
            if (ReadOnly)
            {
                return;
            }
            if (InvPair != null && InvPair.CurrentItem != null)
            {
                DataStatus = "Setting Item as Counted";
                InvPair.CurrentLastCountedDateTime = DateTime.Now;
            }
        }

        #endregion

        #region Save Item

        /// <summary>
        /// Reads InvPair.EnableSaveButton directly, so a pair must be loaded whenever this is
        /// evaluated.
        /// </summary>
        public bool EnableSaveButton
        {
            get
            {
                return !ReadOnly && InvPair.EnableSaveButton;
            }
        }

        /// <summary>
        /// Returns true when there is nothing to write (no pair, or read-only mode) so callers may
        /// move on. It returns false when the network is down, when the adjustment reason picker
        /// opens, when the write fails, or when an error is thrown. Saving is held true throughout
        /// and cleared in finally.
        /// </summary>
        public async Task<bool> Save()
        {
            if (InvPair == null)
            {
                return true;
            }
            if (ReadOnly)
            {
                ModelStatus = "Save changes not allowed in Readonly mode.";
                PlayFeedback(FeedbackType.GeneralPrompt);
                return true;
            }
            if (!DataSource.NetworkIsAvailable)
            {
                DataStatus = "Unable to Save. Network is not available.";
                return false;
            }
            Saving = true;
            try
            {
                // First assign any barcodes that may have been added
                var newBarcodes = InvPair.CurrentItem.Barcodes.Where(
                    w => w.RunTimeStatus != null && w.RunTimeStatus.Equals("new", StringComparison.OrdinalIgnoreCase));
                if (newBarcodes.Count() > 0)
                {
                    DataStatus = "Saving new barcodes... ";
                    foreach (var b in newBarcodes)
                    {
                        await AssignBarcodeToItemNumber(InvPair.CurrentItem.ItemNumber, b.Data, b.CodeType);
                    }
                }
                // When the quantity changed with no reason code and no default reason is set, the
                // save stops here. The reason picker opens, and false is returned without writing
                // the item in this call.
                if (InvPair.QuantityWasChanged && InvPair.ReasonCode == string.Empty)
                {
                    // A standing reason from AlwaysUseAdjustmentReason is filled in without
                    // prompting. Without one, the picker is pushed and this save ends.
                    if (AlwaysUseAdjustmentReason == null)
                    {
                        var result = await ChooseAdjustmentReason();
                        return false;
                    }
                    else
                    {
                        InvPair.ReasonCode = AlwaysUseAdjustmentReason.Code;
                        InvPair.AdjustmentReasonDescription = AlwaysUseAdjustmentReason.Description;
                    }
                }
                // With no changes, nothing is written and the save counts as successful.
                if (InvPair.ChangesHaveBeenMade)
                {
                    // Captured before the write and before OriginalItem is replaced, which is the
                    // point at which the pair starts comparing against the saved values.
                    var priceWasChanged = InvPair.PriceWasChanged;
                    DataStatus = "Saving changes... ";
                    bool success = await DataSource.UpdateItemPairAsync(InvPair);
                    if (success)
                    {
                        // The label price is pushed only for a linked item whose price changed,
                        // and only when the web price actually differs.
                        if (priceWasChanged && PricerEnabled && InvPair.CurrentItem.ElabelLinked)
                        {
                            var webItem = await DataSource.PricerMan.Items.Get(InvPair.CurrentItem.ItemNumber, "L");
                            if (webItem != null && webItem.Price != InvPair.CurrentItem.Price)
                            {   
                                DataStatus = $"Updating eLabel price from {webItem.Price} to {InvPair.CurrentItem.Price}";
                                webItem.Price = InvPair.CurrentItem.Price;

                                var addUpdateResult = await DataSource.PricerMan.Items.AddUpdate(webItem, webItem.ItemId);
                                if (addUpdateResult > 0)
                                {
                                    DataStatus = $"Updated eLabel price from {webItem.Price} to {InvPair.CurrentItem.Price}";
                                }
                            }
                        }
                        // The saved item becomes the pair's baseline, so the next save compares
                        // against what was just written.
                        InvPair.OriginalItem = InvPair.CurrentItem;
                        DataStatus = "Saved " + InvPair.CurrentItem.Label;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                DataStatus = ex.Message;
                return false;
            }
            finally
            {
                Saving = false;
            }
        }

        public void EndSession()
        {
            // Detaches the handler added in the constructor. Without this call, scans keep
            // reaching this view model.
            DataSource.NewBarcode -= HandleNewBarcode;
        }
        #endregion

        #region Sales History

        /// <summary>
        /// Loads sales for the current item and returns true. With no item it clears the list and
        /// returns false, and on error it reports in ModelStatus and returns false.
        /// </summary>
        public async Task<bool> GetSalesHistory()
        {
            try
            {
                if (InvPair != null && InvPair.CurrentItem != null)
                {
                    ModelStatus = "Getting Sales History for " + InvPair.CurrentItem.ItemNumber;
                    ItemSales =  await DataSource.SalesHistory(InvPair.CurrentItem.ItemNumber);
                    return true;
                }
                else 
                {
                    ItemSales = new List<ItemslsPlus>();
                }
            }
            catch (Exception ex)
            {
                ModelStatus = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Backing list, never null at start. The setter raises the notice for the computed month
        /// collection rather than for ItemSales itself.
        /// </summary>
        List<ItemslsPlus> itemSales = new List<ItemslsPlus>();
        public List<ItemslsPlus> ItemSales
        {
            get
            {
                return itemSales;
            }
            set
            {
                itemSales = value;
                OnPropertyChanged(nameof(ItemSalesMonthCollection));
            }
        }

        /// <summary>
        /// Rebuilt on each read. Each record's months are sorted newest first and appended in
        /// record order. The highest regular, promo and overall totals across all months are then
        /// written onto every row, so each row carries the shared maxima. For example, RegTotal
        /// values 3, 7 and 5 give MaxReg 7 on all three rows.
        /// </summary>
        public ObservableCollection<ItemSalesMonth> ItemSalesMonthCollection
        {
            get
            {
                var months = new List<ItemSalesMonth>();
                foreach (var item in ItemSales)
                {
                    months.AddRange(item.SalesByMonth.OrderByDescending(o => o.Month));
                }
                // Max throws on an empty sequence, so the maxima are computed only when at least
                // one month exists.
                if (months.Count > 0)
                {
                    int maxReg = months.Select(s => s.RegTotal).Max();
                    int maxPromo = months.Select(s => s.PromoTotal).Max();
                    int maxTotal = months.Select(s => s.Total).Max();
                    foreach (var r in months)
                    {
                        r.MaxReg = maxReg;
                        r.MaxPromo = maxPromo;
                        r.MaxTotal = maxTotal;
                    }
                }
                return new ObservableCollection<ItemSalesMonth>(months);
            }
        }
        #endregion Sales History

        #region Images

        /// <summary>
        /// Replaces the image list with the data layer's result for the item, and raises a notice
        /// so bound views refresh.
        /// </summary>
        public async Task<List<InventoryImage>> ImagesbyItemNumber(string itemNumber)
        {
            Images = await DataSource.ImagesbyItemNumber(itemNumber);
            OnPropertyChanged(nameof(Images));
            return Images;
        }

        #endregion

        #region RetailLocations

        public List<RetailLocation> RetailLocations { get; set; }

        /// <summary>
        /// Empty string when nothing is selected, so that it compares directly with the pair's
        /// code.
        /// </summary>
        string SelectedRetailLocationCode
        {
            get
            {
                if (_selectedRetailLocation != null)
                {
                    return _selectedRetailLocation.Code;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        RetailLocation _selectedRetailLocation;

        public delegate void ScrollToRetailItemEventHandler(RetailLocation item);
        /// <summary>
        /// Raised after every assignment with the selection as it stands afterwards, even when the
        /// value was refused.
        /// </summary>
        public event ScrollToRetailItemEventHandler ScrollToRetail;

        /// <summary>
        /// A different value is normally accepted. In read-only mode it is accepted only when its
        /// code equals the pair's code. For example, with the pair at "B", picking "C" is refused
        /// and the selection stays, but the change notice and the scroll event still fire.
        /// </summary>
        public RetailLocation SelectedRetailLocation
        {
            get
            {
                return _selectedRetailLocation;
            }
            set
            {
                var newCode = value?.Code;
                bool doAssign = false;
                if (_selectedRetailLocation != value)
                {
                    doAssign = true;
                    if (ReadOnly)
                    {
                        // If the location match says NO, then we must have come from a barcode
                        // scan and should update the location to the item scanned in, because
                        // users were not able to change or save it behind the locked screen.
                        doAssign = CurrentRetailLocationCode == newCode;
                    }
                }
                if (doAssign) // No Else: _selectedRetailLocation remains unchanged.
                {
                    _selectedRetailLocation = value;
                    // Writes the selection back to the pair only when it differs. A null selection
                    // writes the empty string.
                    if (CurrentRetailLocationCode != SelectedRetailLocationCode)
                    {
                        CurrentRetailLocationCode = SelectedRetailLocationCode;
                    }
                }
                OnPropertyChanged(nameof(SelectedRetailLocation));
                ScrollToRetail?.Invoke(_selectedRetailLocation);
            }
        }

        /// <summary>
        /// Proxies the pair's location code. With no pair, it reads empty and writes are dropped.
        /// </summary>
        string CurrentRetailLocationCode
        {
            get
            {
                if (_invPair != null)
                {
                    return _invPair.CurrentRetailLocationCode;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                if (_invPair != null)
                {
                    _invPair.CurrentRetailLocationCode = value;
                }
            }
        }

        bool autoAssignRetailLocation = false;

        /// <summary>
        /// Turning this on captures the current selection as the sticky location used by
        /// ApplyAutoAssignFields. Turning it off clears it. The picker's enabled state flips with
        /// it.
        /// </summary>
        public bool AutoAssignRetailLocation
        {
            get
            {
                return autoAssignRetailLocation;
            }
            set
            {
                if (value != autoAssignRetailLocation)
                {
                    autoAssignRetailLocation = value;
                    if (value)
                    {
                        // Make it sticky
                        StickyRetailLocation = _selectedRetailLocation;
                    }
                    else
                    {
                        StickyRetailLocation = null;
                    }
                    OnPropertyChanged(nameof(AutoAssignRetailLocation));
                    OnPropertyChanged(nameof(EnableRetailLocation));
                }
            }
        }

        public bool EnableRetailLocation
        {
            get
            {
                // The location picker is disabled while auto-assign holds it fixed.
                return !AutoAssignRetailLocation;
            }
        }

        /// <summary>
        /// The location applied to each newly loaded item while AutoAssignRetailLocation is on. It
        /// is set only by that property's setter.
        /// </summary>
        public RetailLocation StickyRetailLocation;

        #endregion

        #region Adjustment Reason

        /// <summary>
        /// Filled by Init from the data source, with no placeholder entry.
        /// </summary>
        public List<AdjustmentReason> AdjustmentReasons { get; set; }

        AdjustmentReason _selectedAdjustmentReason;

        public AdjustmentReason SelectedAdjustmentReason
        {
            get { return _selectedAdjustmentReason; }
            set
            {
                _selectedAdjustmentReason = value;
                OnPropertyChanged(nameof(SelectedAdjustmentReason));
            }
        }

        /// <summary>
        /// Returns true as soon as the modal page is pushed. It does not wait for a choice, which
        /// is why Save ends and returns false right after calling it.
        /// </summary>
        async Task<bool> ChooseAdjustmentReason()
        {
            await Navigation.PushModalAsync(new ChooseAdjustment(this));
            return true;
        }

        /// <summary>
        /// When set, Save fills a missing reason code from this instead of opening the picker.
        /// </summary>
        public AdjustmentReason AlwaysUseAdjustmentReason;

        #endregion

        #region Season

        public List<Season> Seasons { get; set; }

        Season _selectedSeason;

        public delegate void ScrollToSeasonEventHandler(Season item);
        public event ScrollToSeasonEventHandler ScrollToSeason;

        /// <summary>
        /// Follows the same acceptance rules as SelectedRetailLocation, including refusing
        /// mismatched codes in read-only mode and always raising the notice and the scroll event.
        /// </summary>
        public Season SelectedSeason
        {
            get
            {
                return _selectedSeason;
            }
            set
            {
                var newCode = value?.Code;
                bool doAssign = false;
                if (_selectedSeason != value)
                {
                    doAssign = true;
                    if (ReadOnly)
                    {
                        // If the location match says NO, then we must have come from a barcode
                        // scan and should update the location to the item scanned in, because
                        // users were not able to change or save it behind the locked screen.
                        doAssign = CurrentSeasonCode == newCode;
                    }
                }
                if (doAssign) // No Else: _selectedSeason remains unchanged.
                {
                    _selectedSeason = value;
                    // Like the retail location setter, this goes through SelectedSeasonCode, so a
                    // null selection writes the empty code.
                    if (CurrentSeasonCode != SelectedSeasonCode)
                    {
                        CurrentSeasonCode = SelectedSeasonCode;
                    }
                }
                OnPropertyChanged(nameof(SelectedSeason));
                ScrollToSeason?.Invoke(_selectedSeason);
            }
        }

        /// <summary>
        /// Empty string when no season is selected, matching the pair's empty code.
        /// </summary>
        string SelectedSeasonCode
        {
            get
            {
                if (_selectedSeason != null)
                {
                    return _selectedSeason.Code;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Proxies the pair's season code, reading empty and dropping writes when no pair is
        /// loaded.
        /// </summary>
        string CurrentSeasonCode
        {
            get
            {
                if (_invPair != null)
                {
                    return _invPair.CurrentSeasonCode;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                if (_invPair != null)
                {
                    _invPair.CurrentSeasonCode = value;
                }
            }
        }

        public bool EnableSeason
        {
            get
            {
                // The season picker is disabled while auto-assign holds it fixed.
                return !AutoAssignSeason;
            }
        }

        bool autoAssignSeason = false;

        /// <summary>
        /// Turning this on captures the current season as sticky, and turning it off clears it.
        /// ApplyAutoAssignFields then applies the sticky season to each newly loaded item.
        /// </summary>
        public bool AutoAssignSeason
        {
            get
            {
                return autoAssignSeason;
            }
            set
            {
                if (value != autoAssignSeason)
                {
                    autoAssignSeason = value;
                    if (value)
                    {
                        // Make it sticky
                        StickySeason = _selectedSeason;
                    }
                    else
                    {
                        StickySeason = null;
                    }
                    OnPropertyChanged(nameof(AutoAssignSeason));
                    OnPropertyChanged(nameof(EnableSeason));
                }
            }
        }

        /// <summary>
        /// The season applied to each loaded item while AutoAssignSeason is on. It is set only by
        /// that property's setter.
        /// </summary>
        public Season StickySeason;

        #endregion Season
    }
}
