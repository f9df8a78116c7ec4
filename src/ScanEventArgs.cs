using System;

namespace LanvaTix
{
    /// <summary>
    /// Event data carrying one scanned barcode and its symbology.
    /// </summary>
    public class ScanEventArgs : EventArgs
    {
        public string Data;
        public string LabelType;
    }
}
