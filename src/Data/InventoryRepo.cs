/*
 * Reads and writes InventoryItemPlus rows in the local SQLite database, finding items by item
 * number and choosing between insert and update accordingly.
 */
using LanvaTix.Models;
namespace LanvaTix.Data
{
    public class InventoryRepo : BaseRepo
    {
        private Repository<InventoryItemPlus>? _invRepo;

        public async Task<int> GetCount()
        {
            return await invRepo.AsQueryable().CountAsync();
        }

        /// <summary>
        /// Matches ItemNumber ignoring case and returns the first hit, or null when nothing
        /// matches.
        /// </summary>
        public async Task<InventoryItemPlus?>? GetInventoryItem(string itemNumber)
        {
            var InvList = await invRepo.Get<InventoryItemPlus>(
             f => f.ItemNumber.Equals(itemNumber, StringComparison.OrdinalIgnoreCase), null);
            if (InvList?.Count > 0) { return InvList[0]; }
            return null;
        }

        /// <summary>
        /// Looks the item up by ItemNumber first. If it is absent the item is inserted; otherwise
        /// the passed item itself goes to Update, which sqlite-net matches by primary key, not by
        /// ItemNumber. Returns the affected row count.
        /// </summary>
        public async Task<int> AddOrUpdateInventoryItem(InventoryItemPlus item)
        {
            var invItem = await GetInventoryItem(item.ItemNumber);
            if (invItem == null)
            { return await AddInventoryItem(item); }
            else { return await UpdateInventoryItem(item); }
        }

        public async Task<int> AddInventoryItem(InventoryItemPlus item)
        {
            return await invRepo.Insert(item);
        }

        public async Task<int> UpdateInventoryItem(InventoryItemPlus item)
        {
            return await invRepo.Update(item);
        }

        private Repository<InventoryItemPlus> invRepo
        {
            get
            {
                _invRepo ??= new Repository<InventoryItemPlus>(connection);
                return _invRepo;
            }
        }
    }
}
