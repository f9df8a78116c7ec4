/*
 * Builds a shelf label for an inventory item and sends it to a Bluetooth printer as ZPL, IPL or
 * plain text, depending on the BTPrinterLanguage setting. PrintLabel checks the item, picks the
 * barcode data (a UPC, the item number or a placeholder) and then formats the label with a
 * generator. The generator is built fresh from settings on each property access. Every send goes
 * through SendBTData, which gets the platform printer service and passes the configured printer
 * name. For IPL, an instance flag controls when a layout is sent ahead of the label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using LanvaTix.Data;
using LanvaTix.Models;

namespace LanvaTix
{
    public class LabelMan
    {
        public LabelMan(DataLayer repo)
        {
            dataSource = repo;
        }

        /// <summary>
        /// Returns the printer service's reply to the final label send. The item, item number and
        /// Bluetooth checks all throw before any setting is read.
        /// </summary>
        public async Task<string> PrintLabel(InventoryItemPlus item, string preferredBarcode)
        {
            if (item == null)
            {
                throw new ArgumentNullException("Item");
            }

            if (item.ItemNumber == null)
            {
                throw new ArgumentNullException("Item.ItemNumber");
            }

            if (item.ItemNumber == String.Empty)
            {
                throw new ArgumentException("Item.ItemNumber is empty");
            }

            if (!dataSource.BlueToothIsAvailable)
            {
                throw new Exception("No BlueTooth Connection.");
            }

            var labelLanguage = dataSource.SettingValue("BTPrinterLanguage"); // ZPL or IPL
            string barcodeData = "";
            bool barcodeDataIsUPC = false;
            var partHumanReadBcode = "";
            var alwaysUseUPC = dataSource.SettingValueBoolean("ShelfLabelAlwaysUseUPC");

            // When Barcodes is null, UPCs is null and the lifted comparison UPCs?.Count > 0 is
            // false, so the item-number branch runs instead.
            var UPCs = item.Barcodes?.Where(w => w.CodeType == "B").ToList();
            if (UPCs?.Count > 0 && alwaysUseUPC)
            {
                // An exact match on preferredBarcode takes priority over the fallback choice
                // below.
                var upc = UPCs?.FirstOrDefault(w => w.Data.Equals(preferredBarcode));
                if (upc == null)
                {
                    // For example, with UPCs "012345678905", "400000000017" and "078742012345",
                    // this picks "078742012345".
                    upc = UPCs?.LastOrDefault(w => !w.Data.StartsWith("4")) ?? UPCs?.FirstOrDefault(); // use the last UPC that doesn't start with "4" unless they're all Ecoms
                }
                barcodeData = upc.Data;
                barcodeDataIsUPC = true;
                // Keeps the last six digits of a 12-digit code: "12345" pads to "000000012345" and
                // becomes "012345". Data longer than 12 is not padded, so "0123456789012" becomes
                // "6789012".
                partHumanReadBcode = barcodeData.PadLeft(12, '0').Substring(6);
            }
            else if (item.ItemNumber.Length <= 16)
            {
                // Item numbers of up to 16 characters are encoded directly, with no human-readable
                // part.
                barcodeData = item.ItemNumber;
            }
            else
            {
                barcodeData = "SKUTooLong";
                partHumanReadBcode = "SKU>16";
            }

            /***********************************
             * Now build the ZPL/IPL Label
            ***********************************/
            var label = "";

            // Any value other than zpl or ipl, after trimming and lowercasing, falls through to
            // the plain-text label.
            switch (labelLanguage.ToLower().Trim())
            {
                case "zpl":
                    int originX = 0;
                    int originY = 10;
                    var labelOrigin = dataSource.SettingValue("BTLabelOrigin");
                    // A setting of "20,30" gives originX 20 and originY 30. Without a comma, the
                    // defaults 0 and 10 stay.
                    if (labelOrigin.Contains(","))
                    {
                        originX = int.Parse(labelOrigin.Split(',')[0]);
                        originY = int.Parse(labelOrigin.Split(',')[1]);
                    }

                    var defaultFont = dataSource.SettingValue("DefaultFontZ");
                    var shelfLabelInvert = dataSource.SettingValueBoolean("ShelfLabelInvert");
                    var shelfLabelAvoidLogoArea = dataSource.SettingValueBoolean("ShelfLabelAvoidLogo");
                    var printPrice = dataSource.SettingValueBoolean("PrintPrice");
                    var printMinMax = dataSource.SettingValueBoolean("PrintMinMax");
                    var printQtyOnHand = dataSource.SettingValueBoolean("PrintQtyOnHand");

                    // The clamps below force each scale into 10..500: 5 becomes 10 and 750 becomes
                    // 500.
                    var scaleX = double.Parse(dataSource.SettingValue("ScaleX"));
                    var scaleY = double.Parse(dataSource.SettingValue("ScaleY"));
                    scaleX = scaleX < 10 ? 10 : scaleX;
                    scaleX = scaleX > 500 ? 500 : scaleX; // limit to 5x
                    scaleY = scaleY < 10 ? 10 : scaleY;
                    scaleY = scaleY > 500 ? 500 : scaleY; // limit to 5x

                    // The ZPL generator receives alwaysUseUPC rather than the barcodeData chosen
                    // above.
                    label = ZebraLabelGenerator.Label(item, originX, originY, shelfLabelInvert, shelfLabelAvoidLogoArea, printPrice, printMinMax, printQtyOnHand, alwaysUseUPC, defaultFont, scaleX, scaleY);
                    break;
                case "ipl":
                    // The layout is sent on the first IPL label from this instance and again for
                    // every item number of 10 or more characters. Its reply is discarded, so only
                    // the label send's reply is returned.
                    if (!layoutHasBeenSet || item.ItemNumber.Length >= 10) // ugly hack to handle switching bin type
                    {
                        layoutHasBeenSet = true;
                        string layoutLabel = IntermecLabelGenerator.GetIPLLayout(item.ItemNumber);
                        var result = await SendBTData(layoutLabel);
                    }
                    label = IntermecLabelGenerator.GetIPLLabelFromItem(item, barcodeData, partHumanReadBcode, barcodeDataIsUPC);
                    break;
                default:
                    // Builds four lines: two descriptions, price plus unit, and then the
                    // human-readable part followed by "BC:" and the barcode data.
                    label = item.Description1 + $"{Environment.NewLine}";
                    label = label + item.Description2 + $"{Environment.NewLine}";
                    label = label + item.PriceFormatted + " " + item.Unit + $"{Environment.NewLine}";
                    label = label + partHumanReadBcode + "BC:" + barcodeData;
                    break;
            }

            return await SendBTData(label);
        }

        /// <summary>
        /// Returns a new generator on each access, so no generator state carries over between
        /// labels.
        /// </summary>
        private ZebraLabelGenerator2 ZebraLabelGenerator => new ZebraLabelGenerator2();

        /// <summary>
        /// Settings keys combine "Bin" with the printer language, so "IPL" reads
        /// "BinIPLDescription", "BinIPLPrice" and so on. The top-of-form adjustment always uses the
        /// fixed IPL key.
        /// </summary>
        private IntermecLabelGenerator IntermecLabelGenerator
        {
            get
            {
                var labelLanguage = dataSource.SettingValue("BTPrinterLanguage");
                var prefix = "Bin" + labelLanguage;
                var desc1 = dataSource.SettingValue(prefix + "Description");
                var desc2 = dataSource.SettingValue(prefix + "Description2");
                var price = dataSource.SettingValue(prefix + "Price");
                var priceFmt = dataSource.SettingValue(prefix + "PriceFormat");
                var unit = dataSource.SettingValue(prefix + "Unit");
                var itemNbr = dataSource.SettingValue(prefix + "ItemNumber");
                var itemBC = dataSource.SettingValue(prefix + "ItemNumberBarcode");
                var upcBC = dataSource.SettingValue(prefix + "UPCBarcode");
                var humanRead = dataSource.SettingValue(prefix + "PartHumanRead");
                var topOfForm = dataSource.SettingValueInt("BinIPLTopOfFormAdjust");

                return new IntermecLabelGenerator(desc1, desc2, price, priceFmt, unit, itemNbr, itemBC, upcBC, humanRead, topOfForm);
            }
        }

        /// <summary>
        /// Every command and label goes to the printer named by BTPrinterPartName.
        /// </summary>
        private async Task<string> SendBTData(string data)
        {
            return await DependencyService.Get<IBluetoothPrinter>().PrintBTAsync(data, dataSource.SettingValue("BTPrinterPartName"));
        }

        public async Task<string> CalibrateZebra()
        {
            return await SendBTData(CalibrateString());
        }

        /// <summary>
        /// Changing the media type is followed by a calibration, and the reply from the calibration
        /// replaces the first reply.
        /// </summary>
        public async Task<string> SetLabelTypeBlackMark()
        {
            var res = await SendBTData(SetLabelTypeBlackMarkString());
            res = await CalibrateZebra();
            return res;
        }

        public async Task<string> SetLabelTypeGapSense()
        {
            var res = await SendBTData(SetLabelTypeGapSenseString());
            res = await CalibrateZebra();
            return res;
        }

        public string CalibrateString()
        {
            return "~jc^xa^jus^xz";
        }

        /// <summary>
        /// ^MNM selects mark sensing and ^MNW selects web (gap) sensing in ZPL media tracking.
        /// </summary>
        public string SetLabelTypeBlackMarkString()
        {
            return "^XA^MNM^XZ";
        }

        public string SetLabelTypeGapSenseString()
        {
            return "^XA^MNW^XZ";
        }

        public async Task<string> EnableLabelTearoff(int dots)
        {
            // The six command strings are joined with no separator. With dots set to 40, the third
            // becomes "<STX><SI>D40;<ETX>".
            List<string> tearmodeCommands = new List<string>() { "<STX>R;<ETX>", "<STX><SI>R1;<ETX>", $"<STX><SI>D{dots};<ETX>", "<STX><ESC>O;<ETX>", "<STX><ESC>p;<ETX>", "<STX><BS><ETX>" };
            return await SendBTData(string.Join("", tearmodeCommands));
        }

        private DataLayer dataSource;
        /// <summary>
        /// Stays true for the lifetime of this instance once an IPL layout has been sent.
        /// </summary>
        private bool layoutHasBeenSet = false;

    }
}
