/*
 * Combines an inventory repository and a barcode repository, each with its own connection, so a
 * search string can be resolved through a barcode before an item-number lookup.
 */
using LanvaTix.Models;
namespace LanvaTix.Data
{
    public class RepoTest
    {
        private InventoryRepo IR = new InventoryRepo();
        private BarcodeRepo BR = new BarcodeRepo();

        public async Task<int> AddBarcode(Barcode item)
        {
            return await BR.AddBarcode(item);
        }

        public async Task<int> BarcodeRecordCount()
        {
            return await BR.GetCount();
        }

        public async Task<int> AddOrUpdateInventoryItem(InventoryItemPlus item)
        {
            return await IR.AddOrUpdateInventoryItem(item);
        }

        public async Task<int> InventoryRecordCount()
        {
            return await IR.GetCount();
        }
        public async Task<string> ItemNumberFromBarcode(string searchString)
        {
            var bc= await BR.GetBarcode(searchString);
            if (bc != null) {return bc.ItemNumber; }
            return "";
        }

        /// <summary>
        /// Example: if a barcode with Data "0123" points to item "A1", searching "0123" returns
        /// item A1. With no such barcode, "0123" itself is tried as the item number, and null comes
        /// back if neither matches.
        /// </summary>
        public async Task<InventoryItemPlus?> GetInventoryItemSearch(string searchString)
        {
            // first check for matching barcode
            string itemNumber = await ItemNumberFromBarcode(searchString);
            if (string.IsNullOrEmpty(itemNumber)) { itemNumber = searchString; }
            return await IR.GetInventoryItem(itemNumber);
        }

    }

}
