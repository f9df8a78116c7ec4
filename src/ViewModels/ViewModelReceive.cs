/*
 * Drives the receiving screen for one order and one scanning session. A vendor is chosen, then an
 * order, then a session (palm) ID. Initialize first pushes any items still stored on the device to
 * the server, then loads the order's items from the server into PalmItems. Each scanned barcode is
 * matched to an item through item numbers and an in-memory barcode index. The match is marked
 * scanned under the quantity rules and saved either to the server or to the local database.
 * EndSession saves outstanding changes and then reports the receipt through UpdateCashierPRO.
 * Choosing another order or session clears the loaded items, so Initialize must run again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LanvaTix.Models;
using LanvaTix.Data;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanvaTix.ViewModels
{
    /// <summary>
    /// Relies on members it does not declare itself, such as DataSource, Navigation, ModelStatus,
    /// DataStatus, NetworkIsAvailable, Speak and PlayFeedback. Because the class declares none of
    /// them, they come from the base class.
    /// </summary>
    public class ViewModelReceive : ViewModelBaseWithData
    {
        /// <summary>
        /// Makes the check-and-set of IsInitializing in Initialize atomic, so two overlapping calls
        /// on this object cannot both get past it.
        /// </summary>
        object initializeLock = new object();
        // It is best to use the event handler model when an object in one class or context needs to communicate with something in another. In this case this code must tell the
        // code behind to move the listview to a specified scan row.
        public delegate void ScrollToItemEventHandler(PalmItem item);
        public event ScrollToItemEventHandler ScrollTo; // This event may or may not be handled. Must do a null check.

        /// <summary>
        /// Set to true only at the end of a successful Initialize, and back to false by
        /// ResetViewModel.
        /// </summary>
        bool hasBeenInitialized;
        bool _showUnScannedOnly;
        bool _showVariance;

        public ViewModelReceive(DataLayer repo, INavigation mainPageNav) : base(repo, mainPageNav)
        {
        }

        public bool HasBeenInitialized
        {
            get { return hasBeenInitialized; }
            // Also notifies IsReady, because IsReady is computed from this value and has no
            // backing field. The setter notifies even when the value does not change.
            set
            {
                hasBeenInitialized = value;
                OnPropertyChanged("HasBeenInitialized");
                OnPropertyChanged("IsReady");
            }
        }

        /// <summary>
        /// This is a plain field, so changing it raises no change notification. Bindings to IsReady
        /// only refresh when the HasBeenInitialized setter runs.
        /// </summary>
        public bool IsInitializing; // Guarantees there is only one ViewModel that is initializing.
        public bool AnimateScroll;
        /// <summary>
        /// When true, BarcodeHandler adds an unmatched scan straight to the list instead of opening
        /// the prompt page.
        /// </summary>
        public bool AlwaysAddItems;
        /// <summary>
        /// Checked before AlwaysAddItems. A scan that matches no item is then dropped without any
        /// sound or status message.
        /// </summary>
        public bool AlwaysDiscardScansNotfound;
        string emptyViewText = "Initialize...";
        /// <summary>
        /// Passed to GetPalmItemsForOrderGroup as the timeout: 480000 ms is 8 minutes.
        /// </summary>
        public int PalmItemTimeoutMs = 480000;
        public bool ShowSpecOrders = true;
        public bool ShowPromos = true;
        public bool EnableAudioSpecPromo = true;

        /// <summary>
        /// Returns true at once if the view model is already initialized. A missing network, order
        /// or group ID raises an exception that the catch below turns into status text and a false
        /// result.
        /// </summary>
        public async Task<bool> Initialize()
        {
            if (HasBeenInitialized) return true;
            try
            {
                // We cannot initialize until all conditions are met.
                if (!NetworkIsAvailable) throw new Exception("Network Not Available");
                if (SelectedOrderSummary == null) throw new Exception("No Order Selected");
                if (string.IsNullOrEmpty(SelectedOrderSummary.GroupID))
                    throw new Exception("No Group ID");

                // Only one instance of receive page can be initializing at a time.
                lock (initializeLock)
                {
                    if (IsInitializing)
                    {
                        ModelStatus = "Already Initializing Receiving Page";
                        return false;
                    }
                    IsInitializing = true;
                }
                // Reads SelectedPalmID as it stands. Choosing an order sets it to -1, so a session
                // ID has to be assigned after the order is chosen.
                if (await GetPalmItems())
                {
                    // UpdateServerWithLocalItems deletes each item from the device once it reaches
                    // the server. What is counted here is therefore the items that could not be
                    // sent.
                    int localCount = LocalPalmItemCount(SelectedPalmID);
                    if (localCount > 0)
                    {
                        DataStatus = $"There are {localCount} local items not saved.";
                    }
                }
                // IsInitializing is cleared before HasBeenInitialized is set. The IsReady
                // notification raised by that setter therefore already sees both final values.
                IsInitializing = false;
                InitShakeDetect();
                HasBeenInitialized = true;
                return true;
            }
            catch (Exception ex)
            {
                // DataStatus gets the full exception text, including the stack trace. ModelStatus
                // gets only the short message.
                DataStatus = "Error:" + ex.ToString();
                ModelStatus = "Error:" + ex.Message;
                EmptyViewText = "Unable to Get Order Items!";
                IsInitializing = false;
            }
            return false;
        }

        public bool IsReady
        {
            get { return !IsInitializing && HasBeenInitialized; }
        }

        public string EmptyViewText
        {
            get { return emptyViewText; }
            set
            {
                emptyViewText = value;
                OnPropertyChanged("EmptyViewText");
            }
        }

        public bool UseAsyncSave
        {
            // Read from settings on every access, so a changed setting takes effect without a
            // reload.
            get { return DataSource.SettingValueBoolean("ReceiveUseAsyncSave"); }
        }

        public bool ShowUnScannedOnly
        {
            get { return _showUnScannedOnly; }
            // Changes are notified only when the value really changes. Notifying PalmItemsFiltered
            // makes the bound list run the filter again.
            set
            {
                if (_showUnScannedOnly != value)
                {
                    _showUnScannedOnly = value;
                    OnPropertyChanged("ShowUnScannedOnly");
                    OnPropertyChanged("PalmItemsFiltered");
                }
            }
        }

        public bool ShowVarianceOnly
        {
            get { return _showVariance; }
            // Only PalmItemsFiltered is notified, which makes the list re-filter. The
            // PalmItemsFiltered getter may turn this flag off again when no item has a variance.
            set
            {
                if (_showVariance != value)
                {
                    _showVariance = value;
                    OnPropertyChanged("PalmItemsFiltered");
                }
            }
        }

        /// <summary>
        /// Clamps the stored sensor speed to the range 0 to 4 and writes a corrected value back to
        /// settings. For example, a stored 7 becomes 4 and 4 is saved. The clamped number is then
        /// cast to SensorSpeed.
        /// </summary>
        public void InitShakeDetect()
        {
            try
            {
                int speed = DataSource.SettingValueInt("ShakeSensorSpeed");
                if (speed < 0)
                {
                    speed = 0;
                    DataSource.UpdateSetting("ShakeSensorSpeed", speed.ToString());
                }
                if (speed > 4)
                {
                    speed = 4;
                    DataSource.UpdateSetting("ShakeSensorSpeed", speed.ToString());
                }

                // The handler is removed before it is added, so it is attached only once however
                // often this runs.
                Accelerometer.ShakeDetected -= Accelerometer_ShakeDetected;
                Accelerometer.ShakeDetected += Accelerometer_ShakeDetected;
                // Start is called only when the sensor is not already running. A sensor that is
                // already running keeps whatever speed it was started with.
                if (!Accelerometer.IsMonitoring)
                {
                    Accelerometer.Start((SensorSpeed)speed);
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading settings or starting the sensor is reported in
                // ModelStatus and is not rethrown.
                ModelStatus = "Unable to set shake sensor speed. " + ex.Message;
            }
        }

        /// <summary>
        /// Builds a spoken summary of the selected item from the enabled shake settings, in a fixed
        /// order: SKU, description, invoiced quantity, received quantity, variance. As an async
        /// void event handler it catches everything itself, because an exception would otherwise
        /// escape to the caller's context.
        /// </summary>
        private async void Accelerometer_ShakeDetected(object sender, EventArgs e)
        {
            try
            {
                string txt = "";
                if (selectedPalmItem != null)
                {
                    // palmStr stays empty until the first part has been added. This puts a ", "
                    // separator before every later part but never before the first one.
                    string palmStr = "";
                    if (DataSource.ShakeSKUEnable)
                    {// Speech does not work well with alpha numeric SKUs.
                        txt = txt + FormattedSpeechText(selectedPalmItem.ItemNumber, true) + " ";
                        palmStr = ", ";
                    }
                    if (DataSource.ShakeDescEnable)
                    {
                        txt = txt + palmStr + " " + selectedPalmItem.Description1 + " ";
                        palmStr = ", ";
                    }
                    if (DataSource.ShakeOrgQtyEnable)
                    {
                        txt = txt + string.Format("{0} {1} Invoiced  ", palmStr, selectedPalmItem.OrderQty);
                        palmStr = ", ";
                    }
                    if (DataSource.ShakeEditedQtyEnable)
                    {
                        txt = txt + string.Format("{0} {1} Received  ", palmStr, selectedPalmItem.Qty);
                        palmStr = ", ";
                    }
                    if (DataSource.ShakeVarianceQtyEnable)
                    {
                        // Received minus invoiced. For example, Qty 4 against OrderQty 6 gives -2
                        // and "Short by 2", Qty 8 gives "Over by 2", and equal values keep
                        // "Quantity Correct".
                        double variance = selectedPalmItem.Qty - selectedPalmItem.OrderQty;
                        string ret = "Quantity Correct";
                        if (variance < 0)
                        {
                            ret = $"Short by {Math.Abs(variance)}";
                        }
                        if (variance > 0)
                        {
                            ret = $"Over by {variance}";
                        }
                        txt = txt + palmStr + " " + ret + " ";
                        palmStr = ", ";
                    }
                }
                else
                {
                    txt = "No Item Selected";
                }
                // Trim removes the padding spaces that each part leaves at its ends.
                await Speak(txt.Trim(), false);
            }
            catch (Exception ex)
            {
                DataStatus = "Shake Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Switches monitoring on or off. Starting always uses SensorSpeed.Game instead of the
        /// stored speed, and the shake handler subscription is left untouched. Every exception is
        /// swallowed.
        /// </summary>
        public void ToggleAccelerometer()
        {
            try
            {
                if (Accelerometer.IsMonitoring)
                {
                    Accelerometer.Stop();
                }
                else
                {
                    Accelerometer.Start(SensorSpeed.Game);
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Feature not supported on device
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }

        public async Task<bool> RefreshVendorList()
        {
            try
            {
                ModelStatus = "Getting vendor list";
                // This should get orders that are Updated, not complete
                VendorSummaries = await DataSource.VendorSummariesForOrderStatus(OrderStatusType.Updated);
                ModelStatus = "Choose A Vendor Name:";
                return true;
            }
            catch (Exception ex)
            {
                ModelStatus = "Could not get Vendor List";
                LastError = ex.Message;
            }
            return false;
        }

        List<VendorSummary> _vendorSummaries;
        public List<VendorSummary> VendorSummaries
        {
            get { return _vendorSummaries; }
            set
            {
                _vendorSummaries = value;
                OnPropertyChanged("VendorSummaries");
            }
        }

        VendorSummary _selectedVendorSummary;
        public VendorSummary SelectedVendorSummary
        {
            get { return _selectedVendorSummary; }
            // Changing the vendor does not reload the orders. RefreshOrderSummaries has to be
            // called afterwards.
            set
            {
                if (value != _selectedVendorSummary)
                {
                    _selectedVendorSummary = value;
                    OnPropertyChanged("SelectedVendorSummary");
                }
            }
        }

        /// <summary>
        /// Clears OrderSummaries first, so the list is empty whenever no vendor is selected or the
        /// call fails. Returns true only when a vendor is selected and its Updated orders have
        /// loaded.
        /// </summary>
        public async Task<bool> RefreshOrderSummaries()
        {
            try
            {
                ModelStatus = "Getting Orders...";
                OrderSummaries = new List<OrderSummary>();
                if (_selectedVendorSummary != null)
                {
                    OrderSummaries = await DataSource.OrderSummariesForVendor(OrderStatusType.Updated, _selectedVendorSummary.VendorGuid);
                    // Reports the count with the vendor name, for example "3 Orders for <vendor
                    // name>".
                    ModelStatus = string.Format("{0} Orders for {1}", OrderSummaries.Count, _selectedVendorSummary.VendorName);
                    return true;
                }
                ModelStatus = "Please select a vendor";
            }
            catch (Exception ex)
            {
                ModelStatus = "Cannot refresh order summaries:";
                LastError = ex.Message;
            }
            return false;
        }

        List<OrderSummary> _orderSummaries;
        public List<OrderSummary> OrderSummaries
        {
            get { return _orderSummaries; }
            set
            {
                if (value != _orderSummaries)
                {
                    _orderSummaries = value;
                    OnPropertyChanged("OrderSummaries");
                }
            }
        }

        OrderSummary _selectedOrderSummary;
        public OrderSummary SelectedOrderSummary
        {
            get { return _selectedOrderSummary; }
            // Choosing a different order sets SelectedPalmID to -1. If the session ID was not
            // already -1, its setter runs ResetViewModel, which clears the items and the
            // initialized flag. Every change of order therefore needs a new session ID and a new
            // Initialize.
            set
            {
                if (_selectedOrderSummary != value)
                {
                    _selectedOrderSummary = value;
                    OnPropertyChanged("SelectedOrderSummary");
                    SelectedPalmID = -1;
                }
            }
        }

        /// <summary>
        /// Returns placeholder text instead of null when no order is chosen. Callers that need a
        /// real group ID must check SelectedOrderSummary themselves.
        /// </summary>
        public string SelectedGroupID
        {
            get
            {
                if (SelectedOrderSummary != null)
                { return SelectedOrderSummary.GroupID; }
                return "No Order Selected";
            }
        }

        /// <summary>
        /// Reuses the session ID stored for this order group. If the stored value is zero or
        /// negative, it creates a new one and stores it together with the vendor GUID and the
        /// current employee name. SelectedOrderSummary must not be null.
        /// </summary>
        public int MyPalmID()
        {
            int palmId = DataSource.MyPalmID(SelectedOrderSummary.GroupID);
            if (palmId <= 0)
            {
                palmId = NewPalmID();
                DataSource.UpdateMyPalmID(SelectedOrderSummary.GroupID, SelectedOrderSummary.VendorGuid.ToString(), palmId, CurrentEmployeeName);
            }
            return palmId;
        }

        /// <summary>
        /// Picks random IDs until one is not among the order's existing PalmIDs, which are compared
        /// as strings. Random.Next excludes its upper bound, so the values range from 50000 to
        /// 99998.
        /// </summary>
        public int NewPalmID()
        {
            int palmId = 0;
            do
            {
                Random r = new Random();
                palmId = r.Next(50000, 99999);
            } while (SelectedOrderSummary.PalmIDs.Contains(palmId.ToString()));
            return palmId;
        }

        int selectedPalmID;
        public int SelectedPalmID
        {
            get { return selectedPalmID; }
            // Setting the same value does nothing. Otherwise the view model is reset before the
            // change is notified, so listeners see the emptied list together with the new ID.
            set
            {
                if (selectedPalmID != value)
                {
                    selectedPalmID = value;
                    ResetViewModel();
                    OnPropertyChanged("SelectedPalmID");
                }
            }
        }

        ObservableCollection<PalmItem> _palmItems = new ObservableCollection<PalmItem>();
        public ObservableCollection<PalmItem> PalmItems
        {
            get { return _palmItems; }
            // Replacing the collection selects the first item that passes the current filter. If
            // the filtered list is empty, the earlier selection is kept. The barcode index is
            // rebuilt whenever some item is selected.
            set
            {
                _palmItems = value;
                OnPropertyChanged("PalmItems");
                OnPropertyChanged("PalmItemsFiltered");
                if (PalmItemsFiltered.Count > 0)
                {
                    SelectedPalmItem = PalmItemsFiltered[0];
                }
                if (SelectedPalmItem != null)
                {
                    RefreshBarcodes();
                }
            }
        }

        /// <summary>
        /// The variance filter takes priority over the unscanned filter. If no item has a variance,
        /// the getter turns ShowVarianceOnly off and falls through to the unscanned check. Filtered
        /// results are new collections, so adding to or removing from them does not change
        /// PalmItems. The getter also writes ModelStatus as a side effect.
        /// </summary>
        public ObservableCollection<PalmItem> PalmItemsFiltered
        {
            get
            {
                if (PalmItems.Count > 0)
                {
                    if (_showVariance)
                    {
                        var variance = new ObservableCollection<PalmItem>(PalmItems.Where(w => w.Qty != w.OrderQty));
                        // For example, with 10 items of which 3 have Qty different from OrderQty,
                        // this reads "3 of 10 have a variance."
                        ModelStatus = variance.Count.ToString() + " of " + PalmItems.Count.ToString() + " have a variance.";
                        if (variance.Count > 0)
                            return variance;
                        else
                            ShowVarianceOnly = false;
                    }
                    if (_showUnScannedOnly)
                    {
                        var unscanned = new ObservableCollection<PalmItem>(PalmItems.Where(w => w.UnScanned));
                        ModelStatus = unscanned.Count.ToString() + " of " + PalmItems.Count.ToString() + " are unscanned.";
                        return unscanned;
                    }
                }
                // Reached when the list is empty or no filter applies, and returns the PalmItems
                // instance itself.
                ModelStatus = string.Format("{0} items. Session#{1}", PalmItems.Count, SelectedPalmID);
                return PalmItems;
            }
        }

        /// <summary>
        /// Loads the device's stored items for the given session and calls ResetLocalFlags on each
        /// one. A null result from the database is treated as an error and thrown.
        /// </summary>
        public List<PalmItem> LocalPalmItems(int palmId)
        {
            ModelStatus = $"Getting Local Order Items palmId:{palmId}";
            List<PalmItem> fromDb = DataSource.SQLDb.PalmItems(palmId);
            if (fromDb == null)
            { throw new Exception("Got null palm item list from local db"); }
            foreach (PalmItem palmItem in fromDb)
            {
                palmItem.ResetLocalFlags();
            }
            return fromDb;
        }


        /// <summary>
        /// Returns a snapshot list of the in-memory items whose ServerNeedsUpdate is true.
        /// SaveChangesToServer walks this snapshot while items may change underneath it.
        /// </summary>
        public List<PalmItem> PalmItemsNotSavedToServer
        {
            get
            {
                if (PalmItems != null)
                {
                    return PalmItems.Where(f => f.ServerNeedsUpdate == true).ToList();
                }
                else
                    return new List<PalmItem>();
            }
        }

        /// <summary>
        /// Counts rows in the local database, not in memory.
        /// </summary>
        public int LocalPalmItemCount(int palmId)
        {
            return DataSource.SQLDb.PalmItemCount(palmId);
        }

        public int UnsavedChangesToServerCount
        {
            get
            {
                if (PalmItems != null)
                {
                    return PalmItems.Count(f => f.ServerNeedsUpdate);
                }
                return 0;
            }
        }

        public int UnsavedChangesToLocalCount
        {
            get
            {
                if (PalmItems != null)
                {
                    return PalmItems.Count(f => f.LocalNeedsUpdate);
                }
                return 0;
            }
        }

        /// <summary>
        /// Tries to turn each blind (offline) item into a real inventory item. A match replaces the
        /// old device row with a new item that keeps the scanned Qty, ScanOrder and Scanned flag. A
        /// miss is stored again with a note in Description1. It then re-reads the device rows for
        /// SelectedPalmID and returns true only when none is still marked BlindScan. An empty input
        /// returns true without touching the database.
        /// </summary>
        public async Task<bool> ResolveBlindItems(List<PalmItem> blindItems)
        {
            if (blindItems.Count == 0) return true;
            ModelStatus = $"Resolving {blindItems.Count} blind scan items.";
            foreach (PalmItem localItem in blindItems)
            {
                InventoryItemPlus invItem = await DataSource.GetInventoryItem(localItem.ItemNumber, true);
                if (invItem != null)
                {
                    PalmItem newPalmItem = CreatePalmItemfromInvItem(invItem, SelectedOrderSummary.GroupID);
                    newPalmItem.Qty = localItem.Qty;
                    newPalmItem.ScanOrder = localItem.ScanOrder;
                    newPalmItem.Scanned = localItem.Scanned;
                    ModelStatus = localItem.ItemNumber + " Resolved " + newPalmItem.Label;
                    // The old row is deleted before the new item is stored, because the new item
                    // may carry a different item number from the scanned data.
                    DeletePalmItemOnLocalDB(localItem, true);
                    AddorUpdatePalmItemOnLocalDB(newPalmItem);
                }
                else
                {
                    ModelStatus = localItem.ItemNumber + ": cannot find inventory";
                    localItem.Description1 = "Cannot find inventory item";
                    AddorUpdatePalmItemOnLocalDB(localItem);
                }
            }
            blindItems = LocalPalmItems(SelectedPalmID).Where(w => w.BlindScan).ToList();
            if (blindItems.Count > 0)
            {
                ModelStatus = $"{blindItems.Count} remaining unresolved items.";
            }
            else
            {
                ModelStatus = $"{blindItems.Count} items resolved.";
            }
            return blindItems.Count == 0;
        }

        /// <summary>
        /// Stays null until RefreshBarcodes runs, so FindPalmItem skips the barcode lookup before
        /// then.
        /// </summary>
        BarcodeRepository BarcodesInMemory;
        /// <summary>
        /// Rebuilds the barcode index from the current PalmItems. This needs a selected order and a
        /// positive session ID. It also reads SelectedVendorSummary.VendorName, so a vendor must be
        /// selected.
        /// </summary>
        public bool RefreshBarcodes()
        {
            if (SelectedOrderSummary != null && SelectedPalmID > 0)
            {
                ModelStatus = "Getting Bar Codes...";
                BarcodesInMemory = new BarcodeRepository(PalmItems);
                ModelStatus = PalmItems.Count.ToString() + " order items.";
                ModelTitle = $"Receive {SelectedOrderSummary?.GroupID} {SelectedVendorSummary.VendorName}";

                return true;
            }
            ModelStatus = "No Sel Order Summary or Selected PalmID=0";
            return false;
        }
        object barcodeLock = new object();
        /// <summary>
        /// Busy flag guarded by barcodeLock. While one scan is being processed, another scan is
        /// rejected with an error sound instead of waiting in a queue.
        /// </summary>
        bool processingBarcode;
        /// <summary>
        /// Handles one scan. An item found in the list is marked scanned. Otherwise, depending on
        /// the settings, the scan is dropped, added directly, or offered on a prompt page. Label
        /// type "Manual:Receive" is accepted even when RespondToBarcode is false.
        /// </summary>
        public async void BarcodeHandler(object sender, ScanEventArgs e)
        {
            bool claimedScanner = false;
            try
            {
                string data = e.Data;
                string labelType = e.LabelType;
                if (!RespondToBarcode && e.LabelType != "Manual:Receive")
                {
                    throw new Exception("Recv:Ignored '" + e.Data + "'.");
                }
                lock (barcodeLock)
                {
                    if (processingBarcode)
                    {
                        throw new Exception("Scanner is busy.");
                    }
                    processingBarcode = true;
                    claimedScanner = true;
                }
                ModelStatus = "Scanned '" + data + " " + labelType + "'";
                EnsureDataIsOK(data, false);
                // A match by item number or by barcode goes straight to ProcessFoundItem and skips
                // the creation path below.
                PalmItem palmItem = FindPalmItem(data, labelType);
                if (palmItem != null)
                {
                    await ProcessFoundItem(palmItem);
                    return;
                }
                if (AlwaysDiscardScansNotfound) { return; }
                // Can throw when the network is up but no inventory item matches. The catch below
                // then plays the error sound and shows the scanned data.
                palmItem = await CreatePalmItemFromData(data);
                if (AlwaysAddItems)
                {
                    await AddItem(palmItem);
                }
                else
                {
                    await PromptForNewItem(palmItem);
                }
            }
            catch (Exception ex)
            {
                await PlayFeedback(FeedbackType.GeneralError);
                ModelStatus = "Scan '" + e.Data + "' -- '" + e.LabelType + "': " + ex.Message;
            }
            finally
            {
                // Only the scan that set the busy flag clears it, so a rejected second scan leaves
                // the flag set while the first scan is still being processed.
                if (claimedScanner)
                    processingBarcode = false;
            }
        }

        /// <summary>
        /// Looks for an item number equal to the data, ignoring case. If none is found, it maps the
        /// data to an item number through the barcode index. A lookup result equal to the input
        /// counts as no match, and the 4000-barcode conversion is tried next. The list is searched
        /// a second time only when one of these produced a different item number.
        /// </summary>
        private PalmItem FindPalmItem(string data, string labelType)
        {
            PalmItem palmItem = PalmItems.FirstOrDefault(f => f.ItemNumber.Equals(data, StringComparison.OrdinalIgnoreCase));
            if (palmItem == null && BarcodesInMemory != null)
            {
                string itemNumber = BarcodesInMemory.LookupItemNumber(data);
                if (itemNumber == data)
                {
                    itemNumber = ItemNumberFrom4000Barcode(data, labelType);
                }
                if (itemNumber != data)
                {
                    palmItem = PalmItems.FirstOrDefault(f => f.ItemNumber.Equals(itemNumber, StringComparison.OrdinalIgnoreCase));
                }
            }
            return palmItem;
        }


        /// <summary>
        /// With a network connection, an inventory match builds a real item and no match throws.
        /// Without one, a blind placeholder is built from the raw barcode, to be resolved later by
        /// UpdateServerWithLocalItems or SaveChangesToServer.
        /// </summary>
        public async Task<PalmItem> CreatePalmItemFromData(string data)
        {// Assume we do not have the barcode and attempt to create a palm item from base data.
            PalmItem palmItem = null;
            if (NetworkIsAvailable)
            {
                InventoryItemPlus invItem = await FindInvItem(data);
                if (invItem != null)
                {
                    palmItem = CreatePalmItemfromInvItem(invItem, SelectedOrderSummary.GroupID);
                }
                else
                { throw new Exception("Inv Not found for '" + data + "'."); }
            }
            else
            {
                palmItem = CreatePalmItemfromBarcode(data, SelectedOrderSummary.GroupID);
                palmItem.Description2 = "No network";
            }
            return palmItem;
        }

        public async Task<bool> PromptForNewItem(PalmItem palmItem)
        {
            await PlayFeedback(FeedbackType.GeneralPrompt);
            // The item is kept in pendingPalmItem for the prompt page, which gets this view model.
            // The method returns once the page is pushed, before the user has chosen anything.
            pendingPalmItem = palmItem;
            PromptAddRecvItem addPage = new PromptAddRecvItem(this);
            await Navigation.PushAsync(addPage);
            return true;
        }

        /// <summary>
        /// Selecting the item scrolls the list to it. The scan then runs with automatic quantity
        /// update on and forced correction off.
        /// </summary>
        public async Task<bool> ProcessFoundItem(PalmItem palmItem)
        {
            SelectedPalmItem = palmItem;
            await PlayFeedback(FeedbackType.ItemFound);
            await SetItemScanned(palmItem, true, false);
            return true;
        }

        /// <summary>
        /// Returns one more than the highest ScanOrder. For example, orders 0, 3 and 5 give 6. An
        /// empty list gives 1, and unscanned items hold 0, so they do not raise the maximum.
        /// </summary>
        public int NextScanOrder()
        {
            if (PalmItems != null && PalmItems.Count > 0)
            {
                return PalmItems.Max(m => m.ScanOrder) + 1;
            }
            else return 1;
        }

        /// <summary>
        /// Reads the ReceiveShowSpecOrders and ReceiveShowPromos settings, not the ShowSpecOrders
        /// and ShowPromos fields. When either applies, it pushes an info page listing special
        /// orders prefixed "SpOrd:" and comma-separated promo IDs prefixed "Promo:". It returns
        /// true only when that page was pushed.
        /// </summary>
        public async Task<bool> DisplaySpecOrdIfRequired(PalmItem item)
        {
            bool specs = DataSource.SettingValueBoolean("ReceiveShowSpecOrders") && (item.SpecialOrderStrings?.Count > 0);
            bool promo = DataSource.SettingValueBoolean("ReceiveShowPromos") && (item.PromoID?.Length > 0);
            if (specs || promo)
            {
                await PlayFeedback(FeedbackType.GeneralPrompt);
                ViewModelDisplayInfo viewModel = new ViewModelDisplayInfo(Navigation, DataSource);
                viewModel.TitleText = (specs ? "Special Orders" : "") + " " + (specs && promo ? " & " : "") + " " + (promo ? "Promos" : "");
                viewModel.SubTitleText = $"{"Item"} {item.ItemNumber}: {item.Description1}";
                // A null SpecialOrderStrings is treated as an empty list.
                List<string> allStrings = (item.SpecialOrderStrings ?? new List<string>()).Select(s => "SpOrd:" + s).ToList();
                if (allStrings.Count() > 0)
                    DataStatus = $"{allStrings.Count} SpecOrds={item.SpecialOrderStrings}";
                if (item.PromoID?.Length > 0)
                {
                    // Empty entries are dropped, so "A,,B" yields the two promos A and B.
                    List<string> lstPromoStr = item.PromoID.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
                    DataStatus = $"{lstPromoStr.Count} Promos={item.PromoID}";
                    allStrings.AddRange(lstPromoStr.Select(s => "Promo:" + s).ToList());
                }
                viewModel.StringItemFontSize = 90;
                viewModel.StringItems = allStrings;
                DisplayInfo page = new DisplayInfo(viewModel, Navigation);
                await Navigation.PushAsync(page);
                return true;
            }
            return false;
        }

        /// <summary>
        /// An inventory result whose Description1 is "NotFound" is turned into null, so callers
        /// only have to test for null.
        /// </summary>
        private async Task<InventoryItemPlus> FindInvItem(string searchData)
        {
            InventoryItemPlus invItem = await DataSource.GetInventoryItem(searchData, true);
            if (invItem != null && invItem.Description1 == "NotFound")
            {
                invItem = null;
            }
            return invItem;
        }

        PalmItem selectedPalmItem;
        public PalmItem SelectedPalmItem
        {
            get { return selectedPalmItem; }
            // Reselecting the same item neither notifies nor scrolls. ScrollTo receives the new
            // selection, which can be null.
            set
            {
                if (selectedPalmItem != value)
                {
                    selectedPalmItem = value;
                    OnPropertyChanged("SelectedPalmItem");
                    ScrollTo?.Invoke(selectedPalmItem);
                }
            }
        }

        PalmItem pendingPalmItem;
        /// <summary>
        /// A plain property with no change notification. PromptForNewItem fills it for the prompt
        /// page.
        /// </summary>
        public PalmItem PendingPalmItem
        {
            get { return pendingPalmItem; }
            set { pendingPalmItem = value; }
        }

        /// <summary>
        /// Speak is not awaited, so the speech runs while loading goes on. Items that fail to
        /// upload stay on the device. An empty server result throws from PalmItemsFromServer.
        /// Otherwise the new collection replaces PalmItems, and the method returns true.
        /// </summary>
        public async Task<bool> GetPalmItems()
        {
            Speak("Getting order items", false);
            EmptyViewText = "Getting Order Items";
            List<PalmItem> localItems = LocalPalmItems(SelectedPalmID);
            if (localItems.Count > 0)
            {
                // Sync any local changes with the server before downloding new from server.
                await UpdateServerWithLocalItems(localItems);
            }
            List<PalmItem> serverItems = await PalmItemsFromServer();
            PalmItems = new ObservableCollection<PalmItem>(serverItems);
            EmptyViewText = "No Order Items";
            ModelStatus = $"There are {PalmItems.Count} order items";
            return true;
        }

        /// <summary>
        /// Runs the same local-to-server sync as GetPalmItems but downloads nothing. It returns
        /// true whether or not each item was sent.
        /// </summary>
        public async Task<bool> ValidatePalmItems()
        {
            Speak("Validating scanned items", false);
            EmptyViewText = "Validating scanned Items";
            List<PalmItem> localItems = LocalPalmItems(SelectedPalmID);
            if (localItems.Count > 0)
            {
                // Sync any local changes with the server before downloding new from server.
                await UpdateServerWithLocalItems(localItems);
            }
            return true;
        }

        /// <summary>
        /// Treats an empty list as a failure just like null, so an order group with no items cannot
        /// be loaded. ResetServerFlags is called on each returned item.
        /// </summary>
        public async Task<List<PalmItem>> PalmItemsFromServer()
        {
            ModelStatus = "Getting Order Items from the server.";
            List<PalmItem> serverItems = await DataSource.GetPalmItemsForOrderGroup(SelectedOrderSummary.GroupID, SelectedOrderSummary.VendorGuid.ToString(), SelectedPalmID, PalmItemTimeoutMs);
            if (serverItems == null || serverItems.Count == 0)
            {
                throw new Exception($"Error: Unable to get order items. '{DataSource.LastError}'");
            }
            foreach (PalmItem palmItem in serverItems)
            {
                palmItem.ResetServerFlags();
            }
            return serverItems;
        }

        /// <summary>
        /// For each device item there are three cases. If the server has the item, the local scan
        /// data is copied onto it. If the item is blind, it is resolved through inventory.
        /// Otherwise it is sent as it is. Only items that reached the server are deleted from the
        /// device, and the method always returns true.
        /// </summary>
        public async Task<bool> UpdateServerWithLocalItems(List<PalmItem> localItems)
        {
            if (localItems.Count == 0) return true;
            ModelStatus = "Updating server with " + localItems.Count + " local items";
            foreach (PalmItem localItem in localItems)
            {
                PalmItem serverItem = await PalmItemFromServer(localItem.PONo, localItem.PalmID, localItem.ItemNumber);
                bool itemSavedToServer = false;
                if (serverItem != null) // server item already exists without blindscan
                {
                    // copy over local changes to server record.
                    serverItem.Scanned = localItem.Scanned;
                    serverItem.ScanOrder = localItem.ScanOrder;
                    serverItem.Qty = localItem.Qty;
                    // After the copy, serverItem.ServerNeedsUpdate decides whether the copied
                    // values still have to be sent.
                    itemSavedToServer = !serverItem.ServerNeedsUpdate; // No need to save to server in this case.
                    if (!itemSavedToServer)
                    {
                        ModelStatus = "Updating " + serverItem.ShortLabel + " on server";
                        itemSavedToServer = await AddUpdatePalmItemOnServer(serverItem);
                    }
                }
                else if (localItem.BlindScan)
                {// resolve and en-blind on server or delete
                    ModelStatus = "Resolving item " + localItem.ItemNumber + " scanned offline.";
                    // This item was scanned offline.
                    InventoryItemPlus invItem = await DataSource.GetInventoryItem(localItem.ItemNumber, true);
                    // When no inventory item is found, itemSavedToServer stays false, so the blind
                    // item remains on the device.
                    if (invItem != null)
                    {
                        PalmItem newPalmItem = CreatePalmItemfromInvItem(invItem, SelectedOrderSummary.GroupID);
                        newPalmItem.Qty = localItem.Qty;
                        newPalmItem.ScanOrder = localItem.ScanOrder;
                        newPalmItem.Scanned = localItem.Scanned;
                        ModelStatus = localItem.ItemNumber + " Resolved " + newPalmItem.Label;
                        itemSavedToServer = await AddUpdatePalmItemOnServer(newPalmItem);
                    }
                }
                else
                {// item not found. Save local item as is to server.
                    ModelStatus = "Adding " + localItem.ShortLabel + " to server";
                    itemSavedToServer = await AddUpdatePalmItemOnServer(localItem);
                }
                if (itemSavedToServer)
                {// Now that the item is on the server, delete it locally.
                    // The device row of the original local item is deleted, even when a new
                    // resolved item was the one saved.
                    DeletePalmItemOnLocalDB(localItem, true);
                }
                else
                {
                    ModelStatus = "Failed to send " + localItem.ShortLabel + " to server.";
                }
            }

            return true;
        }

        /// <summary>
        /// Reads and writes the shared DataSource setting. If set, a first scan assumes a quantity
        /// of 0.
        /// </summary>
        bool assume0
        {
            get { return DataSource.ReceiveAssume0; }
            set { DataSource.ReceiveAssume0 = value; }
        }
        /// <summary>
        /// Reads and writes the shared DataSource setting. If set and assume0 is not, a first scan
        /// assumes a quantity of 1.
        /// </summary>
        bool assume1
        {
            get { return DataSource.ReceiveAssume1; }
            set { DataSource.ReceiveAssume1 = value; }
        }
        /// <summary>
        /// Reads and writes the shared DataSource setting. If set, a rescan adds 1 to the quantity.
        /// </summary>
        bool add1OnRescan
        {
            get { return DataSource.ReceiveRescanAdd1; }
            set { DataSource.ReceiveRescanAdd1 = value; }
        }
        /// <summary>
        /// A first scan sets Scanned and takes the next ScanOrder. With forceCorrect, Qty is set to
        /// OrderQty and autoUpdateQty is ignored. Otherwise a first scan with autoUpdateQty sets
        /// the assumed quantity, and a rescan may add 1. The item is then saved, and the special
        /// order and promo page may follow.
        /// </summary>
        public async Task<bool> SetItemScanned(PalmItem item, bool autoUpdateQty, bool forceCorrect)
        {
            try
            {
                if (item == null)
                {
                    await PlayFeedback(FeedbackType.GeneralPrompt);
                    ModelStatus = "Please select an item";
                    return false;
                }
                string textMessage = "";
                bool firstTimeScan = !item.Scanned;
                if (firstTimeScan)
                {
                    item.Scanned = true;
                    item.ScanOrder = NextScanOrder();
                }
                if (forceCorrect)
                { // drive back to order qty.
                    if (item.Qty != item.OrderQty)
                    {
                        item.Qty = item.OrderQty;
                        textMessage = "Corrected Qty to " + item.Qty.ToString();
                    }
                    else
                    {
                        textMessage = "Quantity is already correct at " + item.Qty.ToString();
                    }
                }
                else
                {
                    textMessage = (firstTimeScan ? "Scanned" : "Rescanned") + " " + item.ItemNumber;
                    if (autoUpdateQty)
                    {
                        if (firstTimeScan)
                        {
                            // assume0 takes priority over assume1, and with neither set the
                            // invoiced quantity is used. For example, with OrderQty 12 and only
                            // assume1 set, Qty becomes 1.
                            item.Qty = (assume0 ? 0 : assume1 ? 1 : item.OrderQty);
                            textMessage += " Assume " + (assume1 ? "1" : assume0 ? "0" : "Correct");
                        }
                        else
                        {
                            if (add1OnRescan)
                            {
                                textMessage += " added 1.";
                                // For example, a rescan of an item at Qty 5 makes it 6, and the
                                // status ends with " Quantity 6".
                                item.Qty += 1;
                                await PlayFeedback(FeedbackType.ItemAutoModified);
                            }
                            else
                            {
                                await PlayFeedback(FeedbackType.GeneralPrompt);
                            }
                            textMessage += $" Quantity {item.Qty}";
                        }
                    }
                }
                DataStatus = textMessage;
                if (DataSource.SpeechEditedQtyEnable)
                {
                    // Not awaited, so the save below starts while the speech is still running.
                    Speak(textMessage, false);
                }
                // force is false, so the item goes to the server only when ReceiveEagerSave is
                // set. Otherwise it is saved on the device.
                await AddorUpdatePalmItem(item, false);
                await DisplaySpecOrdIfRequired(item);
                return true;
            }
            catch (Exception ex)
            {
                await PlayFeedback(FeedbackType.GeneralError);
                DataStatus = "Error:" + ex.Message;
            }
            return false;
        }


        /// <summary>
        /// Takes the forceCorrect path. A first scan still marks the item scanned and gives it a
        /// ScanOrder.
        /// </summary>
        public async Task<bool> SetItemQtyCorrect(PalmItem item)
        {
            return await SetItemScanned(item, false, true);
        }

        /// <summary>
        /// A null result from the server is passed on to the caller. A found item has
        /// ResetServerFlags called on it.
        /// </summary>
        public async Task<PalmItem> PalmItemFromServer(string poNo, int palmID, string itemNumber)
        {
            PalmItem palmItem = await DataSource.GetPalmItem(poNo, palmID, itemNumber);
            if (palmItem != null)
            {
                palmItem.ResetServerFlags();
            }
            return palmItem;
        }


        /// <summary>
        /// Builds a blind placeholder whose item number is the raw barcode. A later scan of the
        /// same barcode therefore matches it directly in FindPalmItem. OrderQty is 1 and Qty is 0
        /// until the scan logic sets it.
        /// </summary>
        PalmItem CreatePalmItemfromBarcode(string barcode, string poNo)
        {
            PalmItem newItem = new PalmItem();
            if (newItem.BarcodeStrings == null)
            { newItem.BarcodeStrings = new List<string>(); }
            newItem.ItemNumber = barcode;
            newItem.PONo = poNo;
            newItem.Description1 = "Unknown Barcode " + barcode;
            newItem.Description2 = "Added while scanning";
            newItem.PalmID = SelectedPalmID;
            newItem.Qty = 0;
            newItem.OrderQty = 1;
            newItem.Scanned = false;
            newItem.Updated = false;
            newItem.Flags = "NNNNNNNN";
            newItem.ScanOrder = 0;
            newItem.BlindScan = true;
            newItem.BarcodeStrings.Add(barcode);
            return newItem;
        }

        /// <summary>
        /// Copies the inventory item's number, descriptions and barcode data. OrderQty is 1 because
        /// the item did not come from the order. Callers pass the group ID as poNo.
        /// </summary>
        public PalmItem CreatePalmItemfromInvItem(InventoryItemPlus invItem, string poNo)
        {
            PalmItem newItem = new PalmItem();
            if (newItem.BarcodeStrings == null)
            { newItem.BarcodeStrings = new List<string>(); }
            if (invItem.Barcodes != null)
            {
                newItem.BarcodeStrings.AddRange(invItem.Barcodes.Select(s => s.Data).ToList());
            }
            newItem.ItemNumber = invItem.ItemNumber;
            newItem.Description1 = invItem.Description1;
            newItem.Description2 = invItem.Description2;
            newItem.PalmID = SelectedPalmID;
            newItem.Qty = 0;
            newItem.OrderQty = 1;
            newItem.Scanned = false;
            newItem.Updated = false;
            newItem.Flags = "NNNNNNNN";
            newItem.ScanOrder = 0;
            newItem.PONo = poNo;
            return newItem;
        }


        /// <summary>
        /// The save result is ignored. The item is added to memory and selected even if both saves
        /// failed.
        /// </summary>
        public async Task<bool> AddItem(PalmItem pItem)
        {
            await AddorUpdatePalmItem(pItem, false);
            AddUpdateItemInMemory(pItem);
            SelectedPalmItem = pItem;
            return true;
        }

        /// <summary>
        /// Replaces the first in-memory item with the same item number (compared case-sensitively)
        /// and adds the new one. If the same object is still in the list after that removal,
        /// nothing is added and false is returned. Registering the barcodes needs BarcodesInMemory
        /// to be set, which RefreshBarcodes does.
        /// </summary>
        public bool AddUpdateItemInMemory(PalmItem pItem)
        {
            PalmItem foundPItem = PalmItems.FirstOrDefault(f => f.ItemNumber == pItem.ItemNumber);
            if (foundPItem != null)
            {
                PalmItems.Remove(foundPItem);
            }
            if (PalmItems.Contains(pItem))
            {
                return false;
            }
            PalmItems.Add(pItem);
            if (pItem.BarcodeStrings == null)
            {
                pItem.BarcodeStrings = new List<string>();
            }
            foreach (string barCodeString in pItem.BarcodeStrings)
            {
                BarcodesInMemory.AddBarcode(pItem.ItemNumber, barCodeString.Trim());
            }
            OnPropertyChanged("Items");
            return true;
        }

        /// <summary>
        /// Sends the item to the server when eager saving or force applies and the server copy is
        /// out of date. A successful server save returns true at once. If that save was skipped or
        /// failed, the item is stored on the device. An item with neither update flag set is not
        /// saved at all, and the method returns false.
        /// </summary>
        public async Task<bool> AddorUpdatePalmItem(PalmItem palmItem, bool force)
        { // saves item to server and local if needed, or as requested.
            if (palmItem == null) return false;
            bool savedToServer = false;
            bool savedLocal = false;
            if (palmItem.ServerNeedsUpdate || palmItem.LocalNeedsUpdate)
            {
                // For example, with ReceiveEagerSave off and force false, an item needing a server
                // update skips this block and is stored on the device below.
                if ((ReceiveEagerSave || force) && palmItem.ServerNeedsUpdate)
                {
                    savedToServer = await AddUpdatePalmItemOnServer(palmItem);
                    if (savedToServer)
                    {
                        DataStatus = $"Saved {palmItem.ShortLabel} to server.";
                        return true;
                    }
                    else
                    {
                        DataStatus = $"Failed to save {palmItem.ShortLabel} to server!";
                    }
                }
                if (!savedToServer && (palmItem.ServerNeedsUpdate || palmItem.LocalNeedsUpdate))
                {
                    DataStatus = $"Saving {palmItem.ShortLabel} to local.";
                    savedLocal = AddorUpdatePalmItemOnLocalDB(palmItem);
                    if (savedLocal)
                    {
                        return true;
                    }
                    else
                    {
                        DataStatus = $"Failed to save {palmItem.ShortLabel} to local!";
                    }
                }
            }
            else
            {
                DataStatus = "Item " + palmItem.ItemNumber + " does not need to be updated.";
            }
            return (savedToServer || savedLocal);
        }


        /// <summary>
        /// Waits up to 3000 ms for dbLock. A timeout or a failed write returns false and puts the
        /// details in DataStatus. A null item throws before the lock is taken.
        /// </summary>
        public bool AddorUpdatePalmItemOnLocalDB(PalmItem pItem)
        {
            if (pItem == null)
            {
                throw new Exception("Null palm Item");
            }
            if (System.Threading.Monitor.TryEnter(dbLock, 3000))
            {
                try
                {
                    if (DataSource.SQLDb.AddorUpdatePalmItem(pItem))
                    {
                        ModelStatus = $"Saved {pItem.ItemNumber} q:{pItem.Qty} to device.";
                        return true;
                    }
                    else
                    { throw new Exception($"Unable to save {pItem.ItemNumber} q:{pItem.Qty}"); }
                }
                catch (Exception ex)
                {
                    DataStatus = ex.ToString();
                }
                finally
                { System.Threading.Monitor.Exit(dbLock); }
            }
            else
            {
                DataStatus = "Could not aquire sql sync lock for " + pItem.ItemNumber;
            }
            ModelStatus = $"Failed to Save {pItem.ItemNumber} q:{pItem.Qty} to device.";
            return false;
        }

        /// <summary>
        /// Serializes writes to the local database made by AddorUpdatePalmItemOnLocalDB.
        /// </summary>
        object dbLock = new object();
        /// <summary>
        /// Requires a network connection. After a successful save it calls ResetServerFlags on the
        /// item and deletes its device copy, so the device keeps only items that have not reached
        /// the server. Any failure plays the error sound and returns false.
        /// </summary>
        public async Task<bool> AddUpdatePalmItemOnServer(PalmItem pItem)
        {
            try
            {
                if (pItem == null)
                {
                    throw new Exception("Cannot save null Palm Item");
                }
                if (!NetworkIsAvailable)
                {
                    await PlayFeedback(FeedbackType.NetworkError);
                    throw new Exception("Network is not available.");
                }
                ModelStatus = $"Saving {pItem.Description1} Q:{pItem.Qty} to server";
                bool ret = await DataSource.AddUpdatePalmItem(pItem);
                if (ret == false)
                {
                    throw new Exception("Unable to save palmItem!");
                }
                pItem.ResetServerFlags();
                ModelStatus = $"Saved {pItem.Description1} Q:{pItem.Qty} to server";
                if (DeletePalmItemOnLocalDB(pItem, true))
                { dataStatus = "Deleted local copy." + pItem.ItemNumber; }
                return true;
            }
            catch (Exception ex)
            {
                ModelStatus = "Error:" + ex.Message;
                DataStatus = ex.ToString();
                await PlayFeedback(FeedbackType.GeneralError);
            }
            return false;
        }

        public bool DeletePalmItemOnLocalDB(PalmItem item, bool ifExist = false)
        {
            // By default ifExist is false. The callers in this class pass true.
            return DataSource.SQLDb.DeletePalmItem(item, ifExist);
        }

        /// <summary>
        /// Resolves a blind item in place. The inventory number, descriptions and barcodes replace
        /// the placeholder values, while Qty, Scanned, ScanOrder, PalmID and PONo stay. The old
        /// device row is deleted first, while the item still has its old number. The item is not
        /// saved here, and a failed lookup returns false.
        /// </summary>
        public async Task<bool> ResolveAndFillBlindPalmItem(PalmItem item)
        {
            try
            {
                InventoryItemPlus invItem = await FindInvItem(item.ItemNumber);
                if (invItem == null)
                {
                    throw new Exception("Inv Not found for '" + item.ItemNumber + "'.");
                }
                PalmItem newItem = CreatePalmItemfromInvItem(invItem, SelectedOrderSummary.GroupID);
                DeletePalmItemOnLocalDB(item, true);
                item.ItemNumber = newItem.ItemNumber;
                item.Description1 = newItem.Description1;
                item.Description2 = newItem.Description2;
                item.BarcodeStrings = newItem.BarcodeStrings;
                item.BlindScan = false;
                ModelStatus = "Resolved '" + item.ItemNumber + "' as " + item.Description1;
                return true;
            }
            catch (Exception ex)
            {
                await PlayFeedback(FeedbackType.GeneralError);
                ModelStatus = " '" + item.ItemNumber + "': " + ex.Message;
            }
            return false;
        }

        // Gateway Functions

        public async Task<bool> ListenToScanner()
        {
            DataSource.NewBarcode += BarcodeHandler;
            return true;
        }

        public async Task<bool> DoNotListenToScanner()
        {
            DataSource.NewBarcode -= BarcodeHandler;
            return true;
        }

        /// <summary>
        /// Replaces PalmItems with an empty collection and clears both initialization flags. The
        /// selected item is left unchanged.
        /// </summary>
        public void ResetViewModel()
        {
            PalmItems = new ObservableCollection<PalmItem>();
            HasBeenInitialized = false;
            IsInitializing = false;
        }

        /// <summary>
        /// With force, this always succeeds without saving. Otherwise the save to the server must
        /// succeed before the point-of-sale update is made, and success depends on both.
        /// </summary>
        public async Task<bool> EndSession(bool force)
        {
            bool success = false;
            if (force)
            {
                success = true;
            }
            else
            {
                try
                {
                    if (!NetworkIsAvailable)
                    {
                        ModelStatus = "You cannot close a session without a network connection.";
                    }
                    else
                    {
                        bool savedToServer = await SaveChangesToServer();
                        success = savedToServer && await UpdateCashierPRO();
                    }
                }
                catch (Exception ex)
                {
                    ModelStatus = "Could not finalize: " + ex.Message;
                }
            }
            // Overwrites any earlier status message with the final result.
            ModelStatus = $"EndSession: Success? {success}";
            return success;
        }

        object saveLock = new object();
        /// <summary>
        /// Busy flag for SaveChangesToServer. savedAt records when the current save began and
        /// starts a 20-second window.
        /// </summary>
        bool saving;
        DateTime savedAt = DateTime.Now;
        /// <summary>
        /// A second call within 20 seconds of a save that is still running returns false. After
        /// that window it goes ahead anyway. Blind items are resolved first, then each unsaved item
        /// is saved with force. The method returns true only when no in-memory item still needs a
        /// server update afterwards, or when nothing needed saving at all.
        /// </summary>
        public async Task<bool> SaveChangesToServer()
        {// See if changes need to be saved, oterwiwise just return true;
            lock (saveLock)
            {
                if (saving)
                {
                    // Don't allow it if less than 20 seconds has elapsed since it started.
                    double seconds = savedAt.AddSeconds(20).Subtract(DateTime.Now).TotalSeconds;
                    // For example, a save that started 12 seconds ago leaves 8 seconds, and the
                    // message reports about 8 seconds to wait.
                    if (seconds > 0)
                    {
                        ModelStatus = $"Busy... Wait {seconds} seconds.";
                        return false;
                    }
                }
                saving = true;
                savedAt = DateTime.Now;
            }
            bool ret = false;
            try
            {
                if (!NetworkIsAvailable)
                {
                    throw new Exception("Network not available.");
                }
                int count = 0;
                List<PalmItem> unsavedItems = PalmItemsNotSavedToServer;
                if (unsavedItems.Count == 0)
                {
                    ModelStatus = "No changes to save";
                    // Returning here still runs the finally block below, which clears the busy
                    // flag.
                    return true;
                }
                if (unsavedItems.Count > 0)
                {
                    ModelStatus = $"Saving {unsavedItems.Count} items.";
                    foreach (PalmItem item in unsavedItems)
                    {
                        if (item.BlindScan)
                        {
                            try
                            {// item was found offline, no network. Resolv
                                await ResolveAndFillBlindPalmItem(item);
                            }
                            catch (Exception ex)
                            {
                                ModelStatus = "Unable to resolve " + item.ItemNumber + ".";
                                dataStatus = ex.Message;
                            }
                        }
                        // With force set, a server save is tried whatever the eager save setting
                        // is. If it fails, the item is stored on the device instead.
                        bool saved = await AddorUpdatePalmItem(item, true);
                        if (saved)
                            count++;
                    }
                    // Counts the in-memory items again. Items that fell back to the device still
                    // count as unsaved, which makes the result false.
                    if (UnsavedChangesToServerCount > 0)
                    {
                        ModelStatus = $"Warning: There are {UnsavedChangesToServerCount} unsaved changes.";
                        ret = false;
                    }
                    else
                    {
                        ModelStatus = $"Saved {unsavedItems.Count} changed items.";
                        ret = true;
                    }
                    // Reloads the order list for the selected vendor. SelectedOrderSummary keeps
                    // the object it already held.
                    await RefreshOrderSummaries();
                }
            }
            catch (Exception ex)
            {
                ModelStatus = "Error:" + ex.Message;
            }
            finally
            {
                saving = false;
            }
            return ret;
        }

        /// <summary>
        /// Requires a network connection and a selected order with a VendorID that is neither null
        /// nor empty. It sends the group ID, vendor GUID, vendor ID and session ID, and a false
        /// reply from UpdateCPReceive is turned into an error message.
        /// </summary>
        public async Task<bool> UpdateCashierPRO()
        {
            try
            {
                if (!NetworkIsAvailable)
                {
                    throw new Exception("You cannot update CashierPRO without a network connection.");
                }
                if (SelectedOrderSummary.VendorID == null)
                {
                    throw new Exception("VendorID is null. Contact technical support.");
                }
                if (SelectedOrderSummary.VendorID == string.Empty)
                {
                    throw new Exception("VendorID is empty. Contact technical support.");
                }
                bool success = await DataSource.UpdateCPReceive(SelectedOrderSummary.GroupID, SelectedOrderSummary.VendorGuid.ToString(), SelectedOrderSummary.VendorID, SelectedPalmID);
                if (!success)
                {
                    throw new Exception("CashierPRO did not update receiving.");
                }
                ModelStatus = "CashierPRO has updated receiving.";
                return true;
            }
            catch (Exception ex)
            {
                ModelStatus = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Returns a message string. Without a selected item it asks for a selection. Otherwise it
        /// prints a label for the selected item's number through the overload that takes an item
        /// number.
        /// </summary>
        public async Task<string> PrintBTLabel()
        {
            if (SelectedPalmItem == null)
            {
                return "Select Order Item";
            }
            return await PrintBTLabel(SelectedPalmItem.ItemNumber);
        }

        string _lastError;
        /// <summary>
        /// Set by RefreshVendorList and RefreshOrderSummaries when their data calls fail.
        /// </summary>
        public string LastError
        {
            get { return _lastError; }
            set
            {
                if (value != _lastError)
                {
                    _lastError = value;
                    OnPropertyChanged("LastError");
                }
            }
        }
    }
}
