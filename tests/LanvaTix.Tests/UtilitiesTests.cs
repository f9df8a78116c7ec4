/*
 * Works the Utilities page through an AppSession: support links, the log viewer, the two reset
 * buttons, the local database browser and the kiosk-mode command. Results are read from three
 * places: the phone screen, the recorded device entries and the BackOffice store. The session's
 * files under app.Home are read as well, including the SQLite database and the datalayer log. Some
 * tests restart the app to see which changes persist.
 */
using LanvaTix.Models;
using SQLite;
using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>Utilities and the KIOSKMODE barcode command: support links, logs, the local database, resets, kiosk mode.</summary>
    public class UtilitiesTests
    {
        [Fact]
        public void SupportLinksOpenTheAddressesInTheSettings()
        {
            using var app = new AppSession();
            // Support2URL is changed first, so that address and any link built from it open the
            // typed value.
            app.Run("tap Settings", "tap Settings", "tap Support2URL", "type entryDefaultValue 127.0.0.1", "tap Save");
            app.Run("tap Utilities", "tap Remote Support 1", "tap Remote Support 2", "tap Downloads", "tap Website", "tap ScreenConnect");
            // Device holds every opened address in tap order, and only the [open] entries are
            // compared.
            Assert.Equal(new[] { "[open] http://support1.helpdesk.example:8040", "[open] http://support2.helpdesk.example:8040",
                "[open] http://127.0.0.1", "[open] http://pos-vendor.example", "[open] http://127.0.0.1/ScreenConnect_23.3.14916.8657_Release.apk" },
                app.Device.Where(d => d.StartsWith("[open]")));
        }

        [Fact]
        public void LogViewerUploadsOpensAndDeletesLogsAndClosesBackToUtilities()
        {
            using var app = new AppSession();
            app.Connect();
            app.Run("tap Settings", "tap Utilities", "tap View Logs", "tap datalayer", "tap Upload");
            app.Expect("File sent");
            app.Run("answer OK");
            string sent;
            // ReceivedFiles is read under the store's lock, and exactly one uploaded file may
            // start with datalayer.
            lock (app.BackOffice.Store) sent = app.BackOffice.ReceivedFiles.Single(f => Path.GetFileName(f.Key).StartsWith("datalayer")).Value;
            Assert.Contains("Data Layer Created", sent);

            Assert.Contains("Data Layer Created", app.Run("tap Open"));
            // After userinterface is deleted, the list no longer shows it but still shows
            // datalayer.
            app.Run("tap Close", "tap userinterface", "tap Delete", "answer Yes");
            app.Expect("Deleted");
            string screen = app.Run("answer OK");
            Assert.DoesNotContain("userinterface", screen);
            Assert.Contains("datalayer", screen);
            Assert.Contains("== Utilities ==", app.Run("tap Close"));
        }

        [Fact]
        public void ResetLabelsAndResetSettingsRestoreChangedSettings()
        {
            using var app = new AppSession();
            app.Run("tap Settings", "tap Settings", "tap ScaleX", "type entryDefaultValue 150", "tap Save");
            app.Run("tap Settings", "tap ShortTimeoutMs", "type entryDefaultValue 30000", "tap Save");
            // Reset Labels puts ScaleX back to 100 but leaves ShortTimeoutMs at its saved 30000.
            app.Run("tap Utilities", "tap Reset Labels", "tap Close", "tap Settings");
            string screen = app.Run("tap ScaleX");
            Assert.Contains("[entryDefaultValue: 100]", screen);
            Assert.Contains("ShortTimeoutMs | 30000", screen);

            // Reset Settings returns ShortTimeoutMs to 25000, checked after a restart.
            app.Run("tap Close", "tap Utilities", "tap Reset Settings");
            app.Restart();
            Assert.Contains("ShortTimeoutMs | 25000", app.Run("tap Settings", "tap Settings"));
        }

        [Fact]
        public void DatabaseBrowserListsAReceivingSessionAndDeletesItsItemsFromSqlite()
        {
            using var app = new AppSession();
            app.Connect();
            app.SignIn();
            app.Expect("Signed in as Alice Manager");
            // With Auto Save toggled, the scanned screws line is saved to the device, as the
            // expected message shows.
            app.Run("tap Receiving", "tap BOLT", "tap View Orders", "tap G2001", "tap Settings", "toggle Auto Save", "tap Close", "tap Edit Order");
            app.Expect("WOOD SCREWS");
            app.Run("scan 062045100398 LABEL-TYPE-UPCA");
            app.Expect("to device");
            // The app closes in the middle of receiving, so the scanned line stays on the device.
            app.Restart();

            app.Run("tap Settings", "tap Utilities", "tap Database", "tap Delete Items", "answer Yes");
            // Delete Items reports 0 here, and the saved G2001 line is still listed afterwards.
            app.Expect("Deleted 0");
            app.Run("tap Show All");
            app.Expect("1 Order Items in total.");
            string screen = app.Run("tap Group ID: G2001");
            Assert.Contains("Scanned 1 of 1 items in Group G2001", screen);
            // The item row shows the saved line's own values, not the column captions.
            Assert.Contains("| Scanned | 1000039 |", screen);
            app.Run("tap Delete Session", "answer Yes");
            app.Expect("Deleted Locally Saved Items in G2001");
            // Opens the app's SQLite file directly to confirm that both tables are empty after
            // Delete Session.
            using var db = new SQLiteConnection(Path.Combine(app.Home, "Documents", "Inventory.db3"));
            Assert.Equal(0, db.Table<PalmItem>().Count());
            Assert.Equal(0, db.Table<PalmSession>().Count());
        }

        /// <summary>Expects a machine without Zebra's Enterprise Home Screen file (the test writes nothing there).</summary>
        [Fact]
        public void KioskModeWithoutTheDevicesFileShowsTheAppsErrorAndTheScanReachesTheInterpreter()
        {
            using var app = new AppSession();
            app.Run("tap Settings", "tap Utilities", "tap Kiosk Mode");
            // Without that file, the Kiosk Mode button shows the error. The KIOSKMODE:ON scan is
            // then logged in the single datalayer log as not interpreted.
            app.Expect("Kiosk Error: Cannot find /enterprise/usr/enterprisehomescreen.xml");
            app.Run("tap Close", "tap Close", "scan KIOSKMODE:ON LABEL-TYPE-QRCODE");
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(app.Home, ".local", "share"), "datalayer*.log").Single());
            Assert.Contains("Cannot find /enterprise/usr/enterprisehomescreen.xml: Command not interpreted:KIOSKMODE:ON", log);
        }
    }
}
