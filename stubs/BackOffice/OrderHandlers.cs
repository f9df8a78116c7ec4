// Stand-in replacement of the store's back-office server: purchase orders (status Entered) and
// receiving (status Updated, worked through palm items per handheld session). Order status travels
// as its int value.
using System.Collections.ObjectModel;
using LanvaTix.Models;

namespace LanvaTix.BackOffice
{
    public partial class BackOfficeServer
    {
        // Parms: status. The vendors that have order lines in that status.
        List<object> VendorSummariesOrdStatus(ClientDTO r)
        {
            int status = Int(r, 0);
            return Many(Store.Vendors.Where(v => LinesFor(status, v.VendorGuid).Count > 0));
        }

        // Parms: status, vendor guid. One summary per order key (PO number when Entered, group id
        // when Updated, as Order.ParentKeyValue gives it).
        List<object> OrderSummaries(ClientDTO r)
        {
            int status = Int(r, 0);
            return Many(LinesFor(status, P(r, 1)).GroupBy(o => o.ParentKeyValue ?? "").Select(g =>
            {
                var first = g.First();
                return new OrderSummary
                {
                    VendorGuid = Guid.Parse(P(r, 1)),
                    VendorID = first.VendorID,
                    VendorName = first.VendorName,
                    GroupID = first.Groupid ?? "",
                    PONo = first.Pono ?? "",
                    OrderNo = first.Orderno.ToString(),
                    OrderDate = g.Min(o => o.Orderdt),
                    ReceivedDate = g.Max(o => o.Recvddt),
                    NumberOfLines = g.Count(),
                    TotalCost = Math.Round(g.Sum(o => o.QtyOrder * o.Cost1), 2),
                    TotalRetail = Math.Round(g.Sum(o => o.QtyOrder * o.Price), 2),
                    StatusType = (OrderStatusType)status,
                    PalmIDs = new ObservableCollection<string>(Store.PalmItems
                        .Where(p => p.PONo == first.Groupid && !string.IsNullOrEmpty(p.PONo))
                        .Select(p => p.PalmID.ToString()).Distinct()),
                };
            }));
        }

        // Parms: status, vendor guid, order key, then three "True" include flags.
        List<object> Orders(ClientDTO r) =>
            Many(LinesFor(Int(r, 0), P(r, 1)).Where(o => (o.ParentKeyValue ?? "") == P(r, 2)).OrderBy(o => o.Lineno).Select(Joined));

        // Parms: status, order key (PO number), vendor guid, item number or barcode, quantity,
        // promo id. A new line for the app to fill in and add; nothing is stored.
        List<object> CreateProposedOrderLine(ClientDTO r)
        {
            var item = Store.FindItem(P(r, 3)) ?? throw new Exception($"Item '{P(r, 3)}' not found.");
            var vendor = Store.Vendors.FirstOrDefault(v => BackOfficeStore.SameGuid(v.VendorGuid, P(r, 2)));
            var line = new Order
            {
                Statusty = Int(r, 0),
                Pono = P(r, 1),
                VguidString = P(r, 2),
                VendorID = vendor?.VendorID ?? "",
                VendorName = vendor?.VendorName ?? "",
                Supplier = vendor?.VendorID ?? "",
                SKUNum = item.ItemNumber,
                Description1 = item.Description1,
                Description2 = item.Description2,
                Suppitem = item.VendorCode ?? "",
                CostsSemiColon = item.CostsSemiColon,
                Avgcost = item.AverageCost,
                Price = item.Price,
                BuyUnit = item.Unit ?? "",
                StockUnit = item.Unit ?? "",
                BuyConv = 1,
                PackQty = (int)item.PackQty,
                Weight = item.Weight,
                Promoid = P(r, 5),
                Orderdt = DateTime.Now,
            };
            line.QtyOrder = Number(r, 4);
            return One(Joined(line));
        }

        // The payload is a new order line; it gets the next order id.
        List<object> AddOrder(ClientDTO r) => One(Joined(Add(Payload<Order>(r))));

        // The payload replaces the stored line with its order id. A line sent with order id 0 (the
        // buy-guide upload sends every line so) replaces the line with the same vendor, key, item
        // and promo, the app's own line identity, or else is added.
        List<object> UpdateOrder(ClientDTO r)
        {
            var line = Payload<Order>(r);
            int at = line.OrderId != 0
                ? Store.Orders.FindIndex(o => o.OrderId == line.OrderId)
                : Store.Orders.FindIndex(o => o.Statusty == line.Statusty && BackOfficeStore.SameGuid(o.VguidString, line.VguidString)
                    && o.ParentKeyValue == line.ParentKeyValue && BackOfficeStore.Same(o.SKUNum, line.SKUNum) && (o.Promoid ?? "") == (line.Promoid ?? ""));
            if (at < 0) Add(line);
            else
            {
                line.OrderId = Store.Orders[at].OrderId;
                Store.Orders[at] = line;
            }
            return One(Joined(line));
        }

        // Parms: order id, line description.
        List<object> DeleteOrderLine(ClientDTO r)
        {
            int id = Int(r, 0);
            if (Store.Orders.RemoveAll(o => o.OrderId == id) == 0) throw No($"Order line {P(r, 0)} not found.");
            return One(true);
        }

        // Parms: order group, vendor guid, palm id. The session's rows; the session gets one row
        // per item of the group's lines that it has no row for yet (quantities summed, promo ids
        // and special orders listed), so rows a handheld pushed before are kept.
        List<object> PalmItemsGroup(ClientDTO r)
        {
            string group = P(r, 0);
            int palm = Int(r, 2);
            var rows = Store.PalmItems.Where(p => p.PONo == group && p.PalmID == palm).ToList();
            var added = Store.Orders.Where(o => o.Statusty == (int)OrderStatusType.Updated && o.Groupid == group
                    && !rows.Any(p => BackOfficeStore.Same(p.ItemNumber, o.SKUNum)))
                .GroupBy(o => o.SKUNum).Select(g => new PalmItem
                {
                    PalmID = palm,
                    PONo = group,
                    ItemNumber = g.Key,
                    Description1 = g.First().Description1,
                    Description2 = g.First().Description2,
                    OrderQty = g.Sum(o => o.QtyOrder),
                    Price = g.First().Price,
                    PromoID = string.Join(",", g.Select(o => o.Promoid).Where(p => !string.IsNullOrEmpty(p)).Distinct()),
                    SpecialOrderStrings = g.Select(o => o.Layordid).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList(),
                    BarcodeStrings = Store.Item(g.Key)?.Barcodes.Select(b => b.Data).ToList() ?? new List<string>(),
                    Flags = "NNNNNNNN",
                    Status = "",
                }).ToList();
            Store.PalmItems.AddRange(added);
            rows.AddRange(added);
            return Many(rows);
        }

        // Parms: order group, palm id, item number.
        List<object> GetPalmItem(ClientDTO r)
        {
            int palm = Int(r, 1);
            var row = Store.PalmItems.FirstOrDefault(p => p.PONo == P(r, 0) && p.PalmID == palm && BackOfficeStore.Same(p.ItemNumber, P(r, 2)));
            return row == null ? None() : One(row);
        }

        // The payload replaces the session's row for its item, or joins the session.
        List<object> AddUpdatePalmItem(ClientDTO r)
        {
            var row = Payload<PalmItem>(r);
            int at = Store.PalmItems.FindIndex(p => p.PONo == row.PONo && p.PalmID == row.PalmID && BackOfficeStore.Same(p.ItemNumber, row.ItemNumber));
            if (at >= 0) Store.PalmItems[at] = row;
            else Store.PalmItems.Add(row);
            return One(true);
        }

        // Parms: order group, vendor guid, vendor id, palm id. The session's received quantities
        // go onto the group's lines (in line order, up to each line's ordered quantity, the rest on
        // the last); an item not on the order becomes a new line.
        List<object> UpdateCPReceive(ClientDTO r)
        {
            string group = P(r, 0);
            int palm = Int(r, 3);
            var rows = Store.PalmItems.Where(p => p.PONo == group && p.PalmID == palm).ToList();
            if (rows.Count == 0) throw No($"No receiving items for group {group}, session {P(r, 3)}.");
            var groupLines = Store.Orders.Where(o => o.Statusty == (int)OrderStatusType.Updated && o.Groupid == group).ToList();
            foreach (var row in rows)
            {
                var lines = groupLines.Where(o => BackOfficeStore.Same(o.SKUNum, row.ItemNumber)).OrderBy(o => o.Lineno).ToList();
                if (lines.Count == 0)
                {
                    var item = Store.Item(row.ItemNumber);
                    var first = groupLines.FirstOrDefault();
                    lines.Add(Add(new Order
                    {
                        Statusty = (int)OrderStatusType.Updated,
                        Groupid = group,
                        Pono = first?.Pono ?? "",
                        VguidString = P(r, 1),
                        VendorID = P(r, 2),
                        VendorName = first?.VendorName ?? "",
                        SKUNum = row.ItemNumber,
                        Description1 = row.Description1,
                        Description2 = row.Description2,
                        CostsSemiColon = item?.CostsSemiColon ?? "0;0;0",
                        Price = item?.Price ?? row.Price,
                        Orderdt = DateTime.Now,
                    }));
                }
                double left = row.Qty;
                for (int i = 0; i < lines.Count; i++)
                {
                    double take = i == lines.Count - 1 ? left : Math.Min(left, lines[i].QtyOrder);
                    lines[i].QtyRecvd = take;
                    lines[i].Recvddt = DateTime.Now;
                    lines[i].RecEmpId = r.EmployeeId;
                    left -= take;
                }
            }
            return One(true);
        }

        List<Order> LinesFor(int status, string vendorGuid) =>
            Store.Orders.Where(o => o.Statusty == status && BackOfficeStore.SameGuid(o.VguidString, vendorGuid)).ToList();

        /// <summary>Stores a new line with the next order id and line number.</summary>
        Order Add(Order line)
        {
            line.OrderId = Store.Orders.Select(o => o.OrderId).DefaultIfEmpty().Max() + 1;
            if (line.Lineno == 0)
                line.Lineno = Store.Orders.Where(o => o.ParentKeyValue == line.ParentKeyValue && BackOfficeStore.SameGuid(o.VguidString, line.VguidString))
                    .Select(o => o.Lineno).DefaultIfEmpty().Max() + 1;
            if (line.Orderdt == DateTime.MinValue) line.Orderdt = DateTime.Now;
            Store.Orders.Add(line);
            return line;
        }

        /// <summary>Fills a line's item-side facts from the item: stock, location, discontinued
        /// flags, barcodes, and the quantity on the store's other open orders.</summary>
        Order Joined(Order line)
        {
            var item = Store.Item(line.SKUNum);
            if (item == null) return line;
            line.QtyOnHand = item.QuantityOnHand;
            line.RetailLocation = item.RetailLocationCode;
            line.InvType = item.Invtype;
            line.DiscontinuedByStore = item.DiscontinuedInStore;
            line.DiscontinuedByVendor = item.DiscontinuedByVendor;
            line.Barcodes = item.Barcodes.Select(b => b.Data).ToList();
            line.PrevQtyOnOrder = Store.Orders.Where(o => o != line && BackOfficeStore.Same(o.SKUNum, line.SKUNum)
                    && (o.Statusty == (int)OrderStatusType.Entered || o.Statusty == (int)OrderStatusType.Updated)
                    && (o.ParentKeyValue != line.ParentKeyValue || !BackOfficeStore.SameGuid(o.VguidString, line.VguidString)))
                .Sum(o => o.QtyOrder - o.QtyRecvd);
            return line;
        }
    }
}
