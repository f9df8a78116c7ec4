// Stand-in replacement of the store's back-office server: item look-up and edits, barcodes, sales
// history and item photos.
using LanvaTix.Models;

namespace LanvaTix.BackOffice
{
    public partial class BackOfficeServer
    {
        // Parms: search text (item number or barcode), "True", store id, create from catalog,
        // calculate sales. An empty reply means not found.
        List<object> InventoryItemBySearch(ClientDTO r)
        {
            var item = Store.FindItem(P(r, 0));
            return item == null ? None() : One(item);
        }

        // The payload is the InventoryPair from Live Inventory: its current item is saved and the
        // stock change recorded with the adjustment reason.
        List<object> UpdateItemAndAudit(ClientDTO r)
        {
            var pair = Payload<InventoryPair>(r);
            var edited = pair.CurrentItem ?? throw new Exception("UpdateItemAndAudit: no current item.");
            var item = Store.Item(edited.ItemNumber) ?? throw No($"Item '{edited.ItemNumber}' not found.");
            Store.Audits.Add(new InventoryAudit
            {
                Time = DateTime.Now,
                ItemNumber = item.ItemNumber,
                Employee = pair.Employee,
                ReasonCode = pair.ReasonCode,
                Reason = pair.AdjustmentReasonDescription,
                OldQuantity = item.QuantityOnHand,
                NewQuantity = edited.QuantityOnHand,
            });
            item.QuantityOnHand = edited.QuantityOnHand;
            item.Minimum = edited.Minimum;
            item.Maximum = edited.Maximum;
            item.RetailLocationCode = edited.RetailLocationCode ?? "";
            item.SeasonCode = edited.SeasonCode ?? "";
            item.Price = edited.Price;
            item.DiscontinuedInStore = edited.DiscontinuedInStore;
            item.ELabelBarcode = edited.ELabelBarcode ?? "";
            item.LastCountedDateTime = edited.LastCountedDateTime;
            return One(true);
        }

        // Parms: item number, barcode, code type, "True" when the barcode may move from another item.
        List<object> AddBarcodeToItemNumber(ClientDTO r)
        {
            var item = Store.Item(P(r, 0)) ?? throw No($"Item '{P(r, 0)}' not found.");
            string code = P(r, 1).Trim();
            var owner = Store.Items.FirstOrDefault(i => i.Barcodes.Any(b => b.Data == code));
            if (owner == item) return One(true);
            if (owner != null)
            {
                if (P(r, 3) != "True") throw No($"'{code}' already belongs to '{owner.ItemNumber}'.");
                owner.Barcodes.RemoveAll(b => b.Data == code);
            }
            item.Barcodes.Add(new Barcode(item, code, P(r, 2)));
            return One(true);
        }

        // Parms: item number, "3". Answers the item's yearly sales rows as plain Itemsls, which
        // the app wraps in ItemslsPlus.
        List<object> SalesHistory(ClientDTO r) =>
            Many(Store.SalesHistory.Where(s => BackOfficeStore.Same(s.SKUNum, P(r, 0))).OrderByDescending(s => s.Salesyr));

        // Parms: item number.
        List<object> ImagesbyItemNumber(ClientDTO r) =>
            Many(Store.Images.Where(i => BackOfficeStore.Same(i.ItemNumber, P(r, 0))).OrderBy(i => i.Priority));

        List<object> SaveInventoryImage(ClientDTO r)
        {
            var image = Payload<InventoryImage>(r);
            if (Store.Item(image.ItemNumber) == null) throw No($"Item '{image.ItemNumber}' not found.");
            Store.Images.RemoveAll(i => i.ImageID == image.ImageID);
            Store.Images.Add(image);
            return One(true);
        }

        List<object> DeleteInventoryImage(ClientDTO r)
        {
            var image = Payload<InventoryImage>(r);
            if (Store.Images.RemoveAll(i => i.ImageID == image.ImageID) == 0) throw No($"Image {image.ImageID} not found.");
            return One(true);
        }
    }
}
