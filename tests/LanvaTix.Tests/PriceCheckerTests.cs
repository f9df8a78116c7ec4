/*
 * Runs the app as a customer price checker, turned on by saving the IsPriceChecker setting and
 * restarting. SetPriceChecker saves that setting, applies any further Settings taps and restarts
 * the app so it opens in kiosk mode. One test starts unconnected and connects by scanning the back
 * office's connection text as a QR code. The other connects first and checks typed SKU lookup,
 * photos and an unknown code.
 */
using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>The customer price checker (kiosk mode).</summary>
    public class PriceCheckerTests
    {
        static void SetPriceChecker(AppSession app, params string[] moreSettings)
        {
            app.Run("tap Settings", "tap Settings", "tap IsPriceChecker", "type entryDefaultValue Yes", "tap Save");
            app.Run(moreSettings);
            // The restart comes last so it picks up every setting saved above.
            app.Restart();
        }

        [Fact]
        public void FirstStartConnectsAndAScanShowsPriceAndPromoUntilTheWelcomeComesBack()
        {
            using var app = new AppSession();
            // No Connect beforehand, so the restarted app shows the first-time startup flow; the
            // 3-second display interval controls how long a scanned item stays on screen.
            SetPriceChecker(app, "tap Settings", "tap DisplayIntervalSeconds", "type entryDefaultValue 3", "tap Save");
            app.Expect("First Time Startup");
            app.Run("answer OK");
            app.Expect("== SettingsMain ==");
            app.Run($"scan {app.BackOffice.ConnectText} LABEL-TYPE-QRCODE", "tap Close");
            app.Expect("== PriceChecker ==");
            app.Expect("Lanva Hardware");

            app.Run("scan 062045100213 LABEL-TYPE-UPCA");
            string screen = app.Expect("TAPE MEASURE 25FT");
            Assert.Contains("$ 12.99", screen);
            // The sale line is consistent with the prices: regular 15.99 minus sale 12.99 saves
            // 3.00.
            Assert.Contains("On Sale! Regular $ 15.99 You Save $ 3.00!", screen);
            // Once the display interval passes, the welcome screen returns and the item is gone.
            screen = app.Expect("Need a Price?");
            Assert.DoesNotContain("TAPE MEASURE 25FT", screen);
            Assert.Contains("Lanva Hardware", screen);
        }

        [Fact]
        public void ATypedSkuShowsTheRegularPriceAndPhotosAndAnUnknownItemIsNotFound()
        {
            using var app = new AppSession();
            app.Connect();
            SetPriceChecker(app);
            app.Expect("Need a Price?");

            app.Run("tap Or Press Here to Type a SKU #", "type SearchEntry 1000013");
            string screen = app.Expect("CLAW HAMMER 16OZ");
            Assert.Contains("$ 19.99", screen);
            // This item has no sale, so only the regular 19.99 is shown, followed by its two
            // photos.
            Assert.DoesNotContain("On Sale!", screen);
            app.Expect("2 images found");

            app.Run("scan 062045100999 LABEL-TYPE-UPCA");
            app.Expect("Item not found for 062045100999");
        }
    }
}
