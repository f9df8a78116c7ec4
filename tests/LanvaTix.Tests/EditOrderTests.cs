/*
 * Drives the purchase-order editor through scripted taps, scans and typed input, then reads the
 * back-office store to check what the server holds. Each test opens an order with OpenOrder, which
 * waits for the barcode handler to be enabled before any scan is sent. ServerLines takes the store
 * lock and reduces the entered lines of one PO to an item-to-quantity map, so assertions compare
 * whole orders at once. The tests cover adding, changing and deleting lines, the re-scan quantity
 * rule, discontinued-item substitutes and lines kept on the phone while offline.
 */
using LanvaTix.Models;
using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>Editing a purchase order (vendor, order, lines) against the back office.</summary>
    public class EditOrderTests
    {
        const string Acme = "ACME | Acme Hardware Supply", Gardn = "GARDN | Green Garden Wholesale";

        /// <summary>
        /// Ends on the barcode-enabled message, so a scan sent right after this call is handled by
        /// the order editor.
        /// </summary>
        static void OpenOrder(AppSession app, string vendor)
        {
            app.Run("tap Edit Order", $"tap {vendor}", "tap View Orders");
            app.Expect("Choose An Order");
            app.Run("tap Edit PO");
            app.Expect("RespondToBarcode is now Enabled");
        }

        /// <summary>The order's lines on the server, item number to quantity ordered.</summary>
        static Dictionary<string, double> ServerLines(AppSession app, string poNumber)
        {
            // Only lines in the Entered status count. ToDictionary throws ArgumentException if one
            // PO has two entered lines for the same item, so a duplicated line fails the test here
            // rather than being merged.
            lock (app.BackOffice.Store)
                return app.BackOffice.Store.Orders.Where(o => o.Statusty == (int)OrderStatusType.Entered && o.Pono == poNumber)
                    .ToDictionary(o => o.SKUNum, o => o.QtyOrder);
        }

        [Fact]
        public void AddedChangedAndDeletedLinesAreHeldByTheServer()
        {
            using var app = AppSession.SignedIn();
            OpenOrder(app, Acme);
            app.Run("scan 062045100985");
            app.Expect("Item#: 1000098");
            app.Run("tap Accept");
            app.Expect("Added 1000098");
            app.Run("tap 1000104", "tap Delete");
            app.Expect("Deleted line:1000104");
            app.Run("tap 1000013", "type _quantityEntry 9", "tap Save");
            app.ExpectServer(s => s.Orders.Any(o => o.Pono == "P1001" && o.SKUNum == "1000013" && o.QtyOrder == 9));
            app.Run("tap Close");
            // Closing the order brings up a prompt about discontinued items, which must be
            // answered before the order list returns.
            app.Expect("There are 1 orders for discontinued items");
            app.Run("answer Yes");
            app.Expect("Choose An Order");

            var lines = ServerLines(app, "P1001");
            // Expected state after the steps above: 1000013 changed to 9, 1000098 added with 1,
            // 1000104 deleted, and 1000021 and 1000071 left at 10 and 4.
            Assert.Equal(new Dictionary<string, double> { ["1000013"] = 9, ["1000021"] = 10, ["1000071"] = 4, ["1000098"] = 1 }, lines);
        }

        [Fact]
        public void RescanAddsOneOnlyWhenSecondScanAddOneIsSet()
        {
            using var app = AppSession.SignedIn();
            OpenOrder(app, Acme);
            app.Run("scan 062045100138");
            // With the setting off, scanning an item already on the order only shows its quantity
            // (6) and sends no change.
            app.Expect("Scanned existing order 1000013   Order:6");
            app.Run("tap Close", "answer Yes");
            app.Expect("Choose An Order");
            Assert.Equal(6, ServerLines(app, "P1001")["1000013"]);

            // The setting persists across the Settings screen, so reopening the same PO and
            // scanning again raises 6 to 7 on the server.
            app.Run("tap Settings", "toggle Second Scan Add One", "tap Close", "tap Edit PO");
            app.Expect("RespondToBarcode is now Enabled");
            app.Run("scan 062045100138");
            app.Expect("Updated 1000013   Order:7 CLAW HAMMER 16OZ on server");
            Assert.Equal(7, ServerLines(app, "P1001")["1000013"]);
        }

        [Fact]
        public void SubstituteOfADiscontinuedItemIsOfferedAndAccepted()
        {
            using var app = AppSession.SignedIn();
            OpenOrder(app, Gardn);
            app.Run("scan 062045100718");
            // The scanned item 1000071 is offered with 1000098 as its substitute; accepting adds
            // the substitute with quantity 1 and leaves 1000071 off the order.
            string prompt = app.Expect("Substitute#: 1000098");
            Assert.Contains("Item#: 1000071", prompt);
            app.Run("tap Accept Sub");
            app.Expect("Added 1000098");

            var lines = ServerLines(app, "P1002");
            Assert.Equal(1, lines["1000098"]);
            Assert.False(lines.ContainsKey("1000071"));
        }

        [Fact]
        public void LinesAddedOfflineAreKeptAndOfferedForUploadWhenOpenedOnline()
        {
            using var app = AppSession.SignedIn();
            OpenOrder(app, Acme);
            app.Run("wifi off", "tap SKU #", "type SearchEntry 1000098");
            app.Expect("Item#: 1000098");
            app.Run("tap Accept", "tap Close");
            app.Expect("There is no connection to your server");
            // Two prompts follow the no-connection message; both are answered Yes, and the server
            // still lacks the line afterwards.
            app.Run("answer Yes", "answer Yes");
            app.Expect("Choose An Order");
            Assert.False(ServerLines(app, "P1001").ContainsKey("1000098"));

            // The line is in the phone's SQLite database, not the app's memory.
            app.Run("wifi on");
            app.Restart();
            app.Expect("120 Harbour Road");
            app.SignIn();
            app.Expect("Signed in as Alice Manager");
            app.Run("tap Edit Order", $"tap {Acme}", "tap View Orders");
            // The order list flags the PO with its count of locally saved lines.
            app.Expect("1 locally saved lines");
            app.Run("tap Edit PO");
            app.Expect("This order has 1 locally saved line(s)");
            string review = app.Run("answer Review");
            // The review lists only the locally saved line, not lines already held by the server
            // such as 1000013.
            Assert.Contains("1000098 |", review);
            Assert.DoesNotContain("1000013 |", review);
            app.Run("tap Close");
            app.Expect("Local Order Maintenance Mode");
            app.Run("answer OK");
            app.Expect("Choose An Order");

            // Closing the review uploads the local line, so the server now holds 1000098 with
            // quantity 1 and the order list no longer mentions locally saved lines.
            Assert.Equal(1, ServerLines(app, "P1001")["1000098"]);
            app.Run("tap Back", "tap Edit Order", $"tap {Acme}", "tap View Orders");
            Assert.DoesNotContain("locally saved", app.Expect("Choose An Order"));
        }
    }
}
