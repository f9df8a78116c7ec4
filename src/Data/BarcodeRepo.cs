/*
 * Looks up and stores Barcode rows in the local SQLite database through a Repository<Barcode> that
 * is created on first use and runs on the connection inherited from BaseRepo.
 */
using LanvaTix.Models;
namespace LanvaTix.Data
{
    public class BarcodeRepo : BaseRepo
    {
        private Repository<Barcode>? _bcRepo;
        public async Task<int> GetCount()
        {
            return await bcRepo.GetCount();
        }
        /// <summary>
        /// Returns the first row whose Data matches searchString ignoring case, or null when none
        /// does.
        /// </summary>
        public async Task<Barcode?> GetBarcode(string searchString)
        {
            var bcList = await bcRepo.Get<InventoryItemPlus>(
              f => f.Data.Equals(searchString, StringComparison.OrdinalIgnoreCase), null);
            if (bcList.Count > 0) { return bcList[0]; }
            return null;
        }
        public async Task<int> AddBarcode(Barcode item)
        {
            return await bcRepo.Insert(item);
        }
        private Repository<Barcode> bcRepo
        {
            get
            {
                _bcRepo ??= new Repository<Barcode>(connection);
                return _bcRepo;
            }
        }
    }
}
