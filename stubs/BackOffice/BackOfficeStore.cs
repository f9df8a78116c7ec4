// Stand-in replacement of the store's back-office server: the store's data, read from store.xml
// with XmlSerializer in the shape of the app's own model classes, and changed in memory by the
// requests the app sends.
using System.Xml.Serialization;
using LanvaTix.Models;
using LanvaTix.Models.Pricer;

namespace LanvaTix.BackOffice
{
    [XmlRoot("Store")]
    public class BackOfficeStore
    {
        public StoreInfo Info { get; set; }
        public PricerWebSettings PricerSettings { get; set; }
        public List<Employee> Employees { get; set; } = new();
        public List<InventoryItemPlus> Items { get; set; } = new();
        public List<InventoryImage> Images { get; set; } = new();
        public List<RetailLocation> RetailLocations { get; set; } = new();
        public List<Season> Seasons { get; set; } = new();
        public List<AdjustmentReason> AdjustmentReasons { get; set; } = new();
        public List<VendorSummary> Vendors { get; set; } = new();
        /// <summary>Order lines of every status; a purchase order is the lines sharing a key.</summary>
        public List<Order> Orders { get; set; } = new();
        /// <summary>Receiving rows: PONo holds the order group, PalmID the handheld session.</summary>
        public List<PalmItem> PalmItems { get; set; } = new();
        public List<CountHeaderPlus> Counts { get; set; } = new();
        public List<CountDetailPlus> CountLines { get; set; } = new();
        public List<Itemsls> SalesHistory { get; set; } = new();
        public List<BuyGuideLine> BuyGuide { get; set; } = new();

        /// <summary>Stock adjustments recorded by UpdateItemAndAudit; not part of store.xml.</summary>
        [XmlIgnore]
        public List<InventoryAudit> Audits { get; } = new();

        public static string DefaultPath => Path.Combine(AppContext.BaseDirectory, "store.xml");

        public static BackOfficeStore Load(string path)
        {
            using var file = File.OpenRead(path);
            var store = (BackOfficeStore)new XmlSerializer(typeof(BackOfficeStore)).Deserialize(file);
            // The app trims and tests these without null checks.
            foreach (var item in store.Items)
            {
                item.Barcodes ??= new List<Barcode>();
                item.Description2 ??= "";
                item.Classification ??= "";
            }
            // A saved count line carries its edit copy equal to its saved values, as the app expects.
            foreach (var line in store.CountLines)
                line.ResetEdits();
            return store;
        }

        public InventoryItemPlus Item(string itemNumber) =>
            Items.FirstOrDefault(i => Same(i.ItemNumber, itemNumber));

        /// <summary>An item by its item number, else by one of its barcodes.</summary>
        public InventoryItemPlus FindItem(string search) =>
            Item(search) ?? Items.FirstOrDefault(i => i.Barcodes.Any(b => b.Data == search?.Trim()));

        public CountHeaderPlus Count(string countId) => Counts.FirstOrDefault(c => c.CountId == countId);

        public List<CountDetailPlus> LinesOf(string countId) =>
            CountLines.Where(l => l.CountId == countId).OrderBy(l => l.Seqno).ToList();

        public static bool Same(string a, string b) =>
            string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        public static bool SameGuid(string a, string b) =>
            Guid.TryParse(a, out var x) && Guid.TryParse(b, out var y) ? x == y : Same(a, b);
    }

    /// <summary>One stock change saved from Live Inventory.</summary>
    public class InventoryAudit
    {
        public DateTime Time { get; set; }
        public string ItemNumber { get; set; }
        public string Employee { get; set; }
        public string ReasonCode { get; set; }
        public string Reason { get; set; }
        public double OldQuantity { get; set; }
        public double NewQuantity { get; set; }
    }
}
