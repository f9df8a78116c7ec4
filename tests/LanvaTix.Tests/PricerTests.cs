using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>Electronic shelf labels (Pricer) against the label web-service replacement.</summary>
    public class PricerTests
    {
        /// <summary>
        /// A UPC that resolves to item 1000021, plus a label barcode that the app accepts as a
        /// shelf label.
        /// </summary>
        const string Upc = "062045100213", ItemId = "1000021", Esl = "N4100000000000001";

        static AppSession SignedIn(AppSession app = null)
        {
            // An existing session can be passed in, so its back-office settings can be changed
            // before sign-in.
            app ??= new AppSession();
            app.Connect();
            app.SignIn();
            app.Expect("(Pricer)");
            return app;
        }

        static void Locked(AppSession app, Action check)
        {
            lock (app.Pricer.Sync) check();
        }

        [Fact]
        public void LinkFlashAndUnlinkALabelOnThePricerScreen()
        {
            using var app = SignedIn();
            app.Run("tap Pricer", $"scan {Upc} LABEL-TYPE-UPCA");
            app.Expect("TAPE MEASURE 25FT");
            app.Run($"scan {Esl} LABEL-TYPE-CODE128");
            app.Expect($"Ready to Link {ItemId} '{Esl}'");

            app.Run("tap Link");
            app.Expect($"This item is linked to label {Esl}");
            Locked(app, () => Assert.Contains(app.Pricer.Links, l => l.Barcode == Esl && l.ItemId == ItemId));

            app.Run("tap Flash");
            app.Expect($"Flashed Label {Esl}.");
            // A single Flash raises the label's flash count to 1.
            Locked(app, () => Assert.Equal(1, app.Pricer.Labels[Esl].FlashCount));

            app.Run("tap Unlink");
            app.Expect("This Item is not linked to a label.");
            Locked(app, () => Assert.Empty(app.Pricer.Links));
        }

        [Fact]
        public void OnlyBarcodesWithTheLabelPrefixAndLengthAreLabelsAndAutoLinkLinksOnTheScan()
        {
            using var app = SignedIn();
            app.Run("tap Pricer", "scan N41000001 LABEL-TYPE-CODE128");
            // Both barcodes are rejected as labels: the first is shorter than the 17-character
            // label barcode, the second has a different first character.
            app.Expect("Cannot find CashierPRO item for 'N41000001'");
            app.Run("scan X4100000000000001 LABEL-TYPE-CODE128");
            app.Expect("Cannot find CashierPRO item for 'X4100000000000001'");

            // With Auto Link on, scanning a label right after an item links them without tapping
            // Link.
            app.Run($"scan {Upc} LABEL-TYPE-UPCA", "toggle Auto Link", $"scan {Esl} LABEL-TYPE-CODE128");
            app.Expect($"This item is linked to label {Esl}");
            Locked(app, () => Assert.Contains(app.Pricer.Links, l => l.Barcode == Esl && l.ItemId == ItemId));
        }

        [Fact]
        public void FlashOfALabelThePricerServiceDoesNotKnowReportsLabelNotFound()
        {
            using var app = SignedIn();
            app.Run("tap Settings", "tap Utilities", "tap View Pricer");
            app.Expect("== PricerLink ==");
            app.Run("scan N4109999999999999 LABEL-TYPE-CODE128", "tap Flash");
            app.Expect("Flash failed:Label Not Found");
        }

        [Fact]
        public void SyncSendsTheInventoryItemToPricerAndDeleteRemovesIt()
        {
            using var app = SignedIn();
            app.Run("tap Pricer", $"scan {Upc} LABEL-TYPE-UPCA", $"scan {Esl} LABEL-TYPE-CODE128", "tap Link");
            string screen = app.Expect($"This item is linked to label {Esl}");
            Assert.Contains("Unit EA", screen);
            // Sync stays disabled while the label service already matches the item.
            Assert.Contains("(Sync) (disabled)", screen);

            // The price is changed at the back office; the phone reads it on the next scan.
            lock (app.BackOffice.Store) app.BackOffice.Store.Item(ItemId).Price = 14.49;
            // Rescanning reloads the back-office price of 14.49, which no longer matches Pricer.
            app.Run($"scan {Upc} LABEL-TYPE-UPCA");
            app.Expect("Price 14.49");
            app.Run("tap Sync");
            app.Expect($"Updated {ItemId} in CashierPRO.");
            Locked(app, () => Assert.Equal(14.49, app.Pricer.Items[ItemId]["price"].GetValue<double>()));
            // Sync also records the label barcode on the back-office item.
            lock (app.BackOffice.Store) Assert.Equal(Esl, app.BackOffice.Store.Item(ItemId).ELabelBarcode);
            app.Run("tap Refresh");
            // After Refresh, Pricer matches the item again, so Sync is disabled once more.
            app.Expect("(Sync) (disabled)");

            app.Run("tap Delete");
            app.Expect($"Deleted Pricer item {ItemId}");
            Locked(app, () => { Assert.False(app.Pricer.Items.ContainsKey(ItemId)); Assert.Empty(app.Pricer.Links); });
            // Delete removes the item and its links from Pricer and clears the back-office label
            // field to an empty string.
            lock (app.BackOffice.Store) Assert.Equal("", app.BackOffice.Store.Item(ItemId).ELabelBarcode);
        }

        [Fact]
        public void LiveInventoryLinksAndFlashesTheLabelAndPushesASavedPriceToPricer()
        {
            using var app = SignedIn();
            // AllowPriceChange lets the Price field be edited on the item screen below.
            app.Run("tap Settings", "tap Settings", "tap AllowPriceChange", "type entryDefaultValue True", "tap Save", "tap Close");
            app.Run("tap Live Inventory", $"scan {Upc} LABEL-TYPE-UPCA");
            app.Expect("TAPE MEASURE 25FT");
            app.Run("tap Link", $"scan {Esl} LABEL-TYPE-CODE128");
            app.Expect($"Linked Label: {Esl}");
            app.Expect("Updated CashierPRO");
            // Linking from Live Inventory also writes the label barcode to the back-office item.
            lock (app.BackOffice.Store) Assert.Equal(Esl, app.BackOffice.Store.Item(ItemId).ELabelBarcode);

            app.Run("tap Flash");
            app.Expect($"Flashed Label {Esl}.");
            Locked(app, () => Assert.Equal(1, app.Pricer.Labels[Esl].FlashCount));

            app.Run("type Price 14.49", "tap Save");
            app.Expect($"Saved {ItemId}");
            // Saving the item pushes the new price 14.49 to Pricer without a separate Sync step.
            Locked(app, () => Assert.Equal(14.49, app.Pricer.Items[ItemId]["price"].GetValue<double>()));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AWrongPasswordIsRefusedAndTheRightOneLinksInEitherAuthMode(bool useM2M)
        {
            using var app = new AppSession();
            app.BackOffice.Store.PricerSettings.UseM2M = useM2M;
            app.BackOffice.Store.PricerSettings.Password = "wrong";
            SignedIn(app);
            app.Run("tap Pricer", $"scan {Upc} LABEL-TYPE-UPCA");
            // With the wrong password the service answers 401 and issues no token.
            app.Expect("401 (Unauthorized)");
            Locked(app, () => Assert.Empty(app.Pricer.Tokens));

            lock (app.BackOffice.Store) app.BackOffice.Store.PricerSettings.Password = "pricer";
            // The password is corrected at the back office, and the app is restarted and signed in
            // again before retrying.
            app.Restart();
            app.Expect("Lanva Hardware");
            app.SignIn();
            app.Expect("(Pricer)");
            app.Run("tap Pricer", $"scan {Upc} LABEL-TYPE-UPCA", $"scan {Esl} LABEL-TYPE-CODE128", "tap Link");
            app.Expect($"This item is linked to label {Esl}");
            // Exactly one token is issued for the successful link in either auth mode.
            Locked(app, () => Assert.Single(app.Pricer.Tokens));
        }
    }
}
