using System;

namespace LanvaTix
{
    public class ZebraLabelFieldSettings
    {
        public string Name = "";
        public int X;
        public int Y;
        public int Height;
        public int Width;
        public string FontNumber;
        public string FieldType;
        public string Value = "";
        public double XScale = 1;
        public double YScale = 1;
        public int Alignment;

        public ZebraLabelFieldSettings(string name, double x, double y, double fontHeight, string fontNumber, string fieldType, int alignment, string value = "")  
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            // Positions and height are truncated by the int cast, so 12.9 becomes 12.
            X = (int) x; Y = (int) y; Height = (int) fontHeight; FontNumber = fontNumber; FieldType = fieldType; Alignment = alignment;
            Value = value;
        }
        /// <summary>
        /// With XScale 1.5, X 10 is placed at 15.
        /// </summary>
        public double ScaledX(double Value) { return Value * XScale; }
        public double ScaledY(double Value) { return Value * YScale; }        
        /// <summary>
        /// Same output as PrintJobString except that the ^FO position is multiplied by XScale and
        /// YScale.
        /// </summary>
        public string PrintJobStringScaled()
        {
            string output = "";

            //Set position cursor
            output += string.Format("^FO{0},{1}", ScaledX(X), ScaledY(Y));
            if (FieldType == "B")
            {
                //Print Barcode
                //Set Orientation
                string Orientation = "N";
                //Print Human Readable With Barcode
                string PrintHumanReadable = "Y";
                //Set Interpretation Line Above ( PrintHumanReadable is set to Y then set to Above Barcode)
                string InterpretationLineAbove = "N";

                //Print the Barcode Element using  N =  Normal (no rotation), Print Text Y = Yes, Interpretation line above barcode = N = No
                output += string.Format("^{0}{1}{2},{3},{4},{5}", FieldType, FontNumber, Orientation, Height, PrintHumanReadable, InterpretationLineAbove);
                if (FontNumber == "C")  //Code 128
                {
                    //Configure the above like this https://www.zebra.com/content/dam/zebra_new_ia/en-us/manuals/printers/common/zpl/zpl-guide.pdf
                    string CheckDigit = "Y";
                    string CodePro = "A"; //See manual
                    output += "," + CheckDigit + "," + CodePro;
                }
            }
            else
            {
                //Print Text
                output += string.Format(",{0}", Alignment);
                output += string.Format("^CF{0},{1}", FontNumber, Height);
            }
            output += "^FD" + Value;  //Field Value just specifies characters to print, actual font with FieldType and CF
            // ^FS closes the field, so each field string is self-contained and can be concatenated
            // into a label.
            output += "^FS";
            return output;
        }
        public string PrintJobString()
        {
            string output = "";

            //Set position cursor
            output += string.Format("^FO{0},{1}", X, Y);
            if (FieldType == "B")
            {
                //Print Barcode
                //Set Orientation
                string Orientation = "N";
                //Print Human Readable With Barcode
                string PrintHumanReadable = "Y";
                //Set Interpretation Line Above ( PrintHumanReadable is set to Y then set to Above Barcode)
                string InterpretationLineAbove = "N";

                //Print the Barcode Element using  N =  Normal (no rotation), Print Text Y = Yes, Interpretation line above barcode = N = No
                output += string.Format("^{0}{1}{2},{3},{4},{5}", FieldType, FontNumber, Orientation, Height, PrintHumanReadable, InterpretationLineAbove);
                if (FontNumber == "C")  //Code 128
                {
                    //Configure the above like this https://www.zebra.com/content/dam/zebra_new_ia/en-us/manuals/printers/common/zpl/zpl-guide.pdf
                    string CheckDigit = "Y";
                    string CodePro = "A"; //See manual
                    output += "," + CheckDigit +","+CodePro;
                }
            }
            else
            {
                //Print Text
                output += string.Format(",{0}", Alignment);
                output += string.Format("^CF{0},{1}", FontNumber, Height);
            }
            output += "^FD" + Value;  //Field Value just specifies characters to print, actual font with FieldType and CF            
            output += "^FS";
            return output;
        }
    }
}
