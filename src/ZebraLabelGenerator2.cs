/*
 * Builds a ZPL label string for one inventory item. Label hands its arguments to FormatSettings,
 * which stacks text fields from the top down by moving a running Y origin, with every size and
 * offset multiplied by clamped scale factors. FieldBarcodeSettings then adds either a UPC text and
 * barcode pair or a Code 128 barcode of the item number, moving the same Y origin by ref. The
 * fields' print strings are joined and wrapped in the ZPL start and end commands, with the
 * orientation command placed first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LanvaTix
{
    class ZebraLabelGenerator2
    {
        /// <summary>
        /// ^XA opens a ZPL label format and ^XZ closes it; every string Label returns sits between
        /// them.
        /// </summary>
        string BOF { get { return "^XA"; } }
        string EOF { get { return "^XZ"; } }
        /// <summary>
        /// Alignment codes given to each field; only the Price field uses alignRight.
        /// </summary>
        int alignLeft = 0;
        int alignRight = 1;

        /// <summary>
        /// x and y are the unscaled label origin in dots, and scalex and scaley are percentages. A
        /// null item throws before any layout work.
        /// </summary>
        public string Label( Models.InventoryItemPlus item, int x, int y, bool invert, bool avoidLogo, bool printPrice, bool printMinMax, bool printQty, bool useUPC, string defaultFont, double scalex, double scaley)
        {
            if (item == null) { throw new ArgumentNullException(nameof(item)); }

            var fields = FormatSettings(item, x, y, avoidLogo, printPrice, printMinMax, printQty, useUPC, defaultFont, scalex, scaley);
            var pj = string.Join(Environment.NewLine, fields.Select(s=> s.PrintJobString()));
            // The ^PO command goes right after ^XA, so the orientation covers every field that
            // follows.
            return BOF + invertZPL(invert) + pj + EOF;
        }

        List<ZebraLabelFieldSettings> FormatSettings(Models.InventoryItemPlus invItem, double labelOriginX, double labelOriginY, bool avoidLogo, bool printPrice, bool printMinMax, bool printQty, bool useUPC, string defaultFont, double scalex, double scaley)
        {
            // 100 means unchanged size, so 50 halves every height and offset.
            scalex /= 100.0;//input is percent
            scaley /= 100.0;

            // Limits each factor to 0.1 through 2: an input of 5 gives 0.1 and an input of 250
            // gives 2.
            scalex = scalex < 0.1 ? 0.1 : scalex > 2 ? 2 : scalex;
            scaley = scaley < 0.1 ? 0.1 : scaley > 2 ? 2 : scaley;

            var fields = new List<ZebraLabelFieldSettings>(); 
            var fieldvals = new List<string>();

            double fldgap = 2 * scaley;//the vertical spacing between lines
            // The 24-dot logo offset only shifts Desc1 and Desc2, because later fields use
            // labelOriginX directly.
            double logoOffset = avoidLogo ? 24 : 0;
            string fnt = defaultFont;

            double desc1h = 25 * scaley;            
            var desc1len = invItem.Description1.Length;
            var ratio1 = 32.0 / desc1len;
            // Only descriptions of 30 or more characters shrink. A 40-character Description1 at
            // 100% gives 25 * 32 / 40 = 20 dots, and shorter text keeps 25, so the division by a
            // zero length is never used.
            if (desc1len >= 30)
            {
                desc1h = (int)(desc1h * ratio1);
            }
            

            // The origin is scaled after the heights are computed, so the whole layout moves in
            // proportion to the scale.
            labelOriginX *= scalex; labelOriginY *= scaley; //change location relative to scale factor

            double fieldOriginX = labelOriginX + logoOffset;
            double fieldOriginY = labelOriginY;
            fields.Add(new ZebraLabelFieldSettings("Desc1", fieldOriginX,fieldOriginY,desc1h,fnt,"T",alignLeft, invItem.Description1));
            // value is bottom of the above field
            fieldOriginX = fieldOriginX;
            fieldOriginY = fieldOriginY + desc1h + fldgap;

            double desc2h = 25 * scaley;
            var desc2len = invItem.Description2.Length;
            if (desc2len >= 30)
            {
                // Same rule as Desc1: 60 characters at 100% gives (int)(25 * 32 / 60) = 13.
                desc2h = (int)(desc2h * 32.0 / desc2len);
            }
            // Desc2 Details Starting on Left 
            fields.Add(new ZebraLabelFieldSettings("Desc2", fieldOriginX, fieldOriginY, desc2h, fnt,"T", alignLeft, invItem.Description2));

            // At 100% with short descriptions, the detail row starts 25 + 2 + 5 = 32 dots below
            // Desc2's top.
            fieldOriginY = fieldOriginY + desc2h + fldgap + (5 * scaley); //extra space before the detail lines

            bool printQtyMinMax = printMinMax || printQty;
            if ( printQtyMinMax)
            {
                //Size of the detail lines
                var fldh = 24 * scaley;

                // Building the concatenated string
                string fldv = "";
                // Quantity comes first with a trailing space, so printing both gives text such as
                // "Q:5 MM:2/10".
                if (printQty) { fldv += printQty ? $"Q:{invItem.QuantityOnHand} " : ""; }
                if (printMinMax) { fldv += printMinMax ? $"MM:{invItem.Minimum}/{invItem.Maximum}" : "";}

                // These 5 dots are not scaled and are added only when the detail line prints.
                // MinMax does not advance Y, so Price and Unit share its row.
                fieldOriginY += 5;//offset here, so X,Y placement setting on Minmax and Price are the same 
                fields.Add(new ZebraLabelFieldSettings("MinMax", labelOriginX, fieldOriginY, fldh, fnt, "T", alignLeft, fldv));
            }

            // Price is right-aligned at 290 and Unit is left-aligned at 300. When printPrice is
            // false, both fields are still added with empty text.
            double price_x = labelOriginX + 290 * scalex;
            double price_h = 55 * scaley;
            string price_fnt = defaultFont;
            fields.Add(new ZebraLabelFieldSettings("Price",price_x, fieldOriginY, price_h, price_fnt, "T",alignRight, printPrice ? invItem.PriceFormatted : ""));

            double unit_x = labelOriginX + 300 * scalex;
            double unit_h = 40 * scaley;
            string unit_fnt = defaultFont;
            fields.Add(new ZebraLabelFieldSettings("Unit", unit_x, fieldOriginY, unit_h, unit_fnt, "T", alignLeft, printPrice ? invItem.Unit : ""));

            double len = invItem.ItemNumber.Length;
            bool needAdjustedFont = len >= 12;
         
            fieldOriginX = labelOriginX;
            // value should be bottom of the price field 
            fieldOriginY = fieldOriginY + unit_h + fldgap;
       
            double itemNumber_h = 28 * scaley;
            string itemNumber_fnt = defaultFont;
            // An item number of 12 or more characters shrinks by 10 / length: 14 characters at
            // 100% gives 28 * 10 / 14 = 20 dots.
            if (needAdjustedFont)
            {
                itemNumber_h = (itemNumber_h * 10) / len;
            }
            fields.Add(new ZebraLabelFieldSettings("ItemNumber", fieldOriginX, fieldOriginY, itemNumber_h, itemNumber_fnt, "T",alignLeft, invItem.ItemNumber));
            fieldOriginY = fieldOriginY + itemNumber_h + fldgap;

            // fieldOriginY comes back below the barcode.
            fields.AddRange(FieldBarcodeSettings(invItem,useUPC, labelOriginX, ref fieldOriginY, scalex, scaley));

            return fields;
        }

        /// <summary>
        /// Both BarcodeUPC and BarcodeC128 get printed, but one is always blank
        /// </summary>
        List<ZebraLabelFieldSettings> FieldBarcodeSettings(Models.InventoryItemPlus item, bool UseUPC, double labelOriginX, ref double fieldOriginY, double scaleX,double scaleY)
        {
            List<ZebraLabelFieldSettings> fields = new List<ZebraLabelFieldSettings>();

            // Keeps barcodes with CodeType "B". A null Barcodes list leaves bcUPC null, which
            // falls through to Code 128.
            var bcUPC = item.Barcodes?.Where(w => w.CodeType == "B")?.ToList();

            bool hasBarcodeUPC = bcUPC != null && bcUPC.Count > 0;
            // This uses the same 12-character threshold as the item number shrink in
            // FormatSettings.
            bool needAdjustedFont = item.ItemNumber.Length >= 12;//can print Barcodes based on Item Number length
           
            if (hasBarcodeUPC && UseUPC)
            {
                var test = bcUPC.FirstOrDefault(w => !w.Data.StartsWith("4"));
                var bc = test ?? bcUPC[0];//try to use non-weigh barcodes first

                // The data is padded to 12 digits and the last 6 are taken: "12345" becomes
                // "000000012345" and then "012345". Data longer than 12 characters yields more
                // than 6.
                string bcUPCDisplayTxt = bc.Data.PadLeft(12, '0').Substring(6);
                                                                                                           //first thing printed on label
                double partUPC_x = labelOriginX + 3 * scaleX;
                double partUPC_h = 20 * scaleY;
                string partUPC_fnt = "0";                          
                var fldPartNumber = new ZebraLabelFieldSettings("PartUPC",partUPC_x, fieldOriginY,partUPC_h, partUPC_fnt,"T",alignLeft, bcUPCDisplayTxt);
                fields.Add(fldPartNumber);

                double barcodeUPC_x = labelOriginX + 140 * scaleX;
                double barcodeUPC_h = 28 * scaleY;
                bool isExtendedBarcode = bc.Data.Length == 13;
                // 13-character data selects code "E" and any other length selects "U", passed with
                // field type "B".
                string barcodeUPC_fnt = isExtendedBarcode ? "E" : "U";                
                var fldBarcodeUpc = new ZebraLabelFieldSettings("BarcodeUPC",barcodeUPC_x,fieldOriginY,barcodeUPC_h,barcodeUPC_fnt, "B",alignLeft,bc.Data);
                fields.Add(fldBarcodeUpc);
                fieldOriginY = fieldOriginY + barcodeUPC_h + 2 * scaleY;
            }
            else
            {

                //use Barcode128
                double barcode128_x = labelOriginX + (needAdjustedFont ? 100 : 160) * scaleX;
                double barcode128_h = (needAdjustedFont ? 30 : 40) * scaleY;
                string barcode128_fnt = "C";
                var fldBarcodeC128 = new ZebraLabelFieldSettings("Barcode128", barcode128_x, fieldOriginY, barcode128_h, barcode128_fnt, "B", alignLeft,item.ItemNumber);
                fields.Add(fldBarcodeC128);
                fieldOriginY = fieldOriginY + barcode128_h + 2 * scaleY;
            }

            return fields;
        }

        /// <summary>
        /// returns an origin ZPL string based on a System.Drawing.Point
        /// could be added to the label to indicate where the origin is, and what is the offset
        /// this might be useful in testing the label font.
        /// </summary>
        string originZPL(Point origin) { return $"^LH{origin.X},{origin.Y}"; }
        /// <summary>
        /// ^LH sets the label home, the point all field positions are measured from.
        /// </summary>
        string originZPL(int x, int y) { return $"^LH{x},{y}"; }

        /// <summary>
        /// This sets the label field to invert by rotating the field 180
        /// then changing the origin to the lower-right
        /// </summary>
        string invertZPL(bool invert) { return "^PO" + (invert ? "I" : "N"); }
        /// <summary>
        /// Uses 203 dots per inch, so 4 inches gives ^PW812. Convert.ToInt32 rounds to the nearest
        /// whole dot.
        /// </summary>
        string labelWidthDotsZPL(double inches) { return $"^PW{Convert.ToInt32(inches * 203)}"; }
    }
}
