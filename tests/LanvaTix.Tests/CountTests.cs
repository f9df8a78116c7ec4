/*
 * Runs the batch count and the full count end to end: scans, taps and typed text drive the phone,
 * and the Line and Status helpers read the results back from the back office's store under its
 * lock. In the batch test a count's status reads U while it is open and F after Close.
 */
using LanvaTix.Models;
using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>The batch count and the full count.</summary>
    public class CountTests
    {
        /// <summary>
        /// UPC-A barcodes the tests scan; the app shows them as items 1000013, 1000098 and 1000021.
        /// </summary>
        const string Hammer = "062045100138", Bulbs6 = "062045100985", Tape = "062045100213";

        /// <summary>Batch Inventory, pick the count, Edit Count; returns when its lines are shown.</summary>
        static void OpenCount(AppSession app, string countId)
        {
            app.Run("tap Batch Inventory");
            app.Expect("Choose A Count:");
            app.Run($"tap {countId}", "tap Edit Count");
            app.Expect("== EditCount ==");
            // The tests scan only after this line appears, once the count screen answers barcodes.
            app.Expect("RespondToBarcode is now Enabled");
        }

        static CountDetailPlus Line(AppSession app, string countId, string item)
        {
            // Returns null when the count has no line for the item, which the discard test relies
            // on.
            lock (app.BackOffice.Store)
                return app.BackOffice.Store.LinesOf(countId).FirstOrDefault(l => l.ItemNumber == item);
        }

        static string Status(AppSession app, string countId)
        {
            lock (app.BackOffice.Store) return app.BackOffice.Store.Count(countId).StatusType;
        }

        [Fact]
        public void BatchCountIsScannedSavedAndClosedOnTheServer()
        {
            using var app = AppSession.SignedIn();
            OpenCount(app, "R1001");
            Assert.Equal("U", Status(app, "R1001"));

            // Default rules: the first scan assumes 0, a rescan adds one.
            app.Run($"scan {Hammer} LABEL-TYPE-UPCA");
            app.Expect("First Scan. Quantity 0. 1000013.");
            app.Run($"scan {Hammer} LABEL-TYPE-UPCA");
            app.Expect("Rescan add 1. Quantity 1. 1000013.");
            Assert.Contains("[sound] bell.wav", app.Device);

            app.Run("tap SKU #", "type SearchEntry 1000021");
            app.Expect("Count:0 | TAPE MEASURE 25FT | Scanned");
            app.Run("tap Correct");
            // Correct sets the count to 8, then the typed quantity replaces it with 7, the value
            // the server line keeps after Save.
            app.Expect("Count:8 | TAPE MEASURE 25FT | Scanned");
            app.Run("type _quantityEntry 7");

            app.Run("tap Assign Barcode", "scan 777000111222 LABEL-TYPE-UPCA");
            app.Expect("'777000111222' assigned to 1000021");

            // Show UnScanned lists 1000104 but not the scanned 1000013, and Show Variance lists
            // the reverse; each filter is switched off again before the next one.
            app.Run("toggle Show UnScanned");
            string screen = app.Expect("Showing Unscanned Items.");
            Assert.Contains("1000104", screen);
            Assert.DoesNotContain("1000013", screen);
            app.Run("toggle Show UnScanned", "toggle Show Variance");
            screen = app.Expect("Showing Variance Items.");
            Assert.Contains("1000013", screen);
            Assert.DoesNotContain("1000104", screen);
            app.Run("toggle Show Variance");

            app.Run("tap Save");
            app.Expect("Saved 1 out of 1 changes");
            // After Save both lines hold their new quantity on the server: the hammer 1 (0 on the
            // first scan, plus 1 on the rescan) and the tape 7.
            Assert.Equal(1, Line(app, "R1001", "1000013").NewOnHand);
            Assert.Equal(7, Line(app, "R1001", "1000021").NewOnHand);

            app.Run("tap Close");
            app.Expect("== PickCount ==");
            // Closing the count sets its status to F and writes the quantities on hand: 1000104,
            // never scanned, ends at 0, and the assigned barcode is now on item 1000021.
            Assert.Equal("F", Status(app, "R1001"));
            lock (app.BackOffice.Store)
            {
                Assert.Equal(1, app.BackOffice.Store.Item("1000013").QuantityOnHand);
                Assert.Equal(7, app.BackOffice.Store.Item("1000021").QuantityOnHand);
                Assert.Equal(0, app.BackOffice.Store.Item("1000104").QuantityOnHand);
                Assert.Contains(app.BackOffice.Store.Item("1000021").Barcodes, b => b.Data == "777000111222");
            }
            Assert.DoesNotContain("R1001", app.Phone.Screen());

            // The full count opened from the list has a line for every store item.
            app.Run("tap F1003", "tap Edit Count");
            string full = app.Expect("GARDEN HOSE 50FT");
            // The list must hold 11 lines starting with "- ", the same total that the full-count
            // tests show as "of 11".
            Assert.Equal(11, full.Split('\n').Count(l => l.StartsWith("- ")));
            Assert.DoesNotContain("Item Count Mismatch", full);
        }

        [Fact]
        public void CountSettingsChangeTheFirstScanAndRescanRulesOfTheNextCount()
        {
            using var app = AppSession.SignedIn();
            app.Run("tap Batch Inventory");
            app.Expect("Choose A Count:");
            // First Scan 1 makes a first scan count 1, and the toggle turns off rescan adding, so
            // the rescan reports RescanQuantity 1 and does not add one.
            app.Run("tap Settings", "type First Scan 1", "toggle Second Scan Add One");
            app.Expect("Set to 1");
            app.Run("tap Audio and Vibration", "toggle Voice On Scan", "tap Close", "tap Close");
            app.Run("tap R1001", "tap Edit Count");
            app.Expect("RespondToBarcode is now Enabled");
            app.Run($"scan {Hammer} LABEL-TYPE-UPCA");
            app.Expect("First Scan. Quantity 1. 1000013.");
            Assert.Contains("[speech] First Scan. Quantity 1.", app.Device);
            app.Run($"scan {Hammer} LABEL-TYPE-UPCA");
            app.Expect("RescanQuantity 1. 1000013.");

            // "Set to Correct": the first scan takes the quantity on hand.
            app.Run("tap Close");
            app.Expect("== PickCount ==");
            // First Scan 2 selects Set to Correct, so the first scan of 1000120 on R1002 takes its
            // quantity, 15.
            app.Run("tap Settings", "type First Scan 2");
            app.Expect("Set to Correct");
            app.Run("tap Close", "tap R1002", "tap Edit Count");
            app.Expect("RespondToBarcode is now Enabled");
            app.Run("scan 062045990012 LABEL-TYPE-UPCA");
            app.Expect("First Scan. Quantity 15. 1000120.");
        }

        [Fact]
        public void ItemNotOnTheCountIsAddedWhenAcceptedAndDroppedWhenDiscarded()
        {
            using var app = AppSession.SignedIn();
            OpenCount(app, "R1001");
            // Bulbs6 is not on R1001, so the app prompts; Accept adds a line with count 0, both on
            // the screen and on the server.
            app.Run($"scan {Bulbs6} LABEL-TYPE-UPCA");
            app.Expect("== PromptNewCountDetail ==");
            app.Run("tap Accept");
            app.Expect("1000098 | Qty:20 | Count:0 | LED BULB A19 60W 6PK | Scanned");
            Assert.NotNull(Line(app, "R1001", "1000098"));

            app.Run("scan 555000111222 LABEL-TYPE-UPCA");
            app.Expect("Item#: 555000111222");
            // Always Do This keeps Discard as the answer, so the next unknown barcode is discarded
            // with no prompt, and the first one gets no server line.
            app.Run("toggle Always Do This", "tap Discard");
            app.Expect("== EditCount ==");
            app.Run("scan 555000111333 LABEL-TYPE-UPCA");
            string screen = app.Expect("Discarded 555000111333 scan");
            Assert.DoesNotContain("Scanned 555000111", screen);
            Assert.Null(Line(app, "R1001", "555000111222"));
        }

        /// <summary>Leaves the full count F1003 as the only open count, as the app needs to open it.</summary>
        static AppSession FullCountOnly()
        {
            var app = AppSession.SignedIn();
            lock (app.BackOffice.Store)
                app.BackOffice.Store.Counts.RemoveAll(c => c.CountTy == "R");
            app.Run("tap Batch Inventory");
            app.Expect("== Full Count ==");
            Assert.Equal("U", Status(app, "F1003"));
            return app;
        }

        [Fact]
        public void FullCountSavesEachCountedItemAsUpdated()
        {
            using var app = FullCountOnly();
            app.Run($"scan {Hammer} LABEL-TYPE-UPCA");
            app.Expect("Previous Quantity:   12");
            app.Run("type _quantityEntry 11", "tap Save");
            app.Expect("Saved item 1000013");
            // The first save already shows "2 of 11": 1000055 was counted before (see below), plus
            // 1000013; each later save adds one, giving 3 and then 4.
            app.Expect("2 of 11 updated");
            var line = Line(app, "F1003", "1000013");
            Assert.Equal(("U", 11.0), (line.StatusTy, line.NewOnHand));

            app.Run("tap Enter SKU #", "type SearchEntry 1000063");
            app.Expect("Previous Quantity:   30");
            app.Run("type _quantityEntry 29", "tap Save");
            app.Expect("3 of 11 updated");
            Assert.Equal(29, Line(app, "F1003", "1000063").NewOnHand);

            // With "Set scanned items as updated" a scan alone saves the item as counted.
            app.Run("toggle Set scanned items as updated", $"scan {Bulbs6} LABEL-TYPE-UPCA");
            app.Expect("4 of 11 updated");
            Assert.Equal(("U", 0.0), (Line(app, "F1003", "1000098").StatusTy, Line(app, "F1003", "1000098").NewOnHand));

            // 1000055 was counted before: the app warns and keeps its quantity.
            app.Run("scan 062045200555 LABEL-TYPE-UPCA");
            app.Expect("Already Updated");
            app.Run("answer OK", "tap Close");
            app.Expect("== StartPageInventory ==");
        }

        [Fact]
        public void FullCountOfflineKeepsLinesInSQLiteAndSendsThemOnClose()
        {
            using var app = FullCountOnly();
            app.Run("wifi off");
            app.Run($"scan {Tape} LABEL-TYPE-UPCA");
            app.Expect("Item#: 062045100213");
            app.Run("type _quantityEntry 9", "tap Save");
            app.Expect("1 Local Items");
            // With wifi off, the save stays in the local SQLite store ("1 Local Items") and the
            // server has no line yet.
            Assert.Null(Line(app, "F1003", "1000021"));

            app.Run("tap Close");
            // Close is refused while local lines are unsent; after wifi on, Close sends the line,
            // which arrives with status U and quantity 9.
            app.Expect("Unable to close due to unsaved changes.");
            app.Run("wifi on", "tap Close");
            app.Expect("== StartPageInventory ==");
            var line = Line(app, "F1003", "1000021");
            Assert.Equal(("U", 9.0), (line.StatusTy, line.NewOnHand));
        }
    }
}
