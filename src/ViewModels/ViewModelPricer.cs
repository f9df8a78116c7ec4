/*
 * Drives a scan-to-link workflow for electronic shelf labels. Barcode events from DataSource
 * arrive in HandleNewBarcode, which sends label scans to ProcessLabelBarcode and all other
 * accepted scans to ProcessInventoryBarcode. An inventory scan loads InventoryItem, then
 * PopulateItemAndLabel fetches the matching backend Item and, when that item has a link, builds
 * PricerLabel from the link's barcode. A label scan stores PricerLabel and, once an inventory item
 * is loaded, may call Link, which creates the backend item if needed, links it through
 * DataSource.PricerMan.CreateLink and reloads state with Refresh. InventoryItem, PricerItem and
 * PricerLabel are the shared state, and each of their setters re-raises change notices for the
 * derived link and mismatch properties.
 */
using LanvaTix.Data;
using LanvaTix.Models;
using LanvaTix.Models.Pricer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Label = LanvaTix.Models.Pricer.Label;

namespace LanvaTix.ViewModels
{
    public class ViewModelPricer : ViewModelBaseWithData
    {
        /// <summary>
        /// Defaults used when FlashLabel is called directly; FlashLabel1, FlashLabel2 and
        /// FlashLabel3 overwrite all three before flashing.
        /// </summary>
        private string labelFlashColor = "#ff00ff";
        private int labelFlashDuration = 2;
        private int labelFlashType = 10;

        public ViewModelPricer(DataLayer repo, INavigation mainPageNav) : base(repo, mainPageNav)
        {
            // Scans start reaching HandleNewBarcode as soon as the view model is constructed.
            DataSource.NewBarcode += HandleNewBarcode;
        }

        /// <summary>
        /// Both colors follow LabelIsLinked and are re-read by bindings only when
        /// TriggerManyPropertyChanges raises their names.
        /// </summary>
        public Color LabelLinkedColor { get { return LabelIsLinked ? Color.DarkBlue : Color.Red; } }
        public Color ItemLinkedColor { get { return LabelIsLinked ? Color.DarkBlue : Color.DarkRed; } }
        public bool LabelIsNotLinked { get { return LabelIsLinked == false; } }
        public bool LabelIsLinked
        {
            get
            {
                // Linked means an inventory item is loaded and the backend item has a non-null
                // FirstLink; a scanned label that is not yet linked still counts as unlinked.
                if (inventoryItem == null) return false;
                if (PricerItem == null) return false;
                return pricerItem.FirstLink != null;
            }
        }

        private bool autoLinkIsEnabled;
        public bool AutoLinkIsEnabled
        {
            get { return autoLinkIsEnabled; }
            // Raises a change notice only when the value actually changes.
            set { if (value != autoLinkIsEnabled) { autoLinkIsEnabled = value; OnPropertyChanged("AutoLinkIsEnabled"); } }
        }

        private ObservableCollection<Item> items;
        public ObservableCollection<Item> Items
        {
            get { return items; }
            set { items = value; OnPropertyChanged("Items"); }
        }


        private InventoryItemPlus inventoryItem;
        public InventoryItemPlus InventoryItem
        {
            get { return inventoryItem; }
            // Notifies on every assignment, even of the same value, and then refreshes the derived
            // flags that depend on this item.
            set { inventoryItem = value; OnPropertyChanged("InventoryItem"); TriggerManyPropertyChanges(); }
        }
        private Item pricerItem;
        public Item PricerItem
        {
            get { return pricerItem; }
            set { pricerItem = value; OnPropertyChanged("PricerItem"); TriggerManyPropertyChanges(); }
        }
        public bool PricerItemMismatch
        {
            get
            {
                // A missing side counts as a mismatch, so a bound view shows a mismatch until both
                // items are loaded.
                if (PricerItem == null | InventoryItem == null) { return true; }
                // Builds the item the backend should hold from the current inventory data and
                // compares field by field: ItemId ignores case, names and prices compare exactly,
                // and a null ItemName2 or Unit equals an empty one. Example: a PricerItem Unit of
                // null against an expected Unit of "" counts as the same.
                Item expected = CreatePricerItemFromInventoryItem(InventoryItem);
                if (expected == null) { throw new Exception("Cannot create item for " + InventoryItem.ItemNumber); }
                var sameItemId = PricerItem.ItemId.Equals(expected.ItemId, StringComparison.OrdinalIgnoreCase);
                var sameName = PricerItem.ItemName.Equals(expected.ItemName);
                var sameName2 = (PricerItem.ItemName2 ?? "") == (expected.ItemName2 ?? "");
                var samePrice = PricerItem.Price == expected.Price;
                var samePromoPrice = PricerItem.PromoPrice == expected.PromoPrice;
                var sameOnPromo = PricerItem.OnPromo == expected.OnPromo;
                var sameUnit = (PricerItem.Unit ?? "") == (expected.Unit ?? "");
                bool allSame = sameItemId & sameName & sameName2 & samePrice & samePromoPrice & sameOnPromo & sameUnit;
                return !allSame;
            }
        }

        private Label pricerLabel;
        public Label PricerLabel
        {
            get { return pricerLabel; }
            set { pricerLabel = value; OnPropertyChanged("PricerLabel"); TriggerManyPropertyChanges(); }
        }
        /// <summary>
        /// Raised by all three state setters so colors, link flags and the mismatch flag refresh
        /// together; each PricerItemMismatch notice makes bindings re-run its getter, which builds
        /// a new expected item.
        /// </summary>
        public void TriggerManyPropertyChanges()
        {
            OnPropertyChanged("ItemLinkedColor");
            OnPropertyChanged("LabelLinkedColor");
            OnPropertyChanged("PricerItemMismatch");
            OnPropertyChanged("LabelIsLinked");
            OnPropertyChanged("LabelIsNotLinked");
        }

        /// <summary>
        /// The catch below is the only place errors from this handler can surface, since an async
        /// void method gives the event source no task to observe.
        /// </summary>
        public async void HandleNewBarcode(object sender, ScanEventArgs e)
        {
            try
            {
                // Scans are handled when RespondToBarcode is on, and label types beginning with
                // "Manual" are handled even when it is off. Example: LabelType "ManualEntry" with
                // RespondToBarcode false still proceeds.
                if (RespondToBarcode | (e.LabelType.StartsWith("Manual")))
                {
                    // Only types starting with "ELabel" take the label path; every other accepted
                    // type, including the "Manual" ones, is treated as an inventory barcode.
                    if (e.LabelType.StartsWith("ELabel"))
                    {
                        ModelStatus = "Scanned Electronic Label";
                        await ProcessLabelBarcode(e.Data);
                    }
                    else
                    {
                        ModelStatus = "Scanned inventory Item";
                        await ProcessInventoryBarcode(e.Data);
                    }
                }
                else
                {
                    ModelStatus = "Ignored '" + e.Data + "'";
                }
            }
            catch (Exception es)
            {
                ModelStatus = es.Message;
                DataStatus = es.ToString();
            }
        }

        private async Task<bool> ProcessLabelBarcode(string barcode)
        {
            // This check sits outside the try, so an empty barcode is reported by
            // HandleNewBarcode's catch rather than here.
            if (string.IsNullOrEmpty(barcode)) throw new ArgumentException("'barcode' cannot be null or empty.", nameof(barcode));
            try
            {
                // Replaces any current label; without an inventory item there is nothing to link
                // to, so the method stops after storing the label.
                PricerLabel = new Label(barcode);
                if (InventoryItem == null) { return true; }
                await LinkIfRequired();
                return true;
            }
            catch (Exception e)
            {
                ModelStatus = e.Message;
                DataStatus = e.ToString();
            }
            return false;
        }
        private async Task<bool> ProcessInventoryBarcode(string barcode)
        {
            if (string.IsNullOrEmpty(barcode)) throw new ArgumentException("'barcode' cannot be null or empty.", nameof(barcode));
            try
            {
                // The setter stores even a null result, so a failed lookup clears the previous
                // item before the exception below is reported.
                InventoryItem = await DataSource.GetInventoryItem(barcode, true);
                if (InventoryItem == null) { throw new Exception("Cannot find CashierPRO item for '" + barcode + "'"); }
                await PopulateItemAndLabel(InventoryItem);
                return true;
            }
            catch (Exception e)
            {
                ModelStatus = e.Message;
                DataStatus = e.ToString();
            }
            return false;
        }

        private async Task<bool> PopulateItemAndLabel(InventoryItemPlus invItem)
        {
            // Clearing both first keeps values from an earlier scan from surviving a lookup that
            // fails or finds nothing.
            PricerLabel = null;
            PricerItem = null;

            if (invItem == null) { return true; }

            try
            {
                ModelStatus = "Getting Pricer Item";
                Item pItem = await GetItem(invItem.ItemNumber);
                // A null result leaves PricerItem empty; Link later creates the backend item on
                // demand through GetorAddPricerItem.
                PricerItem = pItem;
                if (PricerItem == null) { return false; }
                ModelStatus = "Pricer Item Exists";
                if (PricerItem.FirstLink == null) { ModelStatus = "This Item is not linked to a label."; return true; }
                // The label object is built locally from the link's barcode rather than loaded
                // through GetLabel.
                Label pLabel = new Label(PricerItem.FirstLink.Barcode);
                PricerLabel = pLabel;
                ModelStatus = "This item is linked to label " + PricerItem.FirstLink.Barcode;
            }
            catch (Exception e)
            {
                ModelStatus = e.Message;
                DataStatus = e.ToString();
            }
            return false;
        }
        /// <summary>
        /// Looks the item up by number and, when absent, builds it from inventory data and pushes
        /// it through AddUpdateItem, which also writes it to the inventory store. Any failure is
        /// rethrown as a plain Exception carrying only the original message with a prefix.
        /// </summary>
        public async Task<Item> GetorAddPricerItem(InventoryItemPlus invItem)
        {
            try
            {
                if (invItem == null) { throw new Exception("Inventory Item is null."); }
                Item pricerItem = await GetItem(InventoryItem.ItemNumber);
                if (pricerItem == null)
                {
                    ModelStatus = "Create Pricer Item " + invItem.ItemNumber;
                    pricerItem = CreatePricerItemFromInventoryItem(invItem);
                    int reqTaskId = await AddUpdateItem(pricerItem);
                    if (reqTaskId == 0) { throw new Exception("Unable to create pricer item in cloud"); }
                }
                return pricerItem;
            }
            catch (Exception e)
            {
                throw new Exception("GetorAddPricerItem Error: " + e.Message);
            }
        }
        /// <summary>
        /// Refuses an item that already has a FirstLink, so through this path an item gains a label
        /// only after Unlink has removed its links.
        /// </summary>
        public async Task<Link> LinkLabelToItem(Item pItem, Label pLabel)
        {
            if (pItem == null) throw new ArgumentNullException("pItem");
            if (pLabel == null) throw new ArgumentNullException("pLabel");

            ModelStatus = "Prepare to Link Label " + pLabel.Barcode;
            if (pItem.FirstLink != null) { throw new Exception("Item " + PricerItem.ItemId + " is already linked to " + PricerItem.FirstLink.Barcode + "."); }
            pItem.LastAction = "Link " + pLabel.Barcode;
            ModelStatus = "Link Label " + pLabel.Barcode + " to Item " + pItem.ItemId;
            Link link = await DataSource.PricerMan.CreateLink(pItem, pLabel.Barcode, true);
            // On success the new link is appended to the label's Links, creating the list when it
            // is null.
            if (link != null)
            {
                ModelStatus = "Linked Label " + pLabel.Barcode + " to " + pItem.ItemId;
                (pLabel.Links ??= new List<Link>()).Add(link);
                return link;
            }
            else
            {
                ModelStatus = "Error: Failed to Link " + PricerLabel.Barcode + " to " + PricerItem.ItemId;
                return null;
            }
        }

        /// <summary>
        /// With auto-link off the pair is only announced as ready and the user must call Link.
        /// ProcessLabelBarcode calls this only after storing PricerLabel and confirming
        /// InventoryItem, which the status text reads.
        /// </summary>
        private async Task<bool> LinkIfRequired()
        {
            if (AutoLinkIsEnabled) { return await Link(); } else
            {
                ModelStatus = "Ready to Link " + InventoryItem.ItemNumber + " '" + PricerLabel.Barcode + "'.";
                return false;
            }
        }

        /// <summary>
        /// Exceptions from GetorAddPricerItem and LinkLabelToItem are not caught here and reach the
        /// caller; after a successful link, Refresh reloads item and label from the backend.
        /// </summary>
        public async Task<bool> Link()
        {
            if (PricerItem == null)
            {
                PricerItem = await GetorAddPricerItem(InventoryItem);
                if (PricerItem == null) { ModelStatus = "Could not create a Pricer item for " + InventoryItem.ItemNumber + "."; return false; }
            }
            if (PricerLabel == null) { ModelStatus = "Please scan an ESL first."; return false; }
            var link = await LinkLabelToItem(PricerItem, PricerLabel);
            if (link == null) { ModelStatus = "Failed to link " + PricerLabel.Barcode + " to " + PricerItem.ItemId + "."; return false; }
            await Refresh();
            return true;
        }

        /// <summary>
        /// DeleteItemLinks also clears the in-memory links and label before Refresh reloads from
        /// the backend.
        /// </summary>
        public async Task<bool> Unlink()
        {
            if (PricerItem != null)
            {
                ModelStatus = "Unlinking...";
                var deleteSuccess = await DeleteItemLinks(PricerItem.ItemId, true);
                if (deleteSuccess)
                {
                    ModelStatus = "Unlinked.";
                    await Refresh();
                    return true;
                }
                else
                {
                    ModelStatus = "Failed to Unlink.";
                    return false;
                }
            }
            else
            {
                ModelStatus = "No Pricer Item to Unlink";
                return false;
            }
        }

        /// <summary>
        /// The cast requires GetAll to return a List&lt;Item&gt; instance; any other collection
        /// type makes it throw InvalidCastException.
        /// </summary>
        public async Task<List<Item>> GetAllItems(string projection = "S", int start = 0, int limit = 0)
        {
            var a = await DataSource.PricerMan.Items.GetAll(projection, start, limit);
            return (List<Item>)a;
        }
       
        public async Task<Item> GetItem(string id, string projection = "L")
        {
            return await DataSource.PricerMan.Items.Get(id, projection);
        }
        /// <summary>
        /// Returns true whenever no exception escapes, whatever PopulateItemAndLabel returns.
        /// </summary>
        public async Task<bool> Refresh()
        {
            try
            {
                if (InventoryItem != null)
                { await PopulateItemAndLabel(InventoryItem); }
                return true;
            }
            catch (Exception e)
            {
                ModelStatus = e.Message;
                dataStatus = e.ToString();
            }
            return false;
        }
        /// <summary>
        /// A non-zero request id counts as success: the item is marked as no longer needing a web
        /// update, stamped with local time, and mirrored to the inventory store, while a zero id
        /// throws.
        /// </summary>
        public async Task<int> AddUpdateItem(Item item)
        {
            ModelStatus = "Add/Update Pricer item " + item.ItemId;
            int reqTaskId = await DataSource.PricerMan.Items.AddUpdate(item, item.ItemId);
            if (reqTaskId != 0)
            {
                item.NeedsWebUpdate = false;
                item.UpdatedToWebAt = DateTime.Now;
                ModelStatus = $"Updated Pricer item {item.ItemId} reqId:{reqTaskId}";
                ModelStatus = $"Updating CashierPRO";
                await AddUpdateItemInCashierPRO(item);
            }
            else
            {
                throw new Exception("FAILED: Update Pricer item " + item.ItemId + " to web");
            }
            return reqTaskId;
        }
        /// <summary>
        /// Failure throws instead of returning false, so a completed call always yields true.
        /// </summary>
        public async Task<bool> AddUpdateItemInCashierPRO(Item item)
        {
            bool success = await DataSource.AddUpdateELabelItem(item);
            if (success)
            {
                ModelStatus = "Updated " + item.ItemId + " in CashierPRO.";
                return true;
            }
            else
            {
                throw new Exception("FAILED: Update " + item.ItemId + " in CashierPRO!");
            }
        }
        /// <summary>
        /// Deletes any links first, but a failed link deletion does not stop the item delete. A
        /// zero request id aborts before the local flags change; otherwise the item is flagged
        /// DeletedFromWeb, written to the inventory store and PricerItem is cleared. Errors are
        /// reported in ModelStatus and the method returns 0.
        /// </summary>
        public async Task<int> DeleteItem(Item item)
        {
            try
            {
                if (item == null) throw new ArgumentNullException("item");
                if (item.FirstLink != null)
                {
                    ModelStatus = "Delete Pricer item links " + item.ItemId;
                    bool deleted = await DeleteItemLinks(item.ItemId, true);
                    if (deleted) { ModelStatus = "Deleted links for " + item.ItemId; };
                }
                int requestId = await DataSource.PricerMan.Items.Delete(item.ItemId);
                if (requestId == 0) { throw new Exception("FAIL: Delete Pricer item " + item.ItemId); }
                item.DeletedFromWeb = true;
                item.NeedsWebUpdate = false;
                item.UpdatedToWebAt = DateTime.Now;
                ModelStatus = "Deleted " + item.ItemId + ". Updating CP";
                await AddUpdateItemInCashierPRO(item);
                ModelStatus = "Deleted Pricer item " + item.ItemId;
                PricerItem = null;
                return requestId;
            }
            catch (Exception e)
            {
                ModelStatus = e.Message;
            }
            return 0;
        }
        /// <summary>
        /// A positive request id is success. With updateMemoryObjects the current PricerItem loses
        /// its links and PricerLabel is cleared, whether or not itemId is PricerItem's id.
        /// </summary>
        public async Task<bool> DeleteItemLinks(string itemId, bool updateMemoryObjects)
        {
            int reqTaskId = await DataSource.PricerMan.Items.DeleteSubLinks(itemId);
            if (reqTaskId > 0)
            {
                if (updateMemoryObjects)
                {
                    if (PricerItem != null && PricerItem.FirstLink != null)
                    {
                        PricerItem.LastAction = "Deleted all links";
                        PricerItem.Links = null;
                    }
                    PricerLabel = null;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns whatever the backend lookup yields and reports in ModelStatus whether it was
        /// null.
        /// </summary>
        public async Task<Label> GetLabel(string id, string projection = "L")
        {
            ModelStatus = "Get Pricer label " + id;
            Label label = await DataSource.PricerMan.Labels.Get(id, projection);
            if (label != null) { ModelStatus = "Found Pricer label " + id; } else { ModelStatus = "Did not find Pricer label " + id; }
            return label;
        }

        /// <summary>
        /// Turns a null factory result into an exception, so callers such as PricerItemMismatch
        /// receive a built item or an exception.
        /// </summary>
        public Item CreatePricerItemFromInventoryItem(InventoryItemPlus invItem)
        {
            if (invItem == null) throw new ArgumentNullException("invItem");

            Item item = DataSource.PricerMan.CreatePricerItemFromInventoryItem(invItem);
            return item ?? throw new Exception("Cannot create a new Pricer item from Inventory Item " + invItem.ItemNumber);
        }
        /// <summary>
        /// Rebuilds the backend item from the current inventory data and compares it with
        /// PricerItem through Equals; when they differ, the current Links are copied onto the new
        /// object before AddUpdateItem pushes it.
        /// </summary>
        public async Task<bool> UpdateItemFromInventoryItem()
        {
            try
            {
                Item newItem = DataSource.PricerMan.CreatePricerItemFromInventoryItem(inventoryItem);
                if (pricerItem.Equals(newItem))
                {
                    ModelStatus = "No updates from CP required.";
                    return true;
                }
                newItem.Links = PricerItem.Links;
                await AddUpdateItem(newItem);
            }
            catch (Exception e)
            {
                ModelStatus = "Error:" + e.Message;
            }
            return false;
        }

        /// <summary>
        /// Each flash setter notifies on every assignment so bound controls show the preset last
        /// applied.
        /// </summary>
        public string LabelFlashColor
        { get { return labelFlashColor; } set { labelFlashColor = value; OnPropertyChanged("LabelFlashColor"); } }
        public int LabelFlashDuration
        { get { return labelFlashDuration; } set { labelFlashDuration = value; OnPropertyChanged("LabelFlashDuration"); } }
        public int LabelFlashType
        { get { return labelFlashType; } set { labelFlashType = value; OnPropertyChanged("LabelFlashType"); } }

        /// <summary>
        /// Each preset stores its color, type and duration in the properties before flashing, so a
        /// later plain FlashLabel reuses the last preset's values.
        /// </summary>
        public async Task<bool> FlashLabel1()
        {
            LabelFlashColor = "#00ff00";
            LabelFlashType = 10;
            LabelFlashDuration = 30;
            return await FlashLabel();
        }
        public async Task<bool> FlashLabel2()
        {
            LabelFlashColor = "#ff0000";
            LabelFlashType = 30;
            LabelFlashDuration = 4;
            return await FlashLabel();
        }
        public async Task<bool> FlashLabel3()
        {
            LabelFlashColor = "#0000ff";
            LabelFlashType = 50;
            LabelFlashDuration = 8;
            return await FlashLabel();
        }
        /// <summary>
        /// A missing label is reported through ModelStatus and returns false rather than throwing.
        /// </summary>
        public async Task<bool> FlashLabel()
        {
            try
            {
                if (PricerLabel == null) { throw new Exception("Pricer Label is null."); }
                ModelStatus = "Flash Label " + PricerLabel.Barcode;
                // The request always asks for a real-time flash and takes color, duration and type
                // from the current properties.
                FlashParams p = new FlashParams();
                p.Color = LabelFlashColor;
                p.RealTime = true;
                p.Duration = LabelFlashDuration;
                p.FlashType = LabelFlashType;
                bool success = await DataSource.PricerMan.FlashLabel(PricerLabel.Barcode, p);
                if (success)
                { ModelStatus = "Flashed Label " + PricerLabel.Barcode + "."; }
                else
                { ModelStatus = "FAIL: Flash Label " + PricerLabel.Barcode + "."; }
                return success;
            }
            catch (Exception e)
            {
                ModelStatus = "Flash failed:" + e.Message;
                DataStatus = e.Message;
            }
            return false;
        }
    }
}
