/*
 * Drives the buy guide through AppSession: each test signs in, opens the buy guide on the phone,
 * and checks what it shows or uploads against the back office's store, which is read under its
 * lock.
 */
using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>The buy guide (download in lots, browse, order in buy-guide mode, upload).</summary>
    public class BuyGuideTests
    {
        static AppSession OpenBuyGuide()
        {
            var app = AppSession.SignedIn();
            app.Run("tap Settings", "tap Buy Guide");
            app.Expect("HH Store# 1");
            app.Run("tap Refresh");
            // The tests go on only once Refresh reports 2 lots, so each one starts from the same
            // lot list.
            app.Expect("2 lots.");
            return app;
        }

        [Fact]
        public void DownloadFetchesEveryServerLineAndTheListPagesThem()
        {
            using var app = OpenBuyGuide();
            List<string> server;
            // The server's item numbers are copied under the store lock and in the store's order,
            // so later asserts can index them.
            lock (app.BackOffice.Store) server = app.BackOffice.Store.BuyGuide.Select(b => b.ItemNumber).ToList();
            app.Run("tap Download");
            app.Expect($"Downloaded {server.Count} buy guide items", 120);
            app.Run("tap Refresh");
            string firstPage = app.Expect($"{server.Count} local items");
            Assert.Contains($"- {server[0]} |", firstPage);

            // Lot 2 must show server[100] but not server[0], which the first page shows, so this
            // checks that the list is paged.
            string secondPage = app.Run("type LotEntry 2");
            Assert.Contains($"- {server[100]} |", secondPage);
            Assert.DoesNotContain($"- {server[0]} |", secondPage);
            Assert.Contains($"Item#: {server[100]}", app.Run($"tap {server[100]}"));
            app.Run("tap OK", "tap Delete All", "answer Yes");
            app.Expect("0 local items");
        }

        [Fact]
        public void BuyGuideOrderLinesAreUploaded()
        {
            using var app = OpenBuyGuide();
            app.Run("tap Download");
            app.Expect("Downloaded 501 buy guide items", 120);
            app.Run("tap Edit PO");
            app.Expect("Choose An Order");
            app.Run("tap Edit PO");
            app.Expect("Local Promo '9300'");
            app.Run("tap SKU #", "type SearchEntry 1000013");
            app.Expect("Item#: 1000013");
            app.Run("tap Accept");
            app.Expect("Added 1000013");
            app.Run("tap 1000013", "type _quantityEntry 4", "tap Upload");
            // The upload is checked on the server: the order line keeps the promo chosen in Edit
            // PO, the typed quantity 4, and the item's cost and description.
            app.ExpectServer(s => s.Orders.Any(o => o.SKUNum == "1000013" && o.Promoid == "9300" && o.QtyOrder == 4
                && o.Cost1 == 8.75 && o.Description1 == "CLAW HAMMER 16OZ"));
        }
    }
}
