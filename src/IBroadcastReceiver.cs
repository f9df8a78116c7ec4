using System;

namespace LanvaTix
{
    /// <summary>
    /// A scanner source: raises NewBarcode for each barcode that SendBarcode hands on.
    /// </summary>
    public interface IBroadcastReceiver
    {
        event EventHandler<ScanEventArgs> NewBarcode;
        void SendBarcode(Object sender, ScanEventArgs e);
    }
}
