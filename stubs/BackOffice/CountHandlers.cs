// Stand-in replacement of the store's back-office server: stock counts (batch counts of type R and
// the full count, type F).
using LanvaTix.Models;

namespace LanvaTix.BackOffice
{
    public partial class BackOfficeServer
    {
        const string NotCounted = "Item Not Counted.";

        // Parms: status (C, U or F), "True" for stats, count id or "" for all.
        List<object> CountHeaders(ClientDTO r)
        {
            var counts = Store.Counts.Where(c => c.StatusType == P(r, 0) && (P(r, 2) == "" || c.CountId == P(r, 2))).ToList();
            if (bool.TryParse(P(r, 1), out bool stats) && stats)
                foreach (var count in counts)
                {
                    // A full count covers every item in the store; other counts their own lines.
                    var lines = Store.LinesOf(count.CountId);
                    count.ItemCount = count.CountTy == "F" ? Store.Items.Count : lines.Count;
                    count.ItemsNotCountedCount = count.ItemCount - lines.Count(Counted);
                    count.Numitems = count.ItemCount;
                }
            return Many(counts);
        }

        // Parms: count id, new status.
        List<object> ChangeCountStatus(ClientDTO r)
        {
            var count = Store.Count(P(r, 0)) ?? throw No($"Count '{P(r, 0)}' not found.");
            count.StatusType = P(r, 1);
            count.UpdateDateTime = DateTime.Now;
            return One(true);
        }

        // Parms: count id. A full count has a line for every store item, as CountHeaders counts it.
        List<object> CountItems(ClientDTO r)
        {
            var count = Store.Count(P(r, 0)) ?? throw new Exception($"Count '{P(r, 0)}' not found.");
            if (count.CountTy == "F")
                foreach (var item in Store.Items)
                    if (!Store.LinesOf(count.CountId).Any(l => BackOfficeStore.Same(l.ItemNumber, item.ItemNumber)))
                        NewFullCountLine(count, item);
            return Many(Store.LinesOf(count.CountId).Select(WithBarcodes));
        }

        // Parms: count id, search text (item number or barcode). A full count takes in any store
        // item on its first look-up; an empty reply means not found.
        List<object> CountItem(ClientDTO r)
        {
            var count = Store.Count(P(r, 0)) ?? throw new Exception($"Count '{P(r, 0)}' not found.");
            var lines = Store.LinesOf(count.CountId);
            var item = Store.FindItem(P(r, 1));
            var line = lines.FirstOrDefault(l => BackOfficeStore.Same(l.ItemNumber, P(r, 1)))
                       ?? (item == null ? null : lines.FirstOrDefault(l => BackOfficeStore.Same(l.ItemNumber, item.ItemNumber)));
            if (line == null && item != null && count.CountTy == "F") line = NewFullCountLine(count, item);
            return line == null ? None() : One(WithBarcodes(line));
        }

        /// <summary>Adds the full count's line for an item, uncounted, and returns it.</summary>
        CountDetailPlus NewFullCountLine(CountHeaderPlus count, InventoryItemPlus item)
        {
            var line = new CountDetailPlus
            {
                CountId = count.CountId,
                Seqno = Store.LinesOf(count.CountId).Select(l => l.Seqno).DefaultIfEmpty().Max() + 1,
                ItemNumber = item.ItemNumber,
                Description = item.Description1,
                Description2 = item.Description2,
                InvType = item.Invtype,
                CurrOnHand = item.QuantityOnHand, NewOnHand = item.QuantityOnHand,
                CurrMin = item.Minimum, NewMin = item.Minimum,
                CurrMax = item.Maximum, NewMax = item.Maximum,
                CurrRLoc = item.RetailLocationCode, NewRLoc = item.RetailLocationCode,
                RetailPrice = item.Price,
                StatusTy = "C",
                ExceptMsg = NotCounted,
                CreateDateTime = DateTime.Now,
                UpdateDateTime = DateTime.Now,
            };
            line.ResetEdits();
            Store.CountLines.Add(line);
            return line;
        }

        // The payload is the saved count line; it replaces the stored one or joins the count.
        List<object> AddOrUpdateCountItem(ClientDTO r)
        {
            var line = Payload<CountDetailPlus>(r);
            if (Store.Count(line.CountId) == null) throw No($"Count '{line.CountId}' not found.");
            int at = Store.CountLines.FindIndex(l => l.CountId == line.CountId && BackOfficeStore.Same(l.ItemNumber, line.ItemNumber));
            if (at >= 0) Store.CountLines[at] = line;
            else
            {
                if (line.Seqno == 0) line.Seqno = Store.LinesOf(line.CountId).Select(l => l.Seqno).DefaultIfEmpty().Max() + 1;
                Store.CountLines.Add(line);
            }
            return One(true);
        }

        // Parms: count id. Posts the updated lines to the items as the count's flags allow, and
        // finalizes the count.
        List<object> UpdateCPCount(ClientDTO r)
        {
            var count = Store.Count(P(r, 0)) ?? throw No($"Count '{P(r, 0)}' not found.");
            foreach (var line in Store.LinesOf(count.CountId).Where(Counted))
            {
                var item = Store.Item(line.ItemNumber);
                if (item == null) continue;
                if (count.UpdOnHandFl)
                {
                    item.QuantityOnHand = line.NewOnHand;
                    item.LastCountedDateTime = line.UpdateDateTime;
                }
                if (count.UpdMinMaxFl) { item.Minimum = line.NewMin; item.Maximum = line.NewMax; }
                if (count.UpdRetlocFl) item.RetailLocationCode = line.NewRLoc ?? "";
                if (count.UpdSeasonFl && !string.IsNullOrEmpty(count.NewSeason)) item.SeasonCode = count.NewSeason;
            }
            count.StatusType = "F";
            count.FinalizeDateTime = DateTime.Now;
            return One(true);
        }

        /// <summary>A line is counted once updated (the full count marks it U) or scanned (the batch
        /// count clears its "Item Not Counted." exception).</summary>
        static bool Counted(CountDetailPlus line) => line.StatusTy == "U" || line.ExceptMsg != NotCounted;

        /// <summary>The app maps scans to count lines through the lines' barcodes.</summary>
        CountDetailPlus WithBarcodes(CountDetailPlus line)
        {
            var item = Store.Item(line.ItemNumber);
            if (item != null) line.BarcodeStrings = item.Barcodes.Select(b => b.Data).ToList();
            return line;
        }
    }
}
