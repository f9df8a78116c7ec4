/*
 * Declares one async Bluetooth print call that returns a string.
 */
using System.Threading.Tasks;

namespace LanvaTix
{
    public interface IBluetoothPrinter
    {
        Task<string> PrintBTAsync(string value, string partPrinterName);
    }
}
