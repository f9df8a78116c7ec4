using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>Shelf labels on the paired Bluetooth printer (ZPL or IPL by setting) and the printer settings.</summary>
    public class LabelPrintTests
    {
        /// <summary>Signed in, with a printer of that name paired and the item on the Live Inventory screen.</summary>
        static AppSession AtTheItem(string printer, params (string name, string value)[] settings)
        {
            var app = new AppSession();
            StandIns.Phone.PrinterName = printer;
            app.Connect();
            app.SignIn();
            app.Expect("Signed in as Alice Manager");
            foreach (var (name, value) in settings)
                app.Run("tap Settings", "tap Settings", $"tap {name}", $"type entryDefaultValue {value}", "tap Save", "tap Close");
            app.Run("tap Live Inventory", "scan 062045100138");
            app.Expect("CLAW HAMMER 16OZ");
            return app;
        }

        static List<string> Printed(AppSession app)
        {
            // Substring(10) strips the "[printer] " prefix, which is exactly 10 characters long.
            lock (app.Device) return app.Device.Where(d => d.StartsWith("[printer] ")).Select(d => d.Substring(10)).ToList();
        }

        [Fact]
        public void ZplLabelFromTheItemScreenCarriesTheItemsNumberPriceAndBarcode()
        {
            // With no settings given, this printer name is accepted and the label goes out in ZPL.
            using var app = AtTheItem("XXZKJ204512");
            app.Run("tap Label");
            app.Expect("Data sent");
            string zpl = Assert.Single(Printed(app));
            Assert.StartsWith("^XA^POI^FO0,10,0^CF0,25^FDCLAW HAMMER 16OZ^FS", zpl);
            // The price 19.99, item number 1000013 and UPC 062045100138 each appear as their own
            // ZPL field.
            foreach (var field in new[] { "^FD19.99^FS", "^FD1000013^FS", "^BUN,28,Y,N^FD062045100138^FS" })
                Assert.Contains(field, zpl);
            Assert.EndsWith("^XZ", zpl);
        }

        [Fact]
        public void IplLabelFromTheItemScreenFollowsItsLayout()
        {
            // The part name PB32 matches the paired name PB32-4471, and the language setting
            // switches output to IPL.
            using var app = AtTheItem("PB32-4471", ("BTPrinterPartName", "PB32"), ("BTPrinterLanguage", "IPL"));
            app.Run("tap Label");
            app.Expect("Data sent");
            var sent = Printed(app);
            // IPL goes out as two sends: a layout block and then a data block carrying the item's
            // text, price, unit, number and barcode fields.
            Assert.Equal(2, sent.Count);
            Assert.StartsWith("<STX><ESC>C<ETX><STX><ESC>P<ETX>", sent[0]);
            Assert.EndsWith("<STX>R;<ETX>", sent[0]);
            Assert.Equal("<STX><ESC>E4<ETX><STX><CAN><ETX><STX>CLAW HAMMER 16OZ<CR>FIBERGLASS HANDLE<CR>19.99<CR>EA<CR>1000013<CR><CR>062045100138<CR>100138<CR><ETB><ETX>", sent[1]);
        }

        [Fact]
        public void PrinterSettingsSendTheirCommandsAndChangeTheNextLabel()
        {
            using var app = AtTheItem("XXZKJ204512");
            app.Run("tap Close", "tap Settings", "tap Printer Settings", "tap Calibrate", "tap Black Mark");
            // Calibrate sends one command; Black Mark sends its media command and then the
            // calibrate command again, giving three in all.
            Assert.Equal(new[] { "~jc^xa^jus^xz", "^XA^MNM^XZ", "~jc^xa^jus^xz" }, Printed(app));

            // Settings made here carry over to the next label: Invert changes ^POI to ^PON, Origin
            // Left 20 moves the first field to x=20, Min/Max adds "MM:4/20" from the item's
            // minimum 4 and maximum 20, and the price is dropped.
            app.Run("toggle Print Price", "toggle Print Min/Max", "toggle Invert", "type Origin Left 20", "tap Close", "tap Close", "tap Live Inventory", "scan 062045100138");
            app.Expect("CLAW HAMMER 16OZ");
            app.Run("tap Label");
            app.Expect("Data sent");
            string zpl = Printed(app).Last();
            Assert.StartsWith("^XA^PON^FO20,10,0^CF0,25^FDCLAW HAMMER 16OZ^FS", zpl);
            Assert.Contains("^FDMM:4/20^FS", zpl);
            Assert.Contains("^FO310,74,1^CF0,55^FD^FS", zpl);
            Assert.DoesNotContain("19.99", zpl);
        }

        [Fact]
        public void WithoutAMatchingPrinterTheAppSaysNoPrinterAndNothingPrints()
        {
            using var app = AtTheItem(null);
            app.Run("tap Label");
            app.Expect("No Printer");

            // The phone now has a printer paired, but the part name set below is QL4, which this
            // name does not match, so printing still finds no printer.
            StandIns.Phone.PrinterName = "XXZKJ204512";
            app.Run("tap Close", "tap Settings", "tap Settings", "tap BTPrinterPartName", "type entryDefaultValue QL4", "tap Save", "tap Close");
            app.Run("tap Live Inventory", "scan 062045100138");
            // The earlier No Printer message is gone once the item is shown again.
            Assert.DoesNotContain("No Printer", app.Expect("CLAW HAMMER 16OZ"));
            app.Run("tap Label");
            app.Expect("No Printer");
            Assert.Empty(Printed(app));
        }
    }
}
