/*
 * Checks what the app shows on launch: the main inventory page with its buttons, and the
 * price-checker start page once IsPriceChecker is saved as Yes and the app restarted. It also
 * checks that a scanned QR command reaches the app and opens the settings hub.
 */
using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>MainActivity starts the app on its main page or, in price-checker mode, the price checker.</summary>
    public class StartTests
    {
        [Fact]
        public void StartShowsTheMainPageWithItsButtons()
        {
            using var app = new AppSession();
            string screen = app.Phone.Screen();
            Assert.Contains("== StartPageInventory ==", screen);
            Assert.Contains("Main Page", screen);
            Assert.Contains("(Retry)", screen);
            Assert.Contains("(Find Server)", screen);
            Assert.Contains("(Settings)", screen);
        }

        [Fact]
        public void PriceCheckerSettingStartsThePriceCheckerAfterARestart()
        {
            using var app = new AppSession();
            app.Run("tap Settings", "tap Settings");
            app.Run("tap IsPriceChecker", "type entryDefaultValue Yes", "tap Save");
            // The saved setting takes effect only after the restart.
            app.Restart();
            app.Expect("== StartPagePriceChecker ==");
        }

        [Fact]
        public void ScanBroadcastReachesTheAppThroughMainActivitysReceiver()
        {
            using var app = new AppSession();
            app.Run("scan CPCMD:settings LABEL-TYPE-QRCODE");
            app.Expect("== SettingsMain ==");
        }
    }
}
