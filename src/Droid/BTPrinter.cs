/*
 * Sends a text payload to a paired Bluetooth printer over an RFCOMM socket and reports the outcome
 * as a status string rather than an exception. The assembly attribute registers BTPrinter with the
 * Xamarin.Forms DependencyService as the IBluetoothPrinter implementation. PrintBTAsync moves the
 * blocking PrintBT work onto a thread-pool thread. UpdateStatusMessage is separate from printing
 * and only raises UpdateStatus with a StatusEventArgs.
 */
using Android.Bluetooth;
using Java.IO;
using Java.Util;
using System;
using System.Threading;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(LanvaTix.Droid.BTPrinter))]

namespace LanvaTix.Droid
{
    public class BTPrinter : IBluetoothPrinter
    {
        public event EventHandler UpdateStatus;
        public async Task<String> PrintBTAsync(string value, string partPrinterName)
        {
            String P = await Task.Run(() =>
            {
                return PrintBT(value, partPrinterName);
            });

            return P;
        }
        private String PrintBT(string value, string partPrinterName)
        {
            try
            {
                BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

                if (bluetoothAdapter == null)
                {
                    throw new Exception("No Bluetooth Adapter Found");
                }
                else
                {

                    String printerAddress = "No Printer";

                    // Selects a printer by case-insensitive name prefix, searching bonded devices
                    // only. When several names match, the loop keeps overwriting the address, so
                    // the last device enumerated wins.
                    foreach (BluetoothDevice bt in bluetoothAdapter.BondedDevices)
                    {
                        if (bt.Name.StartsWith(partPrinterName, StringComparison.OrdinalIgnoreCase))
                        {
                            printerAddress = bt.Address.ToString();
                        }
                    }
                    if (printerAddress != "No Printer")
                    {
                        BluetoothDevice device = bluetoothAdapter.GetRemoteDevice(printerAddress);
                        // Uses the first service UUID the device reports as the RFCOMM service
                        // record to connect to.
                        UUID uuid = device.GetUuids()[0].Uuid;
                        BluetoothSocket socket = device.CreateRfcommSocketToServiceRecord(uuid);
                        socket.Connect();
                        // Pauses 100 ms after Connect before testing IsConnected, and pauses again
                        // after writing before it flushes and closes the socket.
                        Thread.Sleep(100);
                        if (socket.IsConnected)
                        {
                            using (BufferedWriter writer = new BufferedWriter(new OutputStreamWriter(socket.OutputStream)))
                            {
                                writer.Write(value);
                                Thread.Sleep(100);
                                writer.Flush();
                                writer.Close();
                                socket.Close();
                            }
                        }
                        else
                        {
                            return "Not Connected";
                        }
                        return "Data sent";
                    }
                    else { return printerAddress; }

                }
            }
            catch (Exception ex)
            {
                // Every failure, including the missing-adapter case, comes back as the exception
                // message, so callers must compare the returned text with "Data sent" to detect
                // success.
                return (ex.Message);
            }
        }
        public void UpdateStatusMessage(string message)
        {
            UpdateStatus?.Invoke(this, new StatusEventArgs(message));
        }

    }
}
