using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvaTix.Models
{
    /// <summary>
    /// One field on a shelf label: its text, its type (1 text, 2 barcode, 3 line, 4 box), its font,
    /// its size and its place. It can be saved and loaded as a setting string and turned into a
    /// printer layout command.
    /// </summary>
    public class LabelElement
    {
        #region fields
        private string _text = "Testing";
        public int ElementType = 1;
        public string FormatString = "";
        public string FontName = "c1";
        public int FontSize = 10;
        public int Left = 10;
        public int Top = 10;
        public int Width = 10;
        public int Height = 10;
        public int MaxDataWidth = 39;
        #endregion
        #region properties
        /// <summary>
        /// If the FormatString is not empty, the text will be
        /// formatted.  Can be a string format for a decimal number,
        /// or a date string.
        /// </summary>
        public string Text { 
            get
            {
                // With a FormatString set, _text must parse as a number. An empty _text is stored
                // back as "0", and any other text that is not a number throws.
                if(FormatString.Length > 0)
                {
                    // format the string
                    if (_text.Length == 0)
                        _text = "0";
                    double d = double.Parse(_text);
                    return d.ToString(FormatString);
                }
                else
                    return _text;
            }
            // Stores the raw text; formatting happens only on read.
            set => _text =value; }
        #endregion
        public LabelElement(string newText, 
            int newElementType, 
            string newFontName, 
            int newFontSize, 
            int newWidth, 
            int newHeight,
            int newLeft,
            int newTop)
        {
            Text = newText;
            ElementType = newElementType;
            FontName = newFontName;
            FontSize = newFontSize;
            Width = newWidth;
            Height = newHeight;
            Left = newLeft;
            Top = newTop;
        }
        /// <summary>
        /// Fields separated by '/' are: ElementType,FontName,FontSize,Width,
        ///     Height,Left,Top
        /// </summary>
        public string SettingValue { 
            get
            {
                // The field order here must match the parse order in the setter below, or saved
                // settings load into the wrong fields.
                return String.Format("{0}/{1}/{2}/{3}/{4}/{5}/{6}",
                    ElementType,FontName,FontSize,Width,Height,Left,Top);
            }
            set
            {
                // Needs at least seven '/'-separated fields with integers where shown; fewer
                // fields or bad numbers throw.
                List<string> fields = value.Split('/').ToList();
                ElementType = int.Parse(fields[0]);
                FontName = fields[1];
                FontSize = int.Parse(fields[2]);
                Width = int.Parse(fields[3]);
                // for barcodes, a wide width must be 2
                if (ElementType == 2 && Width > 5)
                    Width = 2;
                Height = int.Parse(fields[4]);
                Left = int.Parse(fields[5]);
                Top = int.Parse(fields[6]);
                // Long texts are shifted or scaled down to fit the label.
                if (Text.Length > 10)
                {
                    if (ElementType == 2)
                    {
                        int shift = 0;
                        if (FontName.Equals("c6", StringComparison.OrdinalIgnoreCase))
                        {
                            // On a c6 barcode, text of 15 or more characters narrows the bars to 1
                            // instead of shifting. Text of 12 to 14 characters moves it left by
                            // 50, and text of exactly 11 by 60.
                            if (Text.Length >= 15)
                            {
                                shift = 0;
                                Width = 1;
                            }
                            else if (Text.Length >= 12)
                                shift = 50;
                            else if (Text.Length >= 10)
                                shift = 60;
                            Left -= shift;
                        }
                    }
                    else
                    {
                        double scale = 1;
                        // Narrow fields (MaxDataWidth under 20) shrink text of 12 or more
                        // characters to 0.6, and 15 or more to 0.5. Wider fields shrink text of 28
                        // or more to 0.8, and 35 or more to 0.7.
                        if (MaxDataWidth < 20)
                        {
                            if (Text.Length >= 15)
                                scale = 0.5;
                            else if (Text.Length >= 12)
                                scale = 0.6;
                            else if (Text.Length >= 10)
                                scale = 0.6;
                        }
                        else if (Text.Length >= 35)
                            scale = 0.7;
                        else if (Text.Length >= 28)
                            scale = 0.8;
                        if (scale != 1)
                        {
                            // Truncates, for example FontSize 10 at scale 0.6 becomes 6.
                            FontSize = (int)(FontSize * scale);
                            Width = (int)(Width * scale);
                            Height = (int)(Height * scale);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Set MaxDataWidth before SettingValue, because the setting parse picks its scale from it.
        /// </summary>
        public LabelElement(string newText, string setting, int maxLength)
        {
            // ElementType,FontName,FontSize,Width, Height,Left,Top
            Text = newText;
            MaxDataWidth = maxLength;
            SettingValue = setting;
        }

        string STX() {
            return "<STX>";
        }
        string ETX() {
            return "<ETX>";
        }
        char ESC() { return (char)27; }
        char GS() { return (char)29; }

        //IPL_Layout builds a layout inside <stx> and <etx> characters.
        public string IPL_Layout(int fieldNumber) {

            string cmd = STX();
            switch(ElementType)
            {
                case 1:
                    cmd += "H";   //text
                    break;
                case 2:
                    cmd += "B";   //barcode
                    break;
                case 3:
                    cmd += "L"; //line
                    break;
                case 4:
                    cmd += "W"; //box
                    break;
            }
            cmd += String.Format("{0}", fieldNumber);
            cmd += ";";
            // X is taken as 460 minus Left, so Left is measured from the other edge. Left 10 gives
            // 450.
            cmd += String.Format("o{0},{1};", Top, 460-Left);
            cmd += "f1;" + FontName + ";";
            cmd += "h" + Height.ToString() + ";";
            // If it's a barcode we need to add a flag to say include
            // a human-readable message.
            if (ElementType == 2) {
                // Marks a barcode to print human-readable text with it. Widths over 8 are reset to
                // 2 here, and that change is written back to the field.
                cmd += "p@;";
                // for barcodes, a wide width must be 2
                if (Width > 8)
                    Width = 2;
            }
            cmd += String.Format("w{0};", Width);
            //there is a problem where long strings cause the message
            //to be reversed.  We limit the string to MaxDataWidth chars here
            cmd += String.Format("d0,{0};", MaxDataWidth);
            cmd += ETX();
            return cmd;
        }
        /// <summary>
        /// Function to convert integer to low high byte character pair
        /// Base 256.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string NumericLowHigh(int value){

            // Low byte then high byte, for example 300 gives char 44 and char 1. Values are meant
            // to lie from 0 to 65535.
            return ((char)(value % 256)).ToString() + ((char)((ushort)(value / 256d))).ToString();

        }
    }
}
