/*
 * Implements IBroadcastReceiver explicitly with empty members, so handlers added to NewBarcode are
 * not kept and SendBarcode has no effect.
 */
using Android.Content;
using System;

namespace LanvaTix
{
    class GenericBroadcastReceiver : IBroadcastReceiver
    {
        event EventHandler<ScanEventArgs> IBroadcastReceiver.NewBarcode
        {
            add
            {
            }

            remove
            {
            }
        }

        void IBroadcastReceiver.SendBarcode(object sender, ScanEventArgs e)
        {
        }
    }
}
