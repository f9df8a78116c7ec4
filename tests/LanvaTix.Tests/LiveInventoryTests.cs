/*
 * Exercises Live Inventory and Stock Check end to end: lookup by scan or typed SKU, edits saved
 * with an adjustment reason, read-only access, barcode assignment and item photos. Setting changes
 * one app setting through the Settings screens and waits for the start page. Assertions read the
 * back-office store under its lock, including the quantity audits written on save. Photo writes a
 * solid-colour JPEG of a given size into the session's home folder, and SavedSize decodes the
 * stored copy so tests can check how uploads were resized.
 */
using SkiaSharp;
using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>Live Inventory / Stock Check (look up and edit an item) and item photos.</summary>
    public class LiveInventoryTests
    {
        static void Setting(AppSession app, string name, string value)
        {
            app.Run("tap Settings", "tap Settings", $"tap {name}", $"type entryDefaultValue {value}", "tap Save", "tap Close");
            // Waiting for the start page ensures the saved setting is in place before the next
            // step.
            app.Expect("== StartPageInventory ==");
        }

        [Fact]
        public void LookUpEditWithAReasonAndTheServerHoldsTheChange()
        {
            using var app = AppSession.SignedIn();
            app.Run("tap Live Inventory");
            app.Expect("Lists received");
            app.Run("scan 062045100138");
            string screen = app.Expect("CLAW HAMMER 16OZ");
            // The initial values: quantity 12, minimum 4, maximum 20, price 19.99 and cost 9.50.
            foreach (var shown in new[] { "1000013", "[_quantityEntry: 12]", "[_minimumEntryS: 4]", "[_maximumEntryS: 20]", "[Price: 19.99]", "Cost $9.50" })
                Assert.Contains(shown, screen);

            app.Run("type _quantityEntry 15", "type _minimumEntryS 5", "type _maximumEntryS 25", "tap Loc'n", "tap C2", "tap FA", "tap Main", "tap Save");
            // Saving a changed quantity asks for an adjustment reason before anything is written.
            app.Expect("== ChooseAdjustment ==");
            Assert.Contains("- THF   Theft or loss", app.Phone.Screen());
            app.Run("tap CNT", "tap Just Once");
            app.Expect("Saved 1000013");
            lock (app.BackOffice.Store)
            {
                var item = app.BackOffice.Store.Item("1000013");
                // All five edits reach the server: quantity 12 to 15, minimum 4 to 5, maximum 20
                // to 25, location C2 and season FA.
                Assert.Equal((15d, 5d, 25d, "C2", "FA"), (item.QuantityOnHand, item.Minimum, item.Maximum, item.RetailLocationCode, item.SeasonCode));
                var audit = Assert.Single(app.BackOffice.Store.Audits, a => a.ReasonCode == "CNT");
                // The audit records the quantity move under reason CNT, from the old 12 to the new
                // 15.
                Assert.Equal((12d, 15d), (audit.OldQuantity, audit.NewQuantity));
            }

            app.Run("scan 062045100213");
            app.Expect("TAPE MEASURE 25FT");
            // Moving to another item and back reloads the item, which shows the saved 15.
            app.Run("scan 062045100138");
            Assert.Contains("[_quantityEntry: 15]", app.Expect("CLAW HAMMER 16OZ"));

            app.Run("tap Stats", "tap Get Sales");
            app.Expect("25 Nov | 11");
            app.Run("tap Assign Barcode", "scan 062045100998");
            app.Expect("'062045100998' assigned to 1000013");
            lock (app.BackOffice.Store)
                Assert.Equal("1000013", app.BackOffice.Store.FindItem("062045100998").ItemNumber);

            app.Run("tap Main", "tap Close");
            app.Expect("== StartPageInventory ==");
        }

        [Fact]
        public void SkuEntryFindsTheItemAndSaysItsStockWhileAnUnknownCodeKeepsIt()
        {
            using var app = AppSession.SignedIn();
            Setting(app, "Speech:Enable", "True");
            app.Run("tap Live Inventory", "tap SKU #", "type SearchEntry 1000021");
            app.Expect("TAPE MEASURE 25FT");
            // With speech enabled, looking up the item speaks its on-hand count of 8.
            lock (app.Device) Assert.Contains("[speech] 8 on hand.", app.Device);

            app.Run("scan 999999999999");
            string screen = app.Expect("Item not found for '999999999999'");
            // An unknown code leaves the previous item on screen and plays yoohoo.wav as the
            // latest sound.
            Assert.Contains("TAPE MEASURE 25FT", screen);
            lock (app.Device) Assert.Equal("[sound] yoohoo.wav", app.Device.Last(d => d.StartsWith("[sound]")));
        }

        [Fact]
        public void CancelOfTheReasonReturnsToTheItemUnsaved()
        {
            using var app = AppSession.SignedIn();
            app.Run("tap Live Inventory", "scan 062045100213");
            app.Expect("TAPE MEASURE 25FT");
            app.Run("type _quantityEntry 9", "tap Save");
            app.Expect("== ChooseAdjustment ==");
            app.Run("tap DMG", "tap Cancel");
            string screen = app.Expect("== EditItemTabbed ==");
            // Cancelling the reason keeps the typed 9 on screen but writes nothing: the server
            // keeps 8 and no audit exists.
            Assert.Contains("[_quantityEntry: 9]", screen);
            lock (app.BackOffice.Store)
            {
                Assert.Equal(8, app.BackOffice.Store.Item("1000021").QuantityOnHand);
                Assert.Empty(app.BackOffice.Store.Audits);
            }

            // A scan of another item asks for the reason again and keeps the change on screen.
            app.Run("scan 062045100138");
            app.Expect("== ChooseAdjustment ==");
            app.Run("tap DMG", "tap Just Once");
            // The save applies to the item still being edited, 1000021, not to the one just
            // scanned.
            app.Expect("Saved 1000021");
            lock (app.BackOffice.Store) Assert.Equal(9, app.BackOffice.Store.Item("1000021").QuantityOnHand);
        }

        [Fact]
        public void WithoutTheMaintenanceRightStockCheckIsReadOnly()
        {
            // This user lacks the maintenance right, so the item screen has no Save and its fields
            // are disabled.
            using var app = AppSession.SignedIn("102", "5678");
            app.Run("tap Stock Check", "scan 062045100138");
            string screen = app.Expect("CLAW HAMMER 16OZ");
            Assert.DoesNotContain("(Save)", screen);
            Assert.StartsWith("?? field \"_quantityEntry\" is disabled", app.Run("type _quantityEntry 3"));
            app.Run("tap Loc'n", "tap C2");
            // Tapping C2 does not change the location; A1 stays marked, and the server keeps A1
            // and 12 with no audit.
            Assert.Contains("* A1 | Aisle 1 Hand Tools", app.Phone.Screen());
            app.Run("tap Main", "tap Close");
            app.Expect("(Stock Check)");
            lock (app.BackOffice.Store)
            {
                Assert.Equal(("A1", 12d), (app.BackOffice.Store.Item("1000013").RetailLocationCode, app.BackOffice.Store.Item("1000013").QuantityOnHand));
                Assert.Empty(app.BackOffice.Store.Audits);
            }
        }

        [Fact]
        public void ABarcodeOfAnotherItemMovesOnlyWhenAllowBarcodeReassignIsOn()
        {
            using var app = AppSession.SignedIn();
            app.Run("tap Live Inventory", "scan 062045100138");
            app.Expect("CLAW HAMMER 16OZ");
            app.Run("tap Stats", "tap Assign Barcode", "scan 062045100213");
            // With reassignment off, a barcode owned by another item is refused and stays on
            // 1000021.
            app.Expect("'062045100213' already belongs to '1000021'");
            lock (app.BackOffice.Store) Assert.Equal("1000021", app.BackOffice.Store.FindItem("062045100213").ItemNumber);

            app.Run("tap Main", "tap Close");
            Setting(app, "AllowBarcodeReassign", "True");
            app.Run("tap Live Inventory", "scan 062045100138");
            app.Expect("CLAW HAMMER 16OZ");
            app.Run("tap Stats", "tap Assign Barcode", "scan 062045100213");
            // With AllowBarcodeReassign on, the same scan moves the barcode from 1000021 to
            // 1000013.
            app.Expect("'062045100213' reassigned to 1000013 from 1000021");
            lock (app.BackOffice.Store) Assert.Equal("1000013", app.BackOffice.Store.FindItem("062045100213").ItemNumber);
        }

        static string Photo(AppSession app, string name, int width, int height)
        {
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(SKColors.SteelBlue);
            string path = Path.Combine(app.Home, name);
            // Encoded as JPEG at quality 80, so the file is a real image the app can load and
            // resize.
            using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 80);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        static (int, int) SavedSize(AppSession app, string name)
        {
            lock (app.BackOffice.Store)
            {
                // Single throws unless exactly one stored image has this source name.
                using var bitmap = SKBitmap.Decode(app.BackOffice.Store.Images.Single(i => i.SourceURL == name).ImageBytes);
                return (bitmap.Width, bitmap.Height);
            }
        }

        [Fact]
        public void PhotosFromCameraAndGalleryAreResizedWithinTheirAspectAndSavedThenDeleted()
        {
            using var app = AppSession.SignedIn();
            app.Run("tap Live Inventory", "scan 062045100138");
            app.Expect("CLAW HAMMER 16OZ");
            app.Run("tap Image");
            // The item starts with two images on the server.
            app.Expect("2 images");

            app.Run($"photo {Photo(app, "wide.jpg", 1600, 1200)}", "tap Camera");
            app.Expect("3 images");
            // Both uploads keep their aspect ratio and fit within 1024 by 768: 1600x1200 becomes
            // 1024x768 (4:3), and 600x800 becomes 576x768 (3:4).
            Assert.Equal((1024, 768), SavedSize(app, "wide.jpg"));
            app.Run($"photo {Photo(app, "tall.jpg", 600, 800)}", "tap Gallery");
            app.Expect("tall.jpg was saved.");
            Assert.Equal((576, 768), SavedSize(app, "tall.jpg"));

            app.Run("tap wide.jpg", "tap Delete", "answer Yes");
            app.Expect("Image was deleted.");
            lock (app.BackOffice.Store)
                Assert.Equal(new[] { "tall.jpg", null, null }, app.BackOffice.Store.Images.Where(i => i.ItemNumber == "1000013").Select(i => i.SourceURL).OrderBy(s => s == null));
            app.Run("tap Close");
            app.Expect("Tabs: Main*");
        }
    }
}
