/*
 * Drives the app through an AppSession to receive purchase order G2001 from vendor BOLT, checking
 * both the handheld screen and the back-office store. OrderOpen connects and signs in, then calls
 * OpenG2001, which walks the Receiving screens up to the open order. Tests that change settings
 * before opening the order repeat those steps themselves. Rows and Received read the shared
 * BackOffice.Store under its lock: Rows returns this handheld's scan rows, and Received returns
 * quantities posted to the order lines. Each test builds and disposes its own session.
 */
using LanvaTix.Models;
using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>Receiving a purchase order.</summary>
    public class ReceiveTests
    {
        /// <summary>
        /// Barcodes the tests scan. The expected screens tie Screws to row 1000039, Anchors to
        /// 1000047 and Bolts to 1000120.
        /// </summary>
        const string Screws = "062045100398", Anchors = "062045100473", Bolts = "062045990012";

        /// <summary>Signed in, Receiving, vendor BOLT, its order G2001 opened.</summary>
        static AppSession OrderOpen(AppSession app = null)
        {
            // A caller may pass a session it already built. Otherwise a new one is made, and
            // either way it is connected and signed in before the order opens.
            app ??= new AppSession();
            app.Connect();
            app.SignIn();
            app.Expect("Signed in as Alice Manager");
            OpenG2001(app);
            return app;
        }

        static void OpenG2001(AppSession app)
        {
            // Each tap is preceded by an Expect for the text that tap relies on, so a missing
            // vendor, order or page fails at that step rather than at a later tap.
            app.Run("tap Receiving");
            app.Expect("BOLT | Bolt and Nut Distributors");
            app.Run("tap BOLT", "tap View Orders");
            app.Expect("Group: G2001");
            app.Run("tap Group: G2001", "tap Edit Order");
            app.Expect("Receive G2001 Bolt and Nut Distributors");
            // Scanning works only once barcode response is reported enabled, and callers scan
            // right after this returns.
            app.Expect("RespondToBarcode is now Enabled");
        }

        /// <summary>This handheld's rows of G2001 on the server (not those of session 61234).</summary>
        static List<PalmItem> Rows(AppSession app)
        {
            // The query and its ToList copy both run inside the same lock on the store that
            // Received and the tests take.
            lock (app.BackOffice.Store)
                return app.BackOffice.Store.PalmItems.Where(p => p.PONo == "G2001" && p.PalmID != 61234).ToList();
        }

        static double Received(AppSession app, string item)
        {
            // Sums QtyRecvd over every G2001 line for the item, so an item on several lines gives
            // their total, and an item with no lines gives 0.
            lock (app.BackOffice.Store)
                return app.BackOffice.Store.Orders.Where(o => o.Groupid == "G2001" && o.SKUNum == item).Sum(o => o.QtyRecvd);
        }

        [Fact]
        public void OrderIsReceivedLineByLineAndPostedWithUpdateCPReceive()
        {
            using var app = new AppSession();
            app.Connect();
            app.SignIn();
            app.Run("tap Receiving");
            string screen = app.Expect("BOLT | Bolt and Nut Distributors");
            Assert.Contains("ACME | Acme Hardware Supply", screen);
            OpenG2001(app);
            screen = app.Phone.Screen();
            // Before any scan the anchors line reads Rcv:0 against Inv:14.
            Assert.Contains("1000047 | Inv:14 | Rcv:0 | DRYWALL ANCHORS | Not Scanned", screen);

            // Default rules: the first scan assumes 1, the second adds one.
            app.Run($"scan {Screws} LABEL-TYPE-UPCA");
            // The screws line goes to Rcv 1 on the first scan and Rcv 2 on the second, and the
            // scan's sound is recorded in app.Device.
            app.Expect("1000039 | Inv:20 | Rcv:1");
            app.Run($"scan {Screws} LABEL-TYPE-UPCA");
            app.Expect("1000039 | Inv:20 | Rcv:2");
            Assert.Contains("[sound] monitor.wav", app.Device);

            // The promo line shows its promo on the first scan.
            app.Run("tap SKU #", "type SearchEntry 1000120");
            app.Expect("Promo:FALL25");
            // Typing 9 and then tapping another row saves 1000120 with Inv 10 and count 9, as the
            // Saved message shows, and moves to row 1000047.
            app.Run("tap Close", "type _quantityEntry 9", "tap 1000047");
            app.Expect("Saved 1000120 FALL25 I:10 C:9");
            app.Run("tap Correct");
            // Row 1000047 carries a special order, shown after Correct. Once this closes, its Rcv
            // equals its Inv of 14.
            app.Expect("SpOrd:SO-5512 J SMITH 2PK");
            app.Run("tap Close");
            app.Expect("1000047 | Inv:14 | Rcv:14");
            // Every line already has its count on the server before the final post: screws 2,
            // anchors 14 and bolts 9.
            Assert.Equal(new[] { 2.0, 14, 9 }, new[] { "1000039", "1000047", "1000120" }.Select(i => Rows(app).Single(r => r.ItemNumber == i).Qty));

            app.Run("toggle Show UnScanned");
            // All three lines have been scanned, so the unscanned filter reports none.
            Assert.Contains("0 of 3 are unscanned.", app.Expect("are unscanned"));
            app.Run("toggle Show UnScanned", "toggle Show Variance");
            screen = app.Expect("have a variance");
            // Anchors, at Rcv 14 against Inv 14, are left out of the variance list.
            Assert.DoesNotContain("1000047", screen);
            app.Run("toggle Show Variance", "tap Save");
            // Each change was already sent line by line, so Save finds nothing left.
            app.Expect("No changes to save");

            app.Run("tap Close");
            // Closing ends the session and posts the counts into the order lines' QtyRecvd, which
            // Received sums per item.
            app.Expect("EndSession: Success? True");
            Assert.Equal((2, 14, 9), (Received(app, "1000039"), Received(app, "1000047"), Received(app, "1000120")));
            lock (app.BackOffice.Store)
                Assert.Equal(12, app.BackOffice.Store.Orders.Single(o => o.OrderId == 8).QtyRecvd);
        }

        [Fact]
        public void ReceiveSettingsSetAssumeZeroAndAssumeOneApartAndSpecialOrdersCanBeHidden()
        {
            using var app = new AppSession();
            app.Connect();
            app.SignIn();
            app.Run("tap Receiving");
            app.Expect("BOLT");
            app.Run("tap BOLT", "tap View Orders");
            app.Expect("Group: G2001");
            // From the order list: first scan is set to 0, the second-scan add-one rule is toggled
            // off from its default, and special orders are hidden.
            app.Run("tap Settings", "type First Scan 0", "toggle Second Scan Add One", "toggle Show Spec Ords");
            app.Expect("Set to 0");
            app.Run("tap Close");
            app.Run("tap Group: G2001", "tap Edit Order");
            app.Expect("RespondToBarcode is now Enabled");
            app.Run($"scan {Anchors} LABEL-TYPE-UPCA");
            // With first scan 0, the anchors line is marked Scanned but keeps Rcv 0. Because
            // special orders are hidden, no DisplayInfo page opens.
            app.Expect("1000047 | Inv:14 | Rcv:0 | DRYWALL ANCHORS | Scanned");
            Assert.DoesNotContain("== DisplayInfo ==", app.Phone.Screen());
            app.Run($"scan {Anchors} LABEL-TYPE-UPCA");
            // With add-one off, the second scan leaves the quantity as it was, so the app reports
            // nothing to update and plays no monitor.wav.
            app.Expect("Item 1000047 does not need to be updated.");
            Assert.DoesNotContain("[sound] monitor.wav", app.Device);

            app.Run("tap Close");
            app.Expect("EndSession: Success? True");
            // After the session ends, first scan is set back to 1, so the screws' first scan gives
            // Rcv 1.
            app.Run("tap Settings", "type First Scan 1");
            app.Expect("Set to 1");
            app.Run("tap Close", "tap Group: G2001", "tap Edit Order");
            app.Expect("RespondToBarcode is now Enabled");
            app.Run($"scan {Screws} LABEL-TYPE-UPCA");
            app.Expect("1000039 | Inv:20 | Rcv:1");
        }

        [Fact]
        public void ItemNotOnTheOrderIsAddedWhenAcceptedAndDroppedAfterAlwaysDiscard()
        {
            using var app = OrderOpen();
            app.Run("scan 062045100138 LABEL-TYPE-UPCA");
            // An item that is not on the order brings up a prompt. Accept adds it with Inv 1 and
            // Rcv 1, and also adds a server row with Qty 1.
            app.Expect("== PromptAddRecvItem ==");
            app.Run("tap Accept");
            app.Expect("1000013 | Inv:1 | Rcv:1 | CLAW HAMMER 16OZ | Scanned");
            Assert.Equal(1, Rows(app).Single(r => r.ItemNumber == "1000013").Qty);

            app.Run("scan 062045100985 LABEL-TYPE-UPCA");
            app.Expect("Item#: 1000098");
            // Always Do This with Discard makes later off-order scans skip the prompt, so neither
            // 1000098 nor the next scanned item gets a server row.
            app.Run("toggle Always Do This", "tap Discard");
            app.Expect("Receive G2001");
            app.Run("scan 062045101043 LABEL-TYPE-UPCA");
            Assert.DoesNotContain("PromptAddRecvItem", app.Phone.Screen());
            Assert.DoesNotContain(Rows(app), r => r.ItemNumber is "1000098" or "1000104");
        }

        [Fact]
        public void LinesScannedOfflineArePushedWhenTheSameSessionIsReopenedAfterARestart()
        {
            using var app = OrderOpen();
            // The session id of the first row is kept, so the test can check that the reopened
            // order reuses it.
            int session = Rows(app).First().PalmID;
            app.Run("wifi off", $"scan {Bolts} LABEL-TYPE-UPCA");
            app.Expect("Promo:FALL25");
            app.Run("tap Close");
            // With wifi off, the bolts count stays on the device, and the server row still reads
            // Qty 0.
            app.Expect("Saved 1000120 q:1 to device.");
            Assert.Equal(0, Rows(app).Single(r => r.ItemNumber == "1000120").Qty);

            app.Run("wifi on");
            app.Restart();
            app.Expect("Lanva Hardware");
            app.SignIn();
            app.Expect("Signed in as Alice Manager");
            OpenG2001(app);
            // Reopening the same order after the restart pushes the stored line: the screen and
            // the server both show 1, and every row keeps the original session id.
            app.Expect("1000120 | Inv:10 | Rcv:1 | HEX BOLTS 3/8IN X 2IN | Scanned");
            Assert.Equal(1, Rows(app).Single(r => r.ItemNumber == "1000120").Qty);
            Assert.All(Rows(app), r => Assert.Equal(session, r.PalmID));
        }
    }
}
