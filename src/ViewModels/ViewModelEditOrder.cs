/*
 * Drives the screen where a purchase order's lines are scanned and edited, keeping the lines in an
 * observable collection that the view binds to. Barcode events from DataSource.NewBarcode reach
 * BarcodeHandler, which either bumps a line already in OrderItems or builds a pending line and
 * then adds it at once or opens a prompt page for it. The pending line comes from the buy guide,
 * from an offline placeholder or from a line the server proposes. Lines are saved to the server
 * when the network is up and to the local SQLite store through DataSource.SQLDb otherwise, and a
 * successful server save removes the local copy. The vendor and order summary must be selected
 * before lines are built, because the order summary supplies the PO, vendor Guid and status.
 * SearchingFor and WaitingForPrompt stop scans from overlapping, and a self-expiring IsSaving flag
 * stops bulk uploads from overlapping.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LanvaTix.Models;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Behaviors.Internals;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using SQLite;
using LanvaTix.Data;

namespace LanvaTix.ViewModels
{
    /// <summary>
    /// Inherits DataSource, the network and buy-guide mode flags, the status properties and
    /// PlayFeedback from ViewModelBaseWithData, none of which are declared here.
    /// </summary>
    public class ViewModelEditOrder : ViewModelBaseWithData
    {

        /// <summary>
        /// Lock object for the check-and-claim of SearchingFor in BarcodeHandler and of
        /// WaitingForPrompt in OpenPrompt, so two scans that arrive together cannot both start a
        /// search or both open a prompt.
        /// </summary>
        protected object searchLock = new object();
        /// <summary>
        /// Holds the barcode that the handler is processing right now. Empty means no scan is in
        /// progress. Only the call that claimed it resets it, in its finally block.
        /// </summary>
        protected string SearchingFor = string.Empty;
        /// <summary>
        /// Set true by OpenPrompt. While it is true, BarcodeHandler rejects every scan with an
        /// error sound. Nothing in this class sets it back to false, so whatever closes the prompt
        /// has to clear it before scanning works again.
        /// </summary>
        public bool WaitingForPrompt = false;

        private List<VendorSummary> _vendorSummaries;
        /// <summary>
        /// The chosen vendor. Its VendorGuid feeds the server order summaries, vendor item lookups
        /// and default summaries, so those calls dereference it and need it to be non-null.
        /// </summary>
        private VendorSummary _selectedVendorSummary;

        /// <summary>
        /// Backing list for VendorItems. It is created empty on first read and is searched by
        /// VendorItem.
        /// </summary>
        private List<VendorItemPlus> vendorItems;

        public delegate void ScrollToItemEventHandler(Order item);

        /// <summary>
        /// Raised by the SelectedItem setter with the newly selected line, after it is stored, so
        /// the view can bring that line into sight.
        /// </summary>
        public event ScrollToItemEventHandler ScrollTo;

        private List<OrderSummary> _orderSummaries;
        private OrderSummary _selectedOrderSummary;

        /// <summary>
        /// Maps barcodes to item numbers for FindOrderItem. It is created lazily, replaced whenever
        /// OrderItems is assigned, and extended as lines are added or re-sorted.
        /// </summary>
        private BarcodeRepository barcodes;

        /// <summary>
        /// The line built from the latest unmatched scan. It waits here to be added directly or
        /// shown by the prompt page, and BarcodeHandler nulls it before each new build.
        /// </summary>
        private Order pendingOrderItem;
        /// <summary>
        /// A substitute line that CreateProposedOrder offers when the server suggests another item
        /// and auto-substitution is off. BarcodeHandler clears it at the same moment as the pending
        /// line.
        /// </summary>
        private Order pendingAlternateOrderItem;

        /// <summary>
        /// The buy-guide line of the selected item, or of the last BuyingGuideOrder lookup.
        /// Assigning it through the property also switches ShowBuyGuideLine.
        /// </summary>
        private BuyGuideLine _buyGuideLine;

        private Order previousItem;

        private Order selectedItem;

        /// <summary>
        /// The in-memory order lines. Memory lookups identify a line by ItemNumber together with
        /// Promoid, while scans match on SKUNum.
        /// </summary>
        private ObservableCollection<Order> orderItems = new ObservableCollection<Order>();

        /// <summary>
        /// False sorts by SKUNum and true sorts by entry line number; see SortedOrders.
        /// </summary>
        private bool _entrySort = false;

        private bool _showBuyGuideLine;

        private bool _showBGLDeets;

        /// <summary>
        /// When true, deletes touch only the local store and memory, and changing the selection
        /// does not auto-save the outgoing line.
        /// </summary>
        private bool _localOrderMaintenanceMode;

        /// <summary>
        /// When false, BuyingGuideOrder skips the server inventory lookup and uses the scanned data
        /// as the item number.
        /// </summary>
        public bool QueryServer = true;

        /// <summary>
        /// Subscribes to scans at construction, so a new instance already receives barcodes before
        /// StartSession is called.
        /// </summary>
        public ViewModelEditOrder(DataLayer repo, INavigation mainPageNav) : base(repo, mainPageNav)
        {
            DataSource.NewBarcode += BarcodeHandler;
        }

        /// <summary>
        /// Removing before adding leaves exactly one subscription from this instance, whether
        /// StartSession follows the constructor or runs again after EndSession.
        /// </summary>
        public void StartSession()
        {
            DataSource.NewBarcode -= BarcodeHandler;
            DataSource.NewBarcode += BarcodeHandler;
        }

        /// <summary>
        /// Detaches the handler, so scans stop reaching this view model until StartSession is
        /// called again.
        /// </summary>
        public void EndSession()
        {
            DataSource.NewBarcode -= BarcodeHandler;
        }

        /// <summary>
        /// Replaces VendorSummaries with a fresh list and auto-selects the vendor when exactly one
        /// is returned. It always returns true, and errors surface only through ModelStatus.
        /// </summary>
        public async Task<bool> RefreshVendorList(bool buyguide,bool local)
        {
            VendorSummaries = await GetVendorSummaries(buyguide,local);
            if (VendorSummaries.Count == 1)
            {
                SelectedVendorSummary = VendorSummaries[0];
            }
            return true;
        }

        /// <summary>
        /// Starts with the server's vendors for Entered orders when online; a server error is shown
        /// and the list continues empty. Which branch follows depends on BuyGuideMode. In buy-guide
        /// mode the local SQLite vendors are appended, and if the combined list is still empty, one
        /// default vendor is made up so the list is never empty in that mode.
        /// </summary>
        private async Task<List<VendorSummary>> GetVendorSummaries(bool buyguide,bool local)
        {
            List<VendorSummary> vSums = new List<VendorSummary>();

            try
            {
                if (NetworkIsAvailable) { vSums =  await DataSource.VendorSummariesForOrderStatus(OrderStatusType.Entered); }
            }
            catch (Exception f)
            {
                this.ModelStatus = f.Message;
            }

            if (BuyGuideMode)
            {
                vSums.AddRange(DataSource.SQLDb.VendorSummariesForOrderStatus(OrderStatusType.Entered));
                if (vSums.Count == 0)
                {
                    // The vendor Guid is resolved in three steps. It starts as the empty Guid
                    // string, is replaced by the stored "MainVGuid" setting if one exists, and,
                    // while still empty with the network up and StoreInfo loaded, is replaced by
                    // StoreInfo.MainVguid. For example, with no setting and StoreInfo.MainVguid
                    // set, that Guid is used.
                    string VendorGuidId;
                    try
                    {
                        Guid vGuid = Guid.Empty; VendorGuidId = vGuid.ToString();
                        if (DataSource.SettingExists("MainVGuid")) { VendorGuidId = DataSource.SettingValue("MainVGuid"); }
                        if (VendorGuidId == Guid.Empty.ToString() && NetworkIsAvailable && StoreInfo != null)
                        { VendorGuidId = StoreInfo.MainVguid; }

                        // The default vendor has ID "Default" and name "Main Vendor". The name is
                        // replaced by the store's main vendor name when StoreInfo is available.
                        var v = new LanvaTix.Models.VendorSummary(VendorGuidId, "Default", "Main Vendor");
                        if (StoreInfo != null) { v.VendorName = StoreInfo.MainVendorName; }

                        vSums.Add(v);
                    }
                    catch (Exception e1)
                    {
                        // On any failure while building the default, a summary with the empty Guid
                        // is still added, so buy-guide mode keeps exactly one fallback vendor.
                        this.ModelStatus = e1.ToString();
                        Guid vguid = Guid.Empty;
                        var v = new LanvaTix.Models.VendorSummary(vguid.ToString(), "Default", "Main Vendor");
                        vSums.Add(v);
                    }

                }
            }
            return vSums;
        }

        /// <summary>
        /// Variant that takes buy-guide mode as an argument. When buyguide is true it builds the
        /// local list and its default vendor first, the same way as GetVendorSummaries.
        /// </summary>
        private async Task<List<VendorSummary>> GetLocalVendorSummaries(bool buyguide)
        {
            List<VendorSummary> vSums = new List<VendorSummary>();
            if (buyguide)
            {
                vSums.AddRange(DataSource.SQLDb.VendorSummariesForOrderStatus(OrderStatusType.Entered));
                if (vSums.Count == 0)
                {
                    string VendorGuidId;
                    try
                    {
                        Guid vGuid = Guid.Empty; VendorGuidId = vGuid.ToString();
                        if (DataSource.SettingExists("MainVGuid")) { VendorGuidId = DataSource.SettingValue("MainVGuid"); }
                        if (VendorGuidId == Guid.Empty.ToString() && NetworkIsAvailable && StoreInfo != null) { VendorGuidId = StoreInfo.MainVguid; }

                        var v = new LanvaTix.Models.VendorSummary(VendorGuidId, "Default", "Main Vendor");
                        if (StoreInfo != null) { v.VendorName = StoreInfo.MainVendorName; }

                        vSums.Add(v);
                    }
                    catch (Exception e1)
                    {
                        this.ModelStatus = e1.ToString();
                        Guid vguid = Guid.Empty;
                        var v = new LanvaTix.Models.VendorSummary(vguid.ToString(), "Default", "Main Vendor");
                        vSums.Add(v);
                    }

                }
            }
            // When the network is up, the server's list is assigned to vSums. The list built above
            // is what comes back only when offline or when the server call throws.
            try
            {
                if (NetworkIsAvailable) { vSums = await DataSource.VendorSummariesForOrderStatus(OrderStatusType.Entered); }
            }
            catch (Exception f)
            {
                this.ModelStatus = f.Message;
            }
            return vSums;
        }

        /// <summary>
        /// Never returns null; an empty list is created on first read. Assigning a list raises a
        /// change notification.
        /// </summary>
        public List<VendorSummary> VendorSummaries {
            get
            {
                if (_vendorSummaries == null) { _vendorSummaries = new List<VendorSummary>(); }
                return _vendorSummaries;
            }
            set
            {
                _vendorSummaries = value;
                OnPropertyChanged("VendorSummaries");
            }
        }

        /// <summary>
        /// Notifies only when a different reference is assigned, so setting the same summary again
        /// does not re-trigger bindings.
        /// </summary>
        public VendorSummary SelectedVendorSummary{
            get
            {
                return _selectedVendorSummary;
            }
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
        /// Never returns null. The setter raises no change notification.
        /// </summary>
        public List<VendorItemPlus> VendorItems
        {
            get
            {
                if (vendorItems == null)
                {
                    vendorItems = new List<VendorItemPlus>();
                }
                return vendorItems;
            }
            set
            {
                vendorItems = value;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on ItemCd. It returns null when the item is not in
        /// VendorItems.
        /// </summary>
        public VendorItemPlus VendorItem(string itemNumber)
        {
            return VendorItems.FirstOrDefault(f => f.ItemCd == itemNumber);
        }

        /// <summary>
        /// When online, asks the server for this item under the selected vendor, so
        /// SelectedVendorSummary must be set. A null reply plays an error and returns null. A
        /// minimum above 1 is reported, for example MinQty 6 with BuyUnit "CS" shows "Min Ord Qty 6
        /// (CS)". When offline, it returns a neutral placeholder with minimum, conversion and
        /// multiple all 1.
        /// </summary>
        private async Task<VendorItemPlus> VendorItemFromServer(string itemNumber)
        {
            VendorItemPlus thisVendorItem;

            if (DataSource.NetworkIsAvailable)
            {
                ModelStatus = "New Line: Getting vendor info...";
                thisVendorItem = await DataSource.VendorItem(itemNumber, _selectedVendorSummary.VendorGuid);

                if (thisVendorItem == null)
                {
                    ModelStatus = "No previous order from this vendor.";
                    await PlayFeedback(FeedbackType.GeneralError);
                }
                else
                {
                    if (thisVendorItem.MinQty > 1)
                    {
                        ModelStatus = "Min Ord Qty " + thisVendorItem.MinQty.ToString() + " (" + thisVendorItem.BuyUnit + ")";
                    }
                    else
                    {
                        ModelStatus = "Vendor item found.";
                    }
                    
                }
            }
            else
            {
                thisVendorItem = new VendorItemPlus();
                thisVendorItem.MinQty = 1;
                thisVendorItem.BuyUnit = "";
                thisVendorItem.BuyConv = 1;
                thisVendorItem.OrderMultiple = 1;
            }
            return thisVendorItem;
        }

        /// <summary>
        /// Builds the order summaries for buy-guide mode from the local store. When online, it
        /// first takes the main vendor Guid from the store info and moves every local line saved
        /// under the empty Guid to that vendor. It then reads the summaries for that vendor and, if
        /// there are none, adds one default "HH" summary dated now.
        /// </summary>
        public async Task<List<OrderSummary>> GetLocalBuyGuideOrderSummaries()
        {
            List<OrderSummary> results = new List<OrderSummary>();
            try
            {
                Guid vGuidBlank = Guid.Empty;
                string vGuidBlankString = vGuidBlank.ToString();
                string vguidMain = vGuidBlankString;

                if (NetworkIsAvailable)
                {
                    try
                    {
                        StoreInfo info = await DataSource.GetStoreInfo();
                        if (info != null) { vguidMain = info.MainVguid; }

                        ModelStatus = "Fix blank vendor";
                        var itemsFromBlank = DataSource.SQLDb.GetOrders(vGuidBlankString);
                        foreach (Order item in itemsFromBlank)
                        {
                            ModelStatus = "Fix blank vendor " + item.LabelLine1 +" "+ vguidMain;
                            item.VguidString = vguidMain;
                            await this.AddUpdateLocalOrderLine(item);
                        }
                    }
                    catch (Exception e)
                    {
                        ModelStatus = "No server";
                    }
                }

                results = DataSource.SQLDb.OrderSummariesForVendor(vguidMain);
                if (results.Count == 0)
                {
                    ModelStatus = "No orders, create default summary";
                    // Guid.Parse throws if vguidMain is not a valid Guid. The outer catch then
                    // returns the empty list read just above, without the default summary.
                    var ns = new OrderSummary(Guid.Parse(vguidMain), "HH", "HH Market", "", "", "", DateTime.Now, DateTime.Now, 1, OrderStatusType.Entered);
                    results.Add(ns);
                }
            }
            catch (Exception e)
            {
                ModelStatus = "Error:" + e.ToString();
                LastError = e.Message;
            }

            return results;
        }

        /// <summary>
        /// In buy-guide mode, reads the local summaries for the selected vendor and adds a default
        /// summary if there are none. Otherwise it needs the network and throws "No network." when
        /// offline. Both paths dereference _selectedVendorSummary.
        /// </summary>
        public async Task<List<OrderSummary>> GetOrderSummaries(bool includeLocal = true)
        {
            List<OrderSummary> results = new List<OrderSummary>();

            if (BuyGuideMode)
            {
                results = DataSource.SQLDb.OrderSummariesForVendor(_selectedVendorSummary.VendorGuid.ToString());
                if (results.Count == 0)
                {
                    Guid vguid = Guid.Empty;
                    // TryParse leaves vguid as Guid.Empty when VendorGuid is not a valid Guid, so
                    // the default summary then carries the empty Guid.
                    Guid.TryParse(_selectedVendorSummary.VendorGuid, out vguid);
                    var ns = new OrderSummary(vguid, _selectedVendorSummary.VendorID, _selectedVendorSummary.VendorName, "", "", "", DateTime.Now, DateTime.Now, 1, OrderStatusType.Entered);

                    results.Add(ns);
                }
            }
            else
            {
                if (NetworkIsAvailable)
                {
                    var sums = await DataSource.OrderSummariesForVendor(OrderStatusType.Entered, _selectedVendorSummary.VendorGuid);
                    results = sums;

                    if (includeLocal)
                    {
                        // For each server summary, local lines filed under the empty Guid are
                        // moved to its vendor, and its LocallySavedOrders list is filled.
                        foreach (var summary in results)
                        {
                            ModelStatus = "Getting Local Order lines..." + summary.PONo;
                            UpdateOrderSummaryWithLocallySavedOrders(summary);
                        }
                    }
                }
                else
                {
                    throw new Exception("No network.");
                }
            }
            ModelStatus = String.Format("{0} Orders for {1}", results.Count, _selectedVendorSummary.VendorName);
            return results;
        }

        /// <summary>
        /// Always returns false. On an exception, OrderSummaries keeps its previous value and the
        /// error is put in ModelStatus and LastError. Buy-guide mode takes the local path, which
        /// does not need a selected vendor.
        /// </summary>
        public async Task<bool> RefreshOrderSummaries()
        {
            try
            {
                if (BuyGuideMode)
                {
                    ModelStatus = "Getting Orders...";
                    this.OrderSummaries = await GetLocalBuyGuideOrderSummaries();
                    return false;
                }

                ModelStatus = "Getting Orders...";

                if (_selectedVendorSummary == null)
                {
                    throw new Exception("Vendor is null");
                }
                this.OrderSummaries = await GetOrderSummaries(true);
            }
            catch (Exception ex)
            {
                ModelStatus = "Error:" + ex.ToString();
                LastError = ex.Message;
            }

            return false;
        }



        /// <summary>
        /// Null until the first refresh assigns a list.
        /// </summary>
        public List<OrderSummary> OrderSummaries
        {
            get
            {
                return _orderSummaries;
            }

            set
            {
                _orderSummaries = value;
                OnPropertyChanged("OrderSummaries");
            }
        }

        /// <summary>
        /// Auto-selects the only summary. The null-conditional makes a null list compare as not
        /// equal to 1, so nothing is selected.
        /// </summary>
        private void SetSelectedSummary()
        {
            try
            {
                if (OrderSummaries?.Count == 1)
                {
                    SelectedOrderSummary = OrderSummaries[0];
                }
            }
            catch (Exception ex)
            {
                DataStatus = "Error:" + ex.Message;
            }
        }

        /// <summary>
        /// Notifies only when the reference changes.
        /// </summary>
        public OrderSummary SelectedOrderSummary
        {
            get
            {
                return _selectedOrderSummary;
            }

            set
            {
                if (_selectedOrderSummary != value)
                {
                    _selectedOrderSummary = value;
                    OnPropertyChanged("SelectedOrderSummary");
                }
            }
        }

        /// <summary>
        /// Recomputes the selected summary's line count, retail total (QtyOrder × Price) and cost
        /// total (QtyOrder × Cost1). For example, lines of 2 × 1.50 and 1 × 3.00 give TotalRetail
        /// 6.00.
        /// </summary>
        public void UpdateOrderStats()
        {
            if(_selectedOrderSummary != null)
            {
                _selectedOrderSummary.NumberOfLines = OrderItems.Count;
                _selectedOrderSummary.TotalRetail = orderItems.Select(s => s.QtyOrder * s.Price).Sum();
                _selectedOrderSummary.TotalCost = orderItems.Select(s => s.QtyOrder * s.Cost1).Sum();
            }
            return;
        }

        /// <summary>
        /// Throws when summary is null. For a summary with a real vendor Guid, each local line
        /// under the empty Guid with the same PO is deleted and then stored again under this
        /// vendor. Afterwards the summary's LocallySavedOrders is refilled from the local store.
        /// </summary>
        public void UpdateOrderSummaryWithLocallySavedOrders(OrderSummary summary)
        {
            if(summary == null)
            {
                throw new ArgumentNullException("summary");
            }
            ModelStatus = "Getting Local Order lines..." + summary.PONo;
            if(summary.VendorGuid != System.Guid.Empty)
            {
                var items = DataSource.SQLDb.GetOrders(System.Guid.Empty.ToString(), summary.PONo);
                foreach (var order in items)
                {
                    DataSource.SQLDb.Delete<Order>(order);
                    order.VguidString = summary.VendorGuid.ToString();
                    DataSource.SQLDb.AddorUpdateOrder(order);
                }
            }

            summary.LocallySavedOrders = OrdersFromLocalDb(summary);
            return;

        }

        /// <summary>
        /// Needs a summary and the network and throws otherwise. It fetches the summary's lines by
        /// status, vendor and order key, and keeps only lines whose Promoid equals promofilter when
        /// one is given. It clears ThereWereChanges on every returned line, so freshly loaded lines
        /// are not counted by OrdersWithChanges.
        /// </summary>
        public async Task<List<Order>> OrdersFromServer(OrderSummary summary, string promofilter  = "")
        {
            if (summary == null) { throw new Exception("Order Summary is null."); }

            if (!NetworkIsAvailable) {
                throw new Exception("Cannot get orders. No network");
            }

            string poFilter = promofilter != "" ?   "Promo " + promofilter : "";
            ModelStatus = "Retrieving orders from the server " + poFilter + "...";

            List<Order> supOrders = await DataSource.Orders(summary.StatusType, summary.VendorGuid, summary.OrderKey, true, true, true);
            ModelStatus = String.Format("Got {0} Orders for {1}", supOrders.Count, summary.Label);
            if (promofilter != string.Empty)
            {
                supOrders = supOrders.Where(w => w.Promoid == promofilter).ToList();
            }

            foreach (var order in supOrders)
            {
                order.ThereWereChanges = false;
            }
            return supOrders;
        }

        /// <summary>
        /// Leaves the list unchanged unless some item number starts with "4" and is 12 to 14
        /// characters long; "412345678901" qualifies and "41234" does not. If any line qualifies,
        /// every line is translated and looked up through BuyingGuideOrder. That call sets
        /// BuyGuideLine each time, so after the loop BuyGuideLine belongs to the last line. It also
        /// reads SelectedOrderSummary, which must be set.
        /// </summary>
        public async Task<List<Order>> TranslateBuyGuideOrdersFor4000(List<Order> orders)
        {
            var y4000s = orders.Count(w => w.ItemNumber.StartsWith("4") && w.ItemNumber.Length >= 12 & w.ItemNumber.Length <= 14);
            if (y4000s == 0) { return orders; }

            var returnOrders = new List<Order>(); 
            foreach (var order in orders)
            {
                var itemNumber4000 = ItemNumberFrom4000Barcode( order.ItemNumber, "UPC");
                var buyorder = await BuyingGuideOrder(itemNumber4000);
                // The buy-guide item, description, price and costs are copied onto the scanned
                // line, which keeps its quantity, PO, ids and vendor. Lines with no buy-guide
                // match keep their original order.
                if (buyorder != null && this.BuyGuideLine != null) { order.ItemNumber = buyorder.ItemNumber; order.Description1 = buyorder.Description1; order.Price = buyorder.Price; order.CostsSemiColon = buyorder.CostsSemiColon; }
                returnOrders.Add(order);
            }

            return returnOrders;

        }

        /// <summary>
        /// Reads local lines by the summary's vendor Guid string and PONo. ordSummary must not be
        /// null, since its Label is read first.
        /// </summary>
        public List<Order> OrdersFromLocalDb(OrderSummary ordSummary)
        {
            ModelStatus = "Getting Local Orders for " + ordSummary.Label;
            var supOrders = DataSource.SQLDb.GetOrders(ordSummary.VendorGuid.ToString(), ordSummary.PONo);
            ModelStatus = String.Format("Got {0} Local Orders for {1}", supOrders.Count, ordSummary.Label);

            return supOrders;
        }

        /// <summary>
        /// Starts with the local lines filed under the empty Guid for this PO. When the summary has
        /// a real vendor, those lines are moved to it, and the vendor's own lines are added. The
        /// list is then cut to the requested promo. In buy-guide mode, lines that look like
        /// in-house barcodes are translated through the buy guide before being returned.
        /// </summary>
        public async Task<List<Order>> PromoOrdersFromLocalDb(OrderSummary ordSummary, string promoId)
        {

            ModelStatus = "Getting Local Promo Orders for " + ordSummary.Label + " " + promoId;

            var items = DataSource.SQLDb.GetOrders(System.Guid.Empty.ToString(), ordSummary.PONo);
            if (ordSummary.VendorGuid.ToString() != System.Guid.Empty.ToString())
            {
                this.ModelStatus = String.Format("Updating {0} blank vendor items", items.Count);
                // Each line with a different vendor is updated in place and saved, so the returned
                // objects already carry the summary's vendor Guid.
                foreach (var item in items.Where(w=> w.VguidString != ordSummary.VendorGuid.ToString())){
                    this.ModelStatus = "Updating " + item.LabelLine1 + " vguid " +item.VguidString +" to "+ ordSummary.VendorGuid.ToString();
                    item.VguidString = ordSummary.VendorGuid.ToString();
                    await this.AddUpdateLocalOrderLine(item);
                }
                // Lines just moved can come back from this second query. The
                // ItemNumber-and-Promoid check keeps one copy of each; for example, with (A, 9300)
                // already held, vendor rows (A, 9300) and (B, 9300) add only B.
                items.AddRange(DataSource.SQLDb.GetOrders(ordSummary.VendorGuid.ToString(), ordSummary.PONo).Where(v => !items.Any(i => i.ItemNumber == v.ItemNumber && i.Promoid == v.Promoid)).ToList());
            }

            List<Order> localOrders = items.Where(w => w.Promoid == promoId).ToList();
            // This count accepts only exactly 12-character numbers starting with "4", whereas
            // TranslateBuyGuideOrdersFor4000 applies its own 12-to-14 check.
            var startsWith4000 = localOrders.Count(w => (w.ItemNumber.Length == 12) & (w.ItemNumber.StartsWith("4")));

            ModelStatus = String.Format("Got {0} Local Promo '{1}' Orders for {2}", localOrders.Count,promoId, ordSummary.Label);

            if (BuyGuideMode && startsWith4000 > 0)
            {
                ModelStatus = String.Format("Translating {0} items that appear to be inhouse barcodes", startsWith4000);
                localOrders = await TranslateBuyGuideOrdersFor4000(localOrders);
                ModelStatus = String.Format("Got {0} after translation", localOrders.Count);
            }
            return localOrders;

        }

        /// <summary>
        /// Returns the local lines for the summary's vendor and PO whose Promoid differs from
        /// promoId. The default "9300" is the Promoid that BuyingGuideOrder stamps on its lines.
        /// </summary>
        public List<Order> NonBuyGuideOrdersFromLocalDb(OrderSummary ordSummary,string promoId="9300")
        {

            ModelStatus = "Getting Local Non buy guide '"+ promoId +"' Orders for " + ordSummary.Label ;
            List<Order> localOrders = DataSource.SQLDb.GetOrders(ordSummary.VendorGuid.ToString(), ordSummary.PONo);

            localOrders = localOrders.Where(w => w.Promoid != promoId).ToList();
            ModelStatus = String.Format("Got {0} Local Non-Promo:{1} Orders for {2}", localOrders.Count, promoId, ordSummary.Label);

            return localOrders;

        }


        /// <summary>
        /// Returns null when offline, without calling the server.
        /// </summary>
        private async Task<InventoryItemPlus> FindInventoryItem(string searchData)
        {
            if (DataSource.NetworkIsAvailable)
            {
                ModelStatus = "New Line: Getting inventory info...";
                return await DataSource.GetInventoryItem(searchData, true);
            }
            return null;
        }

        /// <summary>
        /// Created on first read, so FindOrderItem can always query it.
        /// </summary>
        private BarcodeRepository Barcodes
        {
            get
            {
                if (barcodes == null) { barcodes = new BarcodeRepository(); }
                return barcodes;
            }
            set
            {
                barcodes = value;
            }
        }

        /// <summary>
        /// Uses the same two-step match as BarcodeHandler: first the raw data, then the translated
        /// item number, but only when translation changed it. It returns true after handling a
        /// rescan of a matched line and false when nothing matched.
        /// </summary>
        public async Task<bool> AcceptExisting(string data, string labelType)
        {
            string barcodeItemNum = ItemNumberFrom4000Barcode(data, "UPC");
            var orderItem = FindOrderItem(data) ?? (barcodeItemNum != data ? FindOrderItem(barcodeItemNum) : null);
            if (orderItem != null)
            {
                await AcceptExistingOrderScan(orderItem);
                return true;
            }
            return false;

        }

        /// <summary>
        /// An async void event handler. Every exception is caught inside, because nothing can await
        /// it. The flow is: gate, claim the search, match an existing line, discard if configured,
        /// then build a pending line and either add it or open the prompt.
        /// </summary>
        public async void BarcodeHandler(object sender, ScanEventArgs e)
        {
            bool ownsSearch = false;
            try
            {
                // The non-short-circuit & evaluates both sides. Scans are ignored when responding
                // is off, except for the manual entry label "Manual:EditOrder", which always gets
                // through.
                if(!RespondToBarcode & e.LabelType != "Manual:EditOrder")
                {
                    ModelStatus = "EditOrder:Ignored '" + e.Data + "'";
                    return;
                }

                string data = e.Data;
                string labelType = e.LabelType;

                // Checked before the search is claimed, so a scan rejected here never sets
                // SearchingFor.
                if (this.WaitingForPrompt)
                {
                    PlayFeedback(FeedbackType.GeneralError);
                    ModelStatus = "Waiting for previous prompt. Ignoring '"+ data + "'";
                    return;
                }

                // Checking and claiming inside one lock makes the claim atomic. ownsSearch records
                // that this call made the claim, so only this call clears it.
                lock (searchLock)
                {
                    if (this.SearchingFor != String.Empty)
                    {
                        PlayFeedback(FeedbackType.GeneralError);
                        ModelStatus = "Already searching for " + this.SearchingFor + ". Ignoring '"+ data + "'";
                        return;
                    }
                    this.SearchingFor = data;
                    ownsSearch = true;
                }

                this.EnsureDataIsOK(data, false);
                ModelStatus = "Scanned " + labelType + " " + data;
                string barcodeItemNum = ItemNumberFrom4000Barcode(data,"UPC");

                var orderItem = FindOrderItem(data) ?? (data != barcodeItemNum ? FindOrderItem(barcodeItemNum) : null);

                // A matched line goes through the rescan path and the handler stops; no new line
                // is built.
                if (orderItem != null)
                {
                    await AcceptExistingOrderScan(orderItem);
                    return;
                }

                // With AlwaysDiscardItems set, scans that match no line are dropped with an
                // item-not-found sound.
                if (AlwaysDiscardItems)
                {
                    ModelStatus = "Discarded " + data;
                    PlayFeedback(FeedbackType.ItemNotFound);
                    return;
                }

                // This clears any pending item (and substitute) left from an earlier scan before a
                // new one is built.
                pendingOrderItem = null;
                pendingAlternateOrderItem = null;
                // BuyingGuideOrder always returns a line, so in buy-guide mode the offline and
                // server steps below are skipped.
                if (BuyGuideMode)
                {
                    ModelStatus = "Buying guide mode: Attempting to find item in buy guide.";
                    pendingOrderItem = await BuyingGuideOrder(data);
                }

                if (pendingOrderItem == null)
                {
                    // Offline, a placeholder line is built against the selected summary's PO and
                    // vendor.
                    if (!NetworkIsAvailable)
                    {
                        ModelStatus = "No network. Creating offline order.";
                        pendingOrderItem = CreateOfflineOrder(data);
                    }
                    else
                    {
                        var p1 = PendingOrderItem;
                        // If the raw barcode yields no proposed line, the translated item number
                        // is tried. CreateProposedOrder returns null when no line is proposed,
                        // and the check below reports it.
                        if (p1 == null) { PendingOrderItem = await CreateProposedOrder(data, AlwaysUseSubstituteItems) ?? (data != barcodeItemNum ? await CreateProposedOrder(barcodeItemNum, AlwaysUseSubstituteItems) : null); }
                    }
                }

                // Reaching here with no line means both server attempts gave nothing. The catch
                // turns this exception into an error sound and status.
                if (PendingOrderItem == null)
                {
                    throw new Exception("Could not create an order for " + data + ".");
                }

                // With AlwaysAddItems set, the line is added without a prompt. AddOrderLine
                // returns null on failure, including when a line with the same item number and
                // promo is already in memory.
                if (AlwaysAddItems)
                {
                    var itemId = await AddOrderLine(this.PendingOrderItem);
                    if (itemId == null)
                    {
                        throw new Exception("Cannot create new order line");
                    }
                    PlayFeedback(FeedbackType.GeneralSuccess);

                }
                else
                {
                    // Otherwise the prompt page takes over, reading PendingOrderItem and
                    // PendingAlternateOrderItem from this view model.
                    await OpenPrompt();
                }
                return;

            }
            catch (Exception ex)
            {
                PlayFeedback(FeedbackType.GeneralError);
                ModelStatus = "Error:" + ex.Message;
                return;
            }
            finally
            {
                // The finally block clears the guard on every exit of the call that set it,
                // including early returns. It runs outside the lock.
                if (ownsSearch) { this.SearchingFor = String.Empty; }
            }
        }

        /// <summary>
        /// Claims WaitingForPrompt under the same lock the scan guard uses, and throws if a prompt
        /// is already open. It then pushes PromptAddOrder with this view model. The throw reaches
        /// BarcodeHandler's catch as an error.
        /// </summary>
        public async Task OpenPrompt()
        {
            lock (searchLock)
            {
                if (this.WaitingForPrompt)
                {
                    throw new Exception("Waiting for previous item prompt.");
                }
                this.WaitingForPrompt = true;
            }
            PlayFeedback(FeedbackType.GeneralPrompt);
            var prompt = new PromptAddOrder(this);
            await Navigation.PushAsync(prompt);
        }

        /// <summary>
        /// Translates each line in place and returns the same list instance. An exception is shown
        /// as status and then rethrown to the caller.
        /// </summary>
        public List<Order> Translate4000Orders(List<Order> orders)
        {
            try
            {
                foreach (var order in orders)
                {
                    Translate4000(order);
                }
            }
            catch (Exception ex)
            {
                ModelStatus = "Translate4000 Error " + ex.Message;
                throw;
            }
            return orders;

        }

        /// <summary>
        /// Throws on a null order. When translation changes the item number, the new number is
        /// written to the line and to the local store, and the method returns true. It returns
        /// false when the number is unchanged or when translation or the save throws.
        /// </summary>
        public bool Translate4000(Order order)
        {
            if (order == null){throw new ArgumentNullException("order");}
            try
            {
                var itemNumber = ItemNumberFrom4000Barcode(order.ItemNumber, true, false);
                if (itemNumber != order.ItemNumber)
                {
                    order.ItemNumber = itemNumber;
                    DataSource.SQLDb.AddorUpdateOrder(order);
                    return true;
                }
            }
            catch (Exception ex)
            {

            }

            return false;
        }

        /// <summary>
        /// When server lookups are allowed, the network is up and the server is validated, a server
        /// inventory match can replace the scanned data with its item number. The line is then
        /// filled from the buy guide for that number. It never returns null, and it needs
        /// SelectedOrderSummary to be set.
        /// </summary>
        public async Task<Order> BuyingGuideOrder(string data)
        {
            Order order = null;
            if (QueryServer && DataSource.NetworkIsAvailable && ServerHasBeenValidated)
            {
                var itm = await DataSource.GetInventoryItem(data, true);
                if (itm != null && itm.ItemNumber != data)
                { data = itm.ItemNumber; }
            }
            order = CreateOfflineBuyGuideOrder(data);
            // Setting BuyGuideLine here also updates ShowBuyGuideLine, so the screen shows the
            // guide line of the last lookup.
            this.BuyGuideLine = DataSource.GetBuyGuideLine(data);           
            // On a buy-guide match, item number, description and retail price are copied onto the
            // line. The costs become MktAcct three times joined by ";", for example 2.5 gives
            // "2.5;2.5;2.5".
            if (this.BuyGuideLine != null) { order.ItemNumber = this.BuyGuideLine.ItemNumber; order.Description1 = BuyGuideLine.Description; order.Price = this.BuyGuideLine.Retail; order.CostsSemiColon = this.BuyGuideLine.MktAcct.ToString() + ";" + this.BuyGuideLine.MktAcct.ToString() + ";" + this.BuyGuideLine.MktAcct.ToString(); }
            else
            {
                order = CreateOfflineBuyGuideOrder(data);
            }
            // Every buy-guide line is stamped with Promoid "9300" and Suppitem "HHMarket", whether
            // or not the guide matched.
            order.Promoid = "9300";
            order.Suppitem = "HHMarket";
            return order;
        }

        /// <summary>
        /// First tries a case-insensitive SKUNum match. If that fails, it asks the barcode
        /// repository for an item number, and falls back to in-house barcode translation when the
        /// repository returns the data unchanged. It searches again only if the number actually
        /// changed.
        /// </summary>
        private Order FindOrderItem(string data, string labelType="UPC")
        {
            var item =  OrderItems.FirstOrDefault(f => f.SKUNum.Equals(data,StringComparison.OrdinalIgnoreCase));

            if (item == null)
            {
                var itmNumber = Barcodes.LookupItemNumber(data);
                if (itmNumber == data) { itmNumber = ItemNumberFrom4000Barcode(data, labelType);}

                if (itmNumber != data)
                {
                    item = OrderItems.FirstOrDefault(f => f.SKUNum.Equals(itmNumber, StringComparison.OrdinalIgnoreCase));
                }
            }
            return item;
        }

        /// <summary>
        /// Plain storage with no change notification; readers pick up the value when they next read
        /// it.
        /// </summary>
        public Order PendingOrderItem
        {
            get { return pendingOrderItem; }
            set
            {
                pendingOrderItem = value;
            }
        }

        /// <summary>
        /// True while a substitute is waiting beside the pending line.
        /// </summary>
        public bool PendingAlternateOrderExists
        {
            get { return PendingAlternateOrderItem != null; }
        }

        public Order PendingAlternateOrderItem
        {
            get { return pendingAlternateOrderItem; }
            set
            {
                pendingAlternateOrderItem = value;
            }
        }

        /// <summary>
        /// The line has no PO and the empty vendor Guid. That empty Guid is what the blank-vendor
        /// moves in GetLocalBuyGuideOrderSummaries and PromoOrdersFromLocalDb look for. Price 1.00,
        /// quantity 1 and zero costs are placeholders until the buy guide fills them.
        /// </summary>
        private Order CreateOfflineBuyGuideOrder(string data)
        {
            var order = new Order
            {
                Statusty = (int)this.SelectedOrderSummary.StatusType,
                ItemNumber = data,
                Description1 = "Scanned " + data,
                Description2 = "HH Market",
                CostsSemiColon = "0;0;0",
                Price = 1.00,
                QtyOrder = 1,
                Pono = "",
                VguidString = Guid.Empty.ToString(),
                IsOfflineOrder = true,
                ThereWereChanges = true
            };
            return order;
        }

        /// <summary>
        /// Unlike the buy-guide placeholder, this line is tied to the selected summary's PO and
        /// vendor Guid. It is marked offline and changed, so it counts toward OutstandingEditCount.
        /// </summary>
        private Order CreateOfflineOrder(string data)
        {
            var order = new Order
            {
                Statusty = (int)this.SelectedOrderSummary.StatusType,
                ItemNumber = data,
                Description1 = "Scanned " + data,
                Description2 = "No Network",
                CostsSemiColon = "0;0;0",
                Price = 1.00,
                QtyOrder = 1,
                Pono = this.SelectedOrderSummary.PONo,
                VguidString = this.SelectedOrderSummary.VendorGuid.ToString(),
                IsOfflineOrder = true,
                ThereWereChanges = true
            };
            return order;
        }

        /// <summary>
        /// Selecting the line may first save the previously selected changed line, and it scrolls
        /// to this one. With rescan-add enabled, the quantity grows by OrderMultiple, with 0
        /// treated as 1; for example, qty 4 with multiple 6 becomes 10. The line is saved at once.
        /// Errors return false with an error sound.
        /// </summary>
        private async Task<bool> AcceptExistingOrderScan(Order orderItem)
        {
            try
            {
                if (orderItem == null) { throw new ArgumentNullException("orderItem"); }
                ModelStatus = "Scanned existing order " + orderItem.LabelLine1;
                this.SelectedItem = orderItem;
                if (DataSource.OrderRescanAdd1)
                {
                    int qtyMultiple = SelectedItem.OrderMultiple == 0 ? 1 : SelectedItem.OrderMultiple;
                    SelectedItem.QtyOrder = SelectedItem.QtyOrder + qtyMultiple;
                    ModelStatus = String.Format("Rescan: Added {0} to order qty",qtyMultiple);
                    await this.SaveOrderLine(SelectedItem, NetworkIsAvailable);
                    PlayFeedback(FeedbackType.ItemAutoModified);
                }
                else
                {
                    PlayFeedback(FeedbackType.ItemFound);
                }
                return true;
            }
            catch (Exception ex)
            {
                DataStatus = "AcceptExistingOrderScan Error:" + ex.Message;
                await PlayFeedback(FeedbackType.GeneralError);
                return false;
            }
        }

        /// <summary>
        /// Asks the server for a proposed line of quantity 1 under the selected summary. A server
        /// error becomes status text and a null return. The returned line gets a creation stamp and
        /// ThereWereChanges, so it is counted by OrdersWithChanges until saved.
        /// </summary>
        private async Task<Order> CreateProposedOrder(string itemNumber, bool autoSubDiscontinued, bool findSubstitute = true)
        {
            Order orderItem = null;
            try
            {
                orderItem = await DataSource.CreateProposedOrderLine(SelectedOrderSummary.StatusType, SelectedOrderSummary.PONo, SelectedOrderSummary.VendorGuid.ToString(), "", itemNumber, 1);
            }catch(Exception e)
            {
                this.ModelStatus = e.Message;
            }
            

            if (orderItem == null)
            {
                return null;
            }
            // When the server proposes a substitute, it is built with autoSub off and without a
            // substitute of its own. This limits recursion to one level.
            if(findSubstitute && orderItem.SuggestedItemNumber != string.Empty)
            {
                var subItem = await CreateProposedOrder(orderItem.SuggestedItemNumber, false, false);
                if (subItem != null) {
                    // The substitute records the line it replaces. It replaces the line only when
                    // autoSubDiscontinued is set; otherwise the original line is returned and the
                    // substitute is offered beside it (Accept Sub).
                    subItem.DiscontinuedItemNumber = orderItem.ItemNumber;
                    if (autoSubDiscontinued) {orderItem = subItem; } else { PendingAlternateOrderItem = subItem; }
                }
            }
            if (orderItem == null) {throw new Exception(DataSource.LastError);}
            orderItem.CrtDtTm = DateTime.Now;
            orderItem.CrtEmpId = CurrentEmployeeIdString;
            orderItem.ThereWereChanges = true;
            return orderItem;
        }

        /// <summary>
        /// OrderId 0 marks a new line, which gets creation stamps and offline and changed flags;
        /// existing lines get modification stamps. Offline, the line is saved locally. Online, it
        /// is added or updated on the server, and success clears the flags and deletes the local
        /// copy. Any failure ends in a local save, whose result, or null, is returned.
        /// </summary>
        public async Task<Order> SaveOrderLine(Order order, bool netAvailable)
        {
            if (order == null) { throw new ArgumentNullException("order"); }

            try
            {
                if(order.OrderId == 0)
                {
                    order.ThereWereChanges = true;
                    order.IsOfflineOrder = true;
                    order.CrtDtTm = DateTime.Now;
                    order.CrtEmpId = CurrentEmployeeIdString;
                }
                else
                {
                    order.ModDtTm = DateTime.Now;
                    order.ModEmpId = CurrentEmployeeIdString;
                }

                if (!netAvailable)
                {  
                    return await AddUpdateLocalOrderLine(order);
       
                }
                var savedOrder =  order.OrderId == 0 ? await AddOrderLineToServer(order) : await UpdateOrderLineOnServer(order);

                if (savedOrder != null)
                {
                    order.IsOfflineOrder = false;
                    order.ThereWereChanges = false;
                    await DeleteLocalOrderLineIfExists(order);
                    return savedOrder;
                }
                //Unable to add/update order. Save locally.
                await AddUpdateLocalOrderLine(order);
                throw new Exception("Unable to update order on the server. " + order.LabelLine1 );

            }
            catch (Exception ex)
            {
                DataStatus = "UpdateOrderLine Error:" + ex.Message;
                await PlayFeedback(FeedbackType.GeneralError);

                return await AddUpdateLocalOrderLine(order);
            }
        }

        /// <summary>
        /// Returns null on any error, after setting DataStatus and playing an error sound.
        /// </summary>
        public async Task<Order> GetOrderFromServer(int orderId)
        {
            try
            {
                return await this.DataSource.GetOrderFromServer(orderId);
            }
            catch (Exception ex)
            {
                DataStatus = "Get order Error:" + ex.Message;
                await PlayFeedback(FeedbackType.GeneralError);
                return null;
            }
        }

        /// <summary>
        /// Same as the id overload. A null order fails on OrderId inside the try, so it also yields
        /// null.
        /// </summary>
        public async Task<Order> GetOrderFromServer(Order order)
        {
            try
            {
                return await this.DataSource.GetOrderFromServer(order.OrderId);
            }
            catch (Exception ex)
            {
                DataStatus = "Get order Error:" + ex.Message;
                await PlayFeedback(FeedbackType.GeneralError);
                return null;
            }
        }

        /// <summary>
        /// Never throws. Every failure, including offline, yields null with the reason in
        /// DataStatus. The server's OrderId is copied back, so later saves of this line take the
        /// update path in SaveOrderLine.
        /// </summary>
        public async Task<Order> AddOrderLineToServer(Order order)
        {
            try
            {
                order.CrtDtTm = DateTime.Now;
                order.CrtEmpId = CurrentEmployeeIdString;

                if (!this.DataSource.NetworkIsAvailable)
                {
                    throw new Exception("Cannot add order to server. Network is not available");
                }
                ModelStatus = "Adding " + order.LabelLine1 + " to server";
                var returned = await DataSource.AddOrderLine(order);
                if (returned == null)
                {
                    throw new Exception(DataSource.LastError);
                }

                if (returned.OrderId != order.OrderId)
                {
                    order.OrderId = returned.OrderId;
                }
                order.IsOfflineOrder = false;
                ModelStatus = "Added " + order.LabelLine1 + " to server";

                return returned;

            }
            catch (Exception ex)
            {
                DataStatus = "Add Order Error:" + ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Unlike the add, failures are rethrown with an "Update Order Error:" prefix, so callers
        /// must catch. A success clears DataStatus.
        /// </summary>
        public async Task<Order> UpdateOrderLineOnServer(Order order)
        {
            try
            {
                order.ModDtTm = DateTime.Now;
                order.ModEmpId = CurrentEmployeeIdString;

                if (!this.DataSource.NetworkIsAvailable)
                {
                    throw new Exception("Cannot update order on server. Network is not available");
                }
                ModelStatus = "Updating " + order.LabelLine1 + " on server";
                var returned = await DataSource.UpdateOrderLine(order);

                if (returned == null)
                {
                    throw new Exception(DataSource.LastError);
                }
                order.IsOfflineOrder = false;
                ModelStatus = "Updated " + order.LabelLine1 + " on server";
                this.DataStatus = "";
                return returned;

            }
            catch (Exception ex)
            {
                throw new Exception("Update Order Error:" + ex.Message);
            }
        }

        /// <summary>
        /// The line is put in memory before it is saved, so a duplicate item-and-promo pair fails
        /// before any save happens. All failures return null with an error sound.
        /// </summary>
        public async Task<Order> AddOrderLine(Order order)
        {
            try
            {
                if (order == null) { throw new ArgumentNullException("order"); }
                // An unset order date (an offline line) takes the current time.
                if (order.Orderdt == DateTime.MinValue){order.Orderdt = DateTime.Now; }

                this.AddOrderLineToMemory(order);
                return await SaveOrderLine(order, NetworkIsAvailable);
            }
            catch (Exception ex)
            {
                DataStatus = "AddOrderLine Error:" + ex.Message;
                await PlayFeedback(FeedbackType.GeneralError);
                return null;
            }
        }

        /// <summary>
        /// Throws for a null line or a blank item number, and when a line with the same ItemNumber
        /// and Promoid is already held. It then registers the line's barcodes against its item
        /// number, skipping barcodes the repository already knows.
        /// </summary>
        public bool AddOrderLineToMemory(LanvaTix.Models.Order order)
        {
            if (order == null) { throw new ArgumentException("Order line is null"); }
            if (String.IsNullOrWhiteSpace(order.ItemNumber)) { throw new ArgumentException("Order item number is null"); }

            var existingOrderInMemory = orderItems.FirstOrDefault(f => f.ItemNumber == order.ItemNumber & f.Promoid == order.Promoid);
            if (existingOrderInMemory != null) { throw new Exception("Order line already exists in memory for " + order.LabelLine1); }

            OrderItems.Add(order);
            if (order.Barcodes != null)
            {
                foreach (var barcode in order.Barcodes)
                {
                    if (!Barcodes.BarcodeExists(barcode))
                    {
                        Barcodes.AddBarcode(order.ItemNumber, barcode);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the held line by ItemNumber and Promoid and throws if it is missing. After
        /// registering new barcodes, only Promoid and QtyOrder are copied onto the held line; other
        /// changed fields on the argument are not carried over.
        /// </summary>
        public bool UpdateOrderLineInMemory(LanvaTix.Models.Order order)
        {
            if (order == null) { throw new ArgumentException("Order line is null"); }
            if (String.IsNullOrWhiteSpace(order.ItemNumber)) { throw new ArgumentException("Order item number is null"); }

            var existingOrderInMemory = orderItems.FirstOrDefault(f => f.ItemNumber == order.ItemNumber & f.Promoid == order.Promoid);
            if (existingOrderInMemory == null) { throw new Exception("Order line does not exist in memory for " + order.LabelLine1); }

            if (order.Barcodes != null)
            {
                foreach (var barcode in order.Barcodes)
                {
                    if (!Barcodes.BarcodeExists(barcode))
                    {
                        Barcodes.AddBarcode(order.ItemNumber, barcode);
                    }
                }
            }

            if (existingOrderInMemory.Promoid != order.Promoid) { existingOrderInMemory.Promoid = order.Promoid; }
            if (existingOrderInMemory.QtyOrder != order.QtyOrder) { existingOrderInMemory.QtyOrder = order.QtyOrder; }
            return true;
        }

        /// <summary>
        /// In local maintenance mode, it deletes locally and from memory and reports true.
        /// Buy-guide mode skips the server delete. Otherwise the server delete must succeed first,
        /// and a false result leaves everything in place. After a local delete, which also succeeds
        /// when there is no local copy, the line leaves memory and the summary's local lines are
        /// refreshed.
        /// </summary>
        public async Task<bool> DeleteOrderLine(Order order)
        {
            try
            {
                if(LocalOrderMaintenanceMode){
                    await DeleteLocalOrderLineIfExists(order);
                    await DeleteItemFromMemory(order);
                    return true;
                }
                if (BuyGuideMode || await DeleteOrderLineOnServer(order))
                {
                    bool deletedLocal = false;
                    deletedLocal = await DeleteLocalOrderLineIfExists(order);
                    if (deletedLocal)
                    {
                        await  DeleteItemFromMemory(order);
                        // UpdateOrderSummaryWithLocallySavedOrders throws when no summary is
                        // selected. The catch then returns false even though the line has already
                        // left memory.
                        UpdateOrderSummaryWithLocallySavedOrders(SelectedOrderSummary);
                        await PlayFeedback(FeedbackType.ItemDeleted);
                        ModelStatus = "Deleted line:" + order.ItemNumber;
                    }
                    else
                    {
                        await PlayFeedback(FeedbackType.GeneralError);
                        ModelStatus = "Could not delete order line:" + order.ItemNumber;
                    }
                    return deletedLocal;
                }
            }
            catch (Exception ex)
            {
                ModelStatus = "Error:" + ex.Message;
            }
            return false;
        }



        /// <summary>
        /// Offline, it plays a network error and returns false without calling the server.
        /// </summary>
        public async Task<bool> DeleteOrderLineOnServer(Order order)
        {
                if (DataSource.NetworkIsAvailable)
                {
                    return await DataSource.DeleteOrderLine(order);
                }
                await PlayFeedback(FeedbackType.NetworkError);
                ModelStatus = "Network Not Available.";
                return false;
        }

        /// <summary>
        /// Matches by ItemNumber and Promoid rather than by reference, and returns false when no
        /// such line is held.
        /// </summary>
        private async Task<bool> DeleteItemFromMemory(Order order)
        {
            if (order == null) { throw new ArgumentNullException("order"); }
            Order itemToDelete = orderItems.FirstOrDefault(f => f.ItemNumber == order.ItemNumber & f.Promoid == order.Promoid);
            if (itemToDelete != null)
            {
                OrderItems.Remove(itemToDelete);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Never null on read. Assigning a new collection rebuilds the barcode repository from its
        /// lines. SortAndDisplayOrders instead refills the same collection, which only extends the
        /// repository.
        /// </summary>
        public ObservableCollection<Order> OrderItems
        {
            get
            {
                if (orderItems == null)
                {
                    orderItems = new ObservableCollection<Order>();
                }
                return orderItems;
            }
            set
            {
                orderItems = value;
                OnPropertyChanged("OrderItems");

                ModelStatus = "Getting Barcodes...";
                this.Barcodes = new BarcodeRepository(orderItems);
                ModelStatus = String.Format("{0} order lines loaded.", OrderItems.Count);
            }
        }

        public async Task<List<Order>> LocalOrders(string vGuid, string PONo)
        {
            return DataSource.SQLDb.GetOrders(vGuid, PONo);
        }

        public async Task<bool> LocalOrderLineExists(int id)
        {
            return DataSource.SQLDb.OrderExistsForSQLiteId(id);
        }

        /// <summary>
        /// A line counts as present locally when it matches by its SQLite id or by its server
        /// OrderId.
        /// </summary>
        public async Task<bool> LocalOrderLineExists(Order order)
        {
            return DataSource.SQLDb.OrderExistsForSQLiteId(order.SQLOrderId) || DataSource.SQLDb.OrderExistsForCPOrderId(order.OrderId);
        }

        /// <summary>
        /// Returns the line, marked offline, when the local store accepted it. It returns null when
        /// the store did not accept it or when it threw, with the outcome in DataStatus.
        /// </summary>
        public async Task<Order> AddUpdateLocalOrderLine(Order order)
        {
            DataStatus = "Saving " + order.LabelLine1 + " to local";
            try
            {
                if (DataSource.SQLDb.AddorUpdateOrder(order))
                {
                    order.IsOfflineOrder = true;
                    DataStatus = "Saved local " + order.LabelLine1;

                    return order;
                }
                DataStatus = "Did not save local " + order.LabelLine1;
                return null;
                
            }
            catch (Exception ex)
            {
                DataStatus = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Returns true when there is no local copy or the copy was deleted, and false when the
        /// delete failed or threw. On success it clears the line's unsaved-local flag.
        /// </summary>
        public async Task<bool> DeleteLocalOrderLineIfExists(Order order)
        {
            try
            {
                if (!await LocalOrderLineExists(order)) { return true; }
                var deleted = DataSource.SQLDb.DeleteOrderMatchUniqueOrId(order);
                if (!deleted) { throw new Exception("Failed to Delete local " + order.LabelLine1); }
                order.ThereAreLocallyUnsavedChanges = false;
                return true;
            }
            catch (Exception ex)
            {
                DataStatus = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Looks the line up by SQLite id first, then by vendor, PO, item number and promo. A line
        /// that is absent returns true only with noException; otherwise the error goes to
        /// DataStatus and the method returns false.
        /// </summary>
        public async Task<bool> DeleteLocalOrderLine(Order order,bool noException = false)
        {
            try
            {
                var localOrder = DataSource.SQLDb.GetOrder(order.SQLOrderId);
                if(localOrder == null) { localOrder = DataSource.SQLDb.GetOrder(order.VguidString,order.Pono,order.ItemNumber,order.Promoid);}
                if (localOrder == null)
                {
                    if (noException) {
                        order.ThereAreLocallyUnsavedChanges = false;
                        return true; 
                    }
                    throw new Exception(String.Format("Order does not exist locally:{0} ID {1}", order.LabelLine1,order.OrderId));
                }
                var deleted = DataSource.SQLDb.DeleteOrderMatchUniqueOrId(order);
                if (!deleted) { throw new Exception("Failed to Delete local " + order.LabelLine1); }
                order.ThereAreLocallyUnsavedChanges = false;
                return true;
            }
            catch (Exception ex)
            {
                DataStatus = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Notifies only when the reference changes, and ShowBuyGuideLine follows whether a line is
        /// set.
        /// </summary>
        public BuyGuideLine BuyGuideLine
        {
            get { return this._buyGuideLine; }
            set
            {
                if (this._buyGuideLine != value)
                {
                    this._buyGuideLine = value;
                    this.ShowBuyGuideLine = this._buyGuideLine != null;
                    this.OnPropertyChanged("BuyGuideLine");
                }
            }
        }

        /// <summary>
        /// Does nothing for the same reference. In buy-guide mode the guide line is cleared first
        /// and reloaded for the new item. Outside maintenance mode, an outgoing line with changes
        /// is saved, using the in-collection line with the same SKUNum and Promoid. Then ScrollTo
        /// fires and the change is notified. Errors go to the status properties.
        /// </summary>
        public Order SelectedItem
        {
            get { return this.selectedItem; }
            set
            {
                try
                {
                    if (this.selectedItem == value) { return; }
                    if (this.BuyGuideMode) { this.BuyGuideLine = null; }
                    if (!LocalOrderMaintenanceMode & this.selectedItem != null && this.selectedItem.ThereWereChanges)
                    {
                        var previousItem = OrderItems.FirstOrDefault(x => x.SKUNum == this.selectedItem.SKUNum && x.Promoid == this.selectedItem.Promoid);
                        this.SaveOrderLine(previousItem, NetworkIsAvailable);
                    }
                    this.selectedItem = value;
                    if (this.selectedItem != null)
                    {
                        if (this.BuyGuideMode) { this.BuyGuideLine = DataSource.GetBuyGuideLine(selectedItem.ItemNumber); }
                        this.ScrollTo?.Invoke(this.selectedItem);
                    }
                    this.OnPropertyChanged("SelectedItem");
                }
                catch (Exception e)
                {
                    this.ModelStatus = "Selected Item Set Error " + e.Message;
                    this.DataStatus = e.ToString();
                    this.LastError = e.Message;
                }
            }
        }

        /// <summary>
        /// Toggling re-sorts the displayed lines in place while keeping the current selection, and
        /// refreshes the sort button caption.
        /// </summary>
        public bool EntrySort
        {
            get { return this._entrySort; }
            set
            {
                if (this._entrySort != value)
                {
                    this._entrySort = value;
                    SortAndDisplayOrders(this.OrderItems, this.selectedItem);
                    this.OnPropertyChanged("SortButtonText");
                }
            }
        }

        public bool ShowBuyGuideLine
        {
            get { return this._showBuyGuideLine; }
            set
            {
                if (value != this._showBuyGuideLine)
                {
                    this._showBuyGuideLine = value;
                    OnPropertyChanged("ShowBuyGuideLine");
                }
            }
        }

        /// <summary>
        /// Both this and its inverse are notified on every set, even when the value does not
        /// change.
        /// </summary>
        public bool ShowBuyGuideLineDetails
        {
            get { return this._showBGLDeets; }
            set
            {
                if (this._showBGLDeets != value)
                { this._showBGLDeets = value; }
                OnPropertyChanged("ShowBuyGuideLineDetails");
                OnPropertyChanged("DoNotShowBuyGuideLineDetails");
            }
        }

        public bool DoNotShowBuyGuideLineDetails
        {
            get { return !this._showBGLDeets; }
        }

        public int BuyGuideVersion { get; set; }
        public DateTime BuyGuideCreation { get; set; }
        public bool NewEntry { get; set; }

        /// <summary>
        /// "Sort SKU" while EntrySort is false, and "Sort Entry" while it is true.
        /// </summary>
        public string SortButtonText
        {
            get
            {
                if (!EntrySort) { return "Sort SKU"; }
                return "Sort Entry";
            }
        }

        /// <summary>
        /// Local promo lines come first; with includeServer, the server's lines for the same promo
        /// are appended. Offline with includeServer, the throw is caught and the local lines
        /// gathered so far are returned.
        /// </summary>
        public async Task<List<Order>> GetPromoOrders(LanvaTix.Models.OrderSummary summary,string promoId,bool includeServer)
        {
            List<Order> localOrders = new List<Order>();
            try
            {
                localOrders = await this.PromoOrdersFromLocalDb(summary, promoId);
                this.ModelStatus = String.Format("Found {0} promo {1} orders", localOrders.Count,promoId);
                if (includeServer)
                {
                    if (!this.DataSource.NetworkIsAvailable) { throw new Exception("Cannot get orders from server. No network"); }

                    this.ModelStatus = "Looking for server orders.";

                    var serverOrders = await this.OrdersFromServer(summary);
                    var serverPromoOrders = serverOrders.Where(w => w.Promoid == promoId).ToList();
                    this.ModelStatus = String.Format("Found {0} '{2}' orders of {1}.", serverPromoOrders.Count, localOrders.Count, promoId);
                    localOrders.AddRange(serverPromoOrders);
                }
                return localOrders;
            }
            catch (Exception e)
            {
                this.ModelStatus = "Cannot refresh order items " + e.Message;
                this.DataStatus = e.Message;
                this.LastError = e.Message;
            }

            return localOrders;
        }

        /// <summary>
        /// Notifies on every set, even when the value is unchanged.
        /// </summary>
        public bool LocalOrderMaintenanceMode
        {
            get
            {
                return this._localOrderMaintenanceMode;
            }
            set
            {
                _localOrderMaintenanceMode = value;
                OnPropertyChanged("LocalOrderMaintenanceMode");
            }
        }

        /// <summary>
        /// Lines with higher Exceptcds come first, then lines follow by Lineno in entry mode or by
        /// SKUNum otherwise. A new list is returned.
        /// </summary>
        public List<Order> SortedOrders(IEnumerable<Order> orders)
        {
            if (EntrySort)
            {
                return orders
                    .OrderByDescending(o => o.Exceptcds)
                    .ThenBy(o => o.Lineno)
                    .ToList();
            }

            return orders
                .OrderByDescending(o => o.Exceptcds)
                .ThenBy(o => o.SKUNum)
                .ToList();
        }

        /// <summary>
        /// SortedOrders materializes the sorted copy before the collection is emptied, so passing
        /// OrderItems itself works. Removing from the end and refilling keeps the same
        /// ObservableCollection instance that the view is bound to. The given line, or the first
        /// line, is then selected, which may save the previously selected line.
        /// </summary>
        public bool SortAndDisplayOrders(IEnumerable<Order> orders, Order selectOrder = null)
        {
            try
            {
                var sorted = SortedOrders(orders);

                for (int i = orderItems.Count - 1; i >= 0; i--)
                {
                    orderItems.RemoveAt(i);
                }
                foreach (var product in sorted)
                {
                    OrderItems.Add(product);
                    if (product.Barcodes != null)
                    {
                        foreach (var barcode in product.Barcodes)
                        {
                            if (!Barcodes.BarcodeExists(barcode))
                            {
                                Barcodes.AddBarcode(product.ItemNumber, barcode);
                            }
                        }
                    }

                }

                if (OrderItems.Count > 0)
                {
                    SelectedItem = selectOrder != null ? selectOrder : OrderItems[0];
                }
                return true;
            }
            catch (Exception ex)
            {
                ModelStatus = "Error " + ex.Message;
                DataStatus = ex.ToString();
                LastError = ex.Message;
            }
            return false;
        }

        private string _lastError = "";
        /// <summary>
        /// Notifies only when the text changes.
        /// </summary>
        public string LastError
        {
            get
            {
                return _lastError;
            }

            set
            {
                if (value != _lastError)
                {
                    _lastError = value;
                    OnPropertyChanged("LastError");
                }
            }
        }

        private bool alwaysDoThis;

        private bool alwaysAddItems;

        private bool alwaysUseSubstituteItems;

        private bool alwaysDiscardItems;

        public bool AlwaysDoThis
        {
            get
            {
                return alwaysDoThis;
            }

            set
            {
                alwaysDoThis = value;
                OnPropertyChanged("AlwaysDoThis");
            }
        }

        /// <summary>
        /// Read by BarcodeHandler to add unmatched scans straight away instead of opening the
        /// prompt.
        /// </summary>
        public bool AlwaysAddItems
        {
            get
            {
                return alwaysAddItems;
            }

            set
            {
                alwaysAddItems = value;
                OnPropertyChanged("AlwaysAddItems");
            }
        }

        /// <summary>
        /// Passed to CreateProposedOrder as autoSubDiscontinued, so a server-suggested substitute
        /// replaces the scanned line instead of waiting as the alternate.
        /// </summary>
        public bool AlwaysUseSubstituteItems
        {
            get
            {
                return alwaysUseSubstituteItems;
            }

            set
            {
                alwaysUseSubstituteItems = value;
                OnPropertyChanged("AlwaysUseSubstituteItems");
            }
        }



        /// <summary>
        /// Read by BarcodeHandler to drop scans that match no line.
        /// </summary>
        public bool AlwaysDiscardItems
        {
            get
            {
                return alwaysDiscardItems;
            }

            set
            {
                alwaysDiscardItems = value;
                OnPropertyChanged("AlwaysDiscardItems");
            }
        }


        /// <summary>
        /// Guards reads and writes of _isSaving together with its stale reset.
        /// </summary>
        private object isSavingLock = new object();

        private bool _isSaving = false;

        /// <summary>
        /// Reading resets a flag that has stayed set for more than StaleSeconds since
        /// SaveStartedAt; for example, a flag set at 10:00:00 reads false from 10:00:31. Setting it
        /// true records the start time only on a change from false to true.
        /// </summary>
        public bool IsSaving
        {
            get
            {
                lock (isSavingLock)
                {
                    if (SaveFlagIsStale) { DataStatus = String.Format("Save flag reset. Stale @ {0}", this.SaveFlagStaleAt);_isSaving = false; }
                    return _isSaving;
                }
            }

            set
            {
                lock (isSavingLock)
                {
                    if (value != _isSaving)
                    {
                        if (value) { SaveStartedAt = DateTime.Now; }
                        _isSaving = value;
                    }
                }
            }
        }

        /// <summary>
        /// Refuses to set the flag to true while a save is running and the flag is not yet stale.
        /// Clearing the flag always succeeds.
        /// </summary>
        public bool TrySetSavingFlag(bool value)
        {
            if(value && IsSaving) { return false; }
            IsSaving = value;
            return true;

        }
        /// <summary>
        /// Starts ten minutes in the past, so the flag already counts as stale before the first
        /// save.
        /// </summary>
        public DateTime SaveStartedAt = DateTime.Now.AddMinutes(-10);

        public int StaleSeconds = 30;

        public DateTime SaveFlagStaleAt
        {
            get
            {
                return SaveStartedAt.AddSeconds(this.StaleSeconds);
            }
        }

        public bool SaveFlagIsStale
        {
            get
            {
                return _isSaving && DateTime.Now > SaveFlagStaleAt;
            }
        }

        /// <summary>
        /// Needs the network and a free save flag. It sends every line, or only changed lines when
        /// changesOnly is true, and counts the successes. The count is returned; failures before
        /// the loop, or a missing selected summary after it, return 0, and the finally clears the
        /// flag either way.
        /// </summary>
        public async Task<int> UploadBuyGuideChanges(bool changesOnly)
        {
            try
            {
                if (!this.NetworkIsAvailable) { throw new Exception("Cannot upload buy guide without a network connection");}
                // The wait shown is the seconds component of the time left; 12.7 seconds left
                // shows 12. The AccessViolationException is caught below as "Busy".
                if (!TrySetSavingFlag(true)) { throw new System.AccessViolationException(String.Format("Please wait {0} seconds.", (this.SaveFlagStaleAt - DateTime.Now).Seconds)); }
                var counter = 0;
                List<Order> ordersToUpload = OrderItems.Where(w => !changesOnly || w.ThereWereChanges).ToList();
                ModelStatus = String.Format("There are {0} BuyGuide order lines to upload.", ordersToUpload.Count);

                foreach (var orderLineItem in OrderItems.Where(w => !changesOnly || w.ThereWereChanges))
                {
                    // Every buy-guide line is sent through update, including lines never added to
                    // the server. UpdateOrderLineOnServer throws on failure; the line is reported as
                    // failed and the loop goes on.
                    Order result = null;
                    try { result = await UpdateOrderLineOnServer(orderLineItem); }
                    catch (Exception lineEx) { DataStatus = lineEx.Message; }
                    if (result != null) { ModelStatus = "Uploaded " + orderLineItem.LabelLine1 + "."; counter++; }
                    else { ModelStatus = "Failed to Upload " + orderLineItem.LabelLine1+"."; }
                }
                IsSaving = false;
                ModelStatus = String.Format("Uploaded {0} of {1} BuyGuide order lines.", counter, ordersToUpload.Count);
                UpdateOrderSummaryWithLocallySavedOrders(SelectedOrderSummary);
                return counter;
            }
            catch (AccessViolationException avx)
            {
                ModelStatus = "Busy: " + avx.Message;
            }
            catch (Exception ex)
            {
                ModelStatus = "Err: " + ex.Message;
            }
            finally
            {
                IsSaving = false;
            }
            return 0;
        }

        /// <summary>
        /// Checks its gates in order: no outstanding edits, buy-guide mode, offline, then busy;
        /// each returns 0. It adds or updates each changed line by its OrderId. Success clears the
        /// change flag and deletes the local copy. A thrown update error or a lost network stops
        /// the loop through the catch, and the finally clears the flag.
        /// </summary>
        public async Task<int> SaveAllChanges()
        {
            ModelStatus = "Save";
            // OutstandingEditCount also counts offline lines, while the upload list below takes
            // only lines with ThereWereChanges, so the two counts can differ.
            if (OutstandingEditCount == 0){ModelStatus = "No outstanding edits";return 0;}
            if (BuyGuideMode) { ModelStatus = ""; return 0; }
            if (!DataSource.NetworkIsAvailable) {ModelStatus = "Cannot Save without network connection";await PlayFeedback(FeedbackType.NetworkError);return 0; }
            if (!TrySetSavingFlag(true)) { ModelStatus = String.Format("Please wait {0} seconds.", (this.SaveFlagStaleAt - DateTime.Now).Seconds); return 0; }

            int counter = 0;
            try
            {
                ModelStatus = "Looking for unsaved orders...";
                var ordersToUpload = OrdersWithChanges.ToList();
                if (ordersToUpload.Count == 0){ModelStatus = "No unsaved orders.";return 0;}
                ModelStatus = String.Format("Saving {0} unsaved orders.",ordersToUpload.Count);

                foreach (var orderLineItem in ordersToUpload)
                {
                    Order result;
                    if (orderLineItem.OrderId == 0)
                    {
                        ModelStatus = "Adding order " + orderLineItem.LabelLine1;
                        result = await AddOrderLineToServer(orderLineItem);
                    }
                    else
                    {
                        ModelStatus = "Updating order " + orderLineItem.LabelLine1;
                        result = await UpdateOrderLineOnServer(orderLineItem);
                    }
                    // AddOrderLineToServer returns null instead of throwing, so a failed add is
                    // reported and the loop continues.
                    if (result != null){ModelStatus = "Saved "+ orderLineItem.LabelLine1;orderLineItem.ThereWereChanges = false;await DeleteLocalOrderLineIfExists(orderLineItem);counter++;}else
                    {
                        ModelStatus = "Failed to save " + orderLineItem.LabelLine1;
                    }
                    if (!NetworkIsAvailable) { await PlayFeedback(FeedbackType.NetworkLost);throw new Exception("Network lost. Stopping save."); }
                }
                // What is still changed afterwards decides between the success sound and the
                // prompt sound.
                if (OrdersWithChanges.Count == 0)
                {
                    ModelStatus = "All orders saved.";
                    await PlayFeedback(FeedbackType.GeneralSuccess);
                }
                else
                {
                    ModelStatus = String.Format("There are {0} unsaved orders.", OrdersWithChanges.Count);
                    await PlayFeedback(FeedbackType.GeneralPrompt);
                }
            }
            catch (AccessViolationException avx)
            {
                ModelStatus = "Busy: " + avx.Message;
            }
            catch (Exception ex)
            {
                ModelStatus = "Save All Changes Err: " + ex.Message;
            }
            finally
            {
                IsSaving = false;
            }
            // Runs after the flag is cleared and outside the try, so a missing selected summary
            // throws to the caller.
            UpdateOrderSummaryWithLocallySavedOrders(SelectedOrderSummary);
            return counter;
        }

        /// <summary>
        /// Iterates over a copy, so removing deleted lines from the caller's list does not disturb
        /// the loop. Lines that could not be deleted, including those with no local copy, stay in
        /// the list. It always returns true.
        /// </summary>
        public async Task<bool> DeleteLocalOrders(List<Order> localOrders)
        {
            var deleteIT = localOrders.ToList();
            foreach (var localOrder in deleteIT)
            {
                var deleted = await DeleteLocalOrderLine(localOrder);
                if (deleted)
                {
                    localOrders.Remove(localOrder);
                }
                else
                {
                    ModelStatus = "Unable to delete local order " + localOrder.LabelLine1 + ".";
                }
            }
            return true;
        }


        /// <summary>
        /// Calls FixEditFactor on each line that has an edit-factor warning and returns how many
        /// lines it tried.
        /// </summary>
        public async Task<int> FixEditFactors()
        {
            int counter = 0;
            var inNeedOfRepair = orderItems.Where(w => w.ThereIsEditFactorWarningMessage);
            foreach (var order in inNeedOfRepair)
            {
                ModelStatus = "Resolving edit factor "+order.ItemNumber +" " + order.EditFactorReason;
                order.FixEditFactor();
                counter++;
            }
            return counter;
        }

        /// <summary>
        /// The non-short-circuit | counts a line that is either changed or saved offline; a line
        /// with both flags counts once.
        /// </summary>
        public int OutstandingEditCount
        {
            get
            {
                return this.orderItems.Count(c=>c.ThereWereChanges | c.IsOfflineOrder);
            }
        }

        /// <summary>
        /// A new list on every read, so callers can change the collection while walking it.
        /// </summary>
        public List<Order> OrdersWithChanges
        {
            get
            {
                return this.orderItems.Where(w => w.ThereWereChanges).ToList();
            }
        }

        /// <summary>
        /// Lines last saved locally rather than to the server, as a new list.
        /// </summary>
        public List<Order> OfflineOrders
        {
            get
            {
                return this.orderItems.Where(w => w.IsOfflineOrder ).ToList();
            }
        }

    }
}
