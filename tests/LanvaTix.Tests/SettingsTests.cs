/*
 * Checks the settings hub and the pages it opens, both from the start page and in price-checker
 * mode. It also checks that settings persist across a Restart only when Save is tapped. Two tests
 * change feedback settings on the receive job's Audio and Vibration page. One of them confirms
 * that the chosen sound plays on a scan, and the other confirms that a vibration pattern reaches
 * the saved settings file.
 */
using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>The settings hub (SettingsMain), the pages it opens and the settings they keep.</summary>
    public class SettingsTests
    {
        [Fact]
        public void HubOpensEachPageAndClosesBackToTheStartPage()
        {
            using var app = new AppSession();
            app.Run("tap Settings");
            foreach (var (button, page, close) in new[] {
                ("Settings", "Settings", "Close"), ("LanvaTix Settings", "LanvaTixSettings", "Close"),
                ("Printer Settings", "PrinterSettings", "Close"), ("Utilities", "Utilities", "Close"),
                ("Buy Guide", "BuyGuideLineBrowse", "Back") })
            {
                // Each page must appear after its button and return to SettingsMain through its
                // close button. Buy Guide closes with Back rather than Close.
                Assert.Contains($"== {page} ==", app.Run($"tap {button}"));
                Assert.Contains("== SettingsMain ==", app.Run($"tap {close}"));
            }
            Assert.Contains("== StartPageInventory ==", app.Run("tap Close"));
            // The round trip through every page must leave no errors recorded on the phone.
            Assert.Empty(app.Phone.Errors);
        }

        [Fact]
        public void FromThePriceCheckerTheHubIsModalAndItsPagesCloseBackToIt()
        {
            using var app = new AppSession();
            // Saving IsPriceChecker as Yes and restarting starts the app in price-checker mode.
            // Answering the first-startup prompt opens the hub.
            app.Run("tap Settings", "tap Settings", "tap IsPriceChecker", "type entryDefaultValue Yes", "tap Save");
            app.Restart();
            app.Expect("First Time Startup");
            Assert.Contains("== SettingsMain ==", app.Run("answer OK"));
            Assert.Contains("== PricerLink ==", app.Run("tap Utilities", "tap View Pricer"));
            Assert.Contains("== Utilities ==", app.Run("tap Close"));
            // Two closes leave Utilities and then the hub, landing on the price checker rather
            // than the start page.
            Assert.Contains("== PriceChecker ==", app.Run("tap Close", "tap Close"));
            // The settings QR command reopens the hub from the price checker.
            app.Run("scan CPCMD:settings LABEL-TYPE-QRCODE");
            Assert.Contains("== BuyGuideLineBrowse ==", app.Run("tap Buy Guide"));
            Assert.Contains("== PriceChecker ==", app.Run("tap Back"));
            Assert.Empty(app.Phone.Errors);
        }

        [Fact]
        public void ASavedSettingSurvivesARestartAndCloseLeavesTheFileAsItWas()
        {
            using var app = new AppSession();
            // Closing without Save discards the typed 30000, so after the restart the value is
            // still 25000.
            app.Run("tap Settings", "tap Settings", "tap ShortTimeoutMs", "type entryDefaultValue 30000", "tap Close");
            app.Restart();
            Assert.Contains("ShortTimeoutMs | 25000", app.Run("tap Settings", "tap Settings"));

            app.Run("tap ShortTimeoutMs", "type entryDefaultValue 30000", "tap Save");
            app.Restart();
            Assert.Contains("ShortTimeoutMs | 30000", app.Run("tap Settings", "tap Settings"));
        }

        [Fact]
        public void FeedbackSettingsSoundSpeakAndVibrateAndTheReceiveJobPlaysTheChosenSound()
        {
            using var app = new AppSession();
            app.Connect();
            app.SignIn();
            app.Expect("Signed in as Alice Manager");
            app.Run("tap Receiving", "tap BOLT", "tap View Orders", "tap G2001", "tap Settings", "tap Audio and Vibration");
            // Device is cleared under its lock, so only entries produced on this page are
            // compared.
            lock (app.Device) app.Device.Clear();
            app.Run("pick Select an Event FBAudio:ItemFound", "pick Select an Audio File pluck.wav");
            app.Run("toggle Voice On Scan", "tap Test");
            // The vibration event picker is the one left on screen once audio is off.
            app.Run("toggle Vibration Feedback Enabled", "toggle Audio Feedback Enabled", "pick Select an Event FBVib:ItemFound");
            Assert.Equal(new[] { "[sound] bell.wav", "[sound] pluck.wav", "[speech] Testing 123", "[vibrate] 100 ms" }, app.Device);

            // After Save, a receive scan plays the sound picked for FBAudio:ItemFound instead of
            // the default.
            app.Run("toggle Audio Feedback Enabled", "tap Save", "tap Close", "tap Edit Order");
            app.Expect("WOOD SCREWS");
            lock (app.Device) app.Device.Clear();
            app.Run("scan 062045100398 LABEL-TYPE-UPCA");
            app.Expect("Rcv:1");
            Assert.Contains("[sound] pluck.wav", app.Device);
        }

        [Fact]
        public void AVibrationPatternChangedAloneIsSaved()
        {
            using var app = new AppSession();
            app.Connect();
            app.SignIn();
            app.Expect("Signed in as Alice Manager");
            app.Run("tap Receiving", "tap BOLT", "tap View Orders", "tap G2001", "tap Settings", "tap Audio and Vibration");
            app.Run("toggle Vibration Feedback Enabled", "toggle Audio Feedback Enabled", "pick Select an Event FBVib:ItemFound", "pick Select a Vibration Pattern Long", "tap Save");
            app.Expect("== ReceiveCountSettings ==");
            // Reads the settings file from the session's home directory, and finds the entry named
            // FBVib:ItemFound by its Name element.
            var saved = System.Xml.Linq.XDocument.Load(Path.Combine(app.Home, ".local", "share", "LanvaTixent.set"));
            Assert.Equal("Long", saved.Root.Elements().Single(s => (string)s.Element("Name") == "FBVib:ItemFound").Element("DefaultValue").Value);
        }
    }
}
