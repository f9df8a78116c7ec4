// Stand-in replacement of the store's back-office server: server discovery, store info, employees,
// pick lists, log uploads, Pricer settings and links, and the buy guide.
using System.Globalization;
using LanvaTix.Models;
using LanvaTix.Models.Pricer;

namespace LanvaTix.BackOffice
{
    public partial class BackOfficeServer
    {
        // NetworkFinder.ServerDevice splits this on '^': address, machine name, port.
        List<object> GetServerIP(ClientDTO r) => One($"127.0.0.1^{MachineName}^{Port}");

        List<object> StoreInfo(ClientDTO r) => One(Store.Info);

        List<object> GetPricerWebSettings(ClientDTO r) => One(Store.PricerSettings);

        List<object> EmployeeList(ClientDTO r) => Many(Store.Employees);

        List<object> RetailLocationList(ClientDTO r) => Many(Store.RetailLocations);

        List<object> SeasonList(ClientDTO r) => Many(Store.Seasons);

        List<object> AdjustmentReasonList(ClientDTO r) => Many(Store.AdjustmentReasons);

        // Parms: file name, length; the file's text is the payload. Kept in memory only.
        List<object> SendFile(ClientDTO r)
        {
            ReceivedFiles[P(r, 0)] = Payload<string>(r);
            Console.WriteLine($"SendFile: received {P(r, 0)} ({ReceivedFiles[P(r, 0)].Length} characters)");
            return One(true);
        }

        // The payload is the Pricer web item; its first link is the item's electronic label.
        List<object> AddUpdateELabelItem(ClientDTO r)
        {
            var web = Payload<Item>(r);
            var item = Store.Item(web.ItemId) ?? throw No($"Item '{web.ItemId}' not found.");
            item.ELabelBarcode = web.DeletedFromWeb ? "" : web.LinkedBarcode ?? "";
            return One(true);
        }

        // Parms: item number.
        List<object> DeleteELabelItem(ClientDTO r)
        {
            var item = Store.Item(P(r, 0)) ?? throw No($"Item '{P(r, 0)}' not found.");
            item.ELabelBarcode = "";
            return One(true);
        }

        // Parms: store number, lot size. Answers the number of lots.
        List<object> GetBuyGuideLotCount(ClientDTO r)
        {
            int size = Int(r, 1);
            if (size <= 0) throw new Exception($"Lot size must be greater than zero (got {size}).");
            return One((BuyGuideLines(P(r, 0)).Count + size - 1) / size);
        }

        // Parms: store number, lot number (1-based), lot size.
        List<object> GetBuyGuideLot(ClientDTO r)
        {
            int lot = (int)float.Parse(P(r, 1), CultureInfo.InvariantCulture), size = Int(r, 2);
            if (size <= 0) throw new Exception($"Lot size must be greater than zero (got {size}).");
            return Many(BuyGuideLines(P(r, 0)).Skip((lot - 1) * size).Take(size));
        }

        List<BuyGuideLine> BuyGuideLines(string storeNumber) =>
            Store.BuyGuide.Where(b => b.StoreNumber?.TrimStart('0') == storeNumber.TrimStart('0')).ToList();
    }
}
