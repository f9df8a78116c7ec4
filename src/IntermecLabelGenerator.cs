using System.Collections.Generic;
using LanvaTix.Models;

namespace LanvaTix;

public class IntermecLabelGenerator
{
    string descProperties;
    string desc2Properties;
    string priceProperties;
    string priceFormat;
    string unitProperties;
    string item1Properties;
    string barcodeProperties;
    string barcodeUPCProperties;
    string partHumanReadProperties;
    int topOfFormAdjust;
    bool layoutSent;

    public IntermecLabelGenerator(string descProperties, string desc2Properties, string priceProperties, string priceFormat, string unitProperties, string item1Properties, string itemBarcodeProperties, string itemBarcodeUPCProperties, string partHumanReadProperties, int topOfFormAdjust)
    {
        this.descProperties = descProperties;
        this.desc2Properties = desc2Properties;
        this.priceProperties = priceProperties;
        this.priceFormat = priceFormat;
        this.unitProperties = unitProperties;
        this.item1Properties = item1Properties;
        barcodeProperties = itemBarcodeProperties;
        barcodeUPCProperties = itemBarcodeUPCProperties;
        this.partHumanReadProperties = partHumanReadProperties;
        this.topOfFormAdjust = topOfFormAdjust;
    }

    public string GetIPLLayout(string itemNumber)
    {
        List<LabelElement> labelElements = new();

        labelElements.Add(new LabelElement("Desc1", descProperties, 39));
        labelElements.Add(new LabelElement("Desc2", desc2Properties, 39));
        LabelElement labelElement = new LabelElement("999.99", priceProperties, 10);
        labelElement.FormatString = priceFormat;
        labelElements.Add(labelElement);
        labelElements.Add(new LabelElement("EA", unitProperties, 5));
        labelElements.Add(new LabelElement(itemNumber, item1Properties, 18));
        labelElements.Add(new LabelElement(itemNumber, barcodeProperties, 18));
        labelElements.Add(new LabelElement("NoText", barcodeUPCProperties, 18));
        labelElements.Add(new LabelElement("PartHu", partHumanReadProperties, 8));

        string returnString;
        returnString = "<STX><ESC>C<ETX>";  //clear print buffer
        returnString += "<STX><ESC>P<ETX>";  //position at start of print buffer
        returnString += "<STX>E4;F4;<ETX>";        //turn off "nRead" prompt and turn off DPM feature.

        // Each element receives its position in the list, so reordering the additions above
        // changes the index passed to IPL_Layout.
        int elementCount = 0;
        foreach (LabelElement le in labelElements)
        {
            returnString += le.IPL_Layout(elementCount);
            elementCount++;
        }
        // Sent after every layout command, so the printer goes on-line only once the whole layout
        // is in the buffer.
        returnString += "<STX>R;<ETX>";  //go on-line

        return returnString;
    }

    /// <summary>
    /// Fills the fields of the layout from GetIPLLayout in the order it adds them, each value ended
    /// by a carriage return. Only one of the two barcode fields gets data: the UPC when the
    /// barcode is one, else the Code 128 of the item barcode.
    /// </summary>
    public string GetIPLLabelFromItem(InventoryItemPlus item, string barcodeData, string partHumanRead, bool barcodeDataIsUPC)
    {
        List<string> fieldValues = new()
        {
            item.Description1,
            item.Description2,
            item.Price.ToString(priceFormat),
            item.Unit,
            item.ItemNumber,
            barcodeDataIsUPC ? "" : Code128(barcodeData),
            barcodeDataIsUPC ? barcodeData : "",
            partHumanRead
        };

        string returnString;
        returnString = "<STX><ESC>E4<ETX>";  //select the format the layout created
        returnString += "<STX><CAN><ETX>";   //clear the field data of the last label
        returnString += "<STX>" + string.Join("<CR>", fieldValues) + "<CR><ETB><ETX>";  //fill the fields and print

        return returnString;
    }

    /// <summary>
    /// Wraps the text for a barcode font with a start character, a weighted modulo-103 check
    /// character and a stop character. Example: for "A", the value is 33, 104 + 33 = 137, 137 % 103
    /// = 34, so the check character is 'B'.
    /// </summary>
    public static string Code128(string code128String)
    {
        // Algorithm See:  http://en.wikipedia.org/wiki/Code_128
        int code128Check = 104;             // Start B
        int i;
        char[] code128charArray = code128String.ToCharArray();   // Convert to ASCII values
        for (int m = 0; m <= code128String.Length - 1; m++)
        {
            i = code128charArray[m];
            // In set B, ASCII 32–126 map to values 0–94, and other characters give values outside
            // that range.
            i -= 32;
            code128Check += (m + 1) * (i);           // Multiply Code128 values by position
        }
        code128Check = code128Check % 103;         // Compute the modulo 103
        // Check values 95–102 have no printable ASCII character after adding 32, so they map to
        // 195–202 instead.
        if (code128Check <= 94)
        {
            code128Check += 32;  // Convert to ASCII value of Check Value   
        }
        else
        {
            code128Check = code128Check + 100;       // Convert to ASCII value of Check Value  			
        }
        // These are the Start B and Stop characters as this barcode font encodes them.
        char _start = (char)204;
        char _stop = (char)206;
        char code128CheckASCII = (char)code128Check;
        return _start + code128String + code128CheckASCII + _stop;
    }
}
