/*
 * Keeps a one-entry in-memory list of InventoryItemPlus that both lookups read. The constructor
 * seeds the list with a built item, and UpdateItemAsync replaces the whole list with the item
 * passed in. Each lookup writes the search text into the stored entry's ItemNumber and returns
 * that entry, so every search returns the same object whatever text is passed.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanvaTix.Data
{
    class ItemMemoryDatabase
    {
        private List<LanvaTix.Models.InventoryItemPlus> items ;

        public ItemMemoryDatabase()
        {
            items = new List<LanvaTix.Models.InventoryItemPlus>();
            items.Add(FakeItem());
        }

        /// <summary>
        /// Builds an item with fixed values, sets its last sold and last counted times to offsets
        /// back from now, and gives it one barcode that refers back to the item.
        /// </summary>
        private LanvaTix.Models.InventoryItemPlus FakeItem() {
            LanvaTix.Models.InventoryItemPlus fakeItem = new LanvaTix.Models.InventoryItemPlus()
            {
                ItemNumber = "1010001",
                Description1 = "Item ABC Binford 3000",
                    Price = 99.99,
                Cost1 = 56.23,
                Classification = "10",
                Invtype = "Q",
                LastSoldDateTime = DateTime.Now.Subtract(new TimeSpan(3, 2, 4, 20)),
                LastCountedDateTime = DateTime.Now.Subtract(new TimeSpan(5, 1, 1, 10)),
                Qtyonorder = 3,
                QuantityOnHand = 12,
                Minimum = 6,
                Maximum = 20,
                Unit = "EA"
            };
            var barcodes = new List<LanvaTix.Models.Barcode>();
            barcodes.Add(new LanvaTix.Models.Barcode(fakeItem, "012345123450","B"));
            fakeItem.Barcodes = barcodes;
            return fakeItem;
        }

        public Task<int> UpdateItemAsync(LanvaTix.Models.InventoryItemPlus item)
        {
            items.Clear();
            items.Add(item);
            return Task.FromResult(1);
            
        }

        public Task<LanvaTix.Models.InventoryItemPlus> GetItemAsync(string searchtext)
        {
            // The write goes into the stored object, so callers still holding it from an earlier
            // lookup also see the new ItemNumber.
            var item = items[0];
            item.ItemNumber = searchtext;
            return Task.FromResult(items[0]);
        }

        public LanvaTix.Models.InventoryItemPlus GetItem(string searchtext)
        {
            var item = items[0];
            item.ItemNumber = searchtext;
            return items[0];
        }
    }
}
