using Android.Bluetooth;
using Zebra.Sdk.Printer.Discovery;

namespace LanvaTix
{
    /// <summary>
    /// Looks for printers among the paired Bluetooth devices; construction throws a
    /// DiscoveryException when the device has no Bluetooth adapter.
    /// </summary>
    public class BluetoothDiscoveryHandler
    {
        public BluetoothDiscoveryHandler()
        {
            if (BluetoothAdapter.DefaultAdapter == null)
                throw new DiscoveryException("No Bluetooth Adapter Found");
            DiscoveryComplete = true;
        }

        public bool DiscoveryComplete { get; private set; }
    }
}
