/*
 * Creates a Bluetooth discovery handler and blocks the calling thread, sleeping 10 ms between
 * checks, until it reports completion; a DiscoveryException is printed to the console.
 */
using System;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;
using System.Threading;

namespace LanvaTix
{
    public class BluetoothDiscover
    {
        public void StartBlueToothDiscovery()
        {
            try   {   BluetoothDiscoveryHandler handler = new BluetoothDiscoveryHandler(); //Just to check for exception
                while (!handler.DiscoveryComplete)   {      Thread.Sleep(10);   }            
            }   catch (DiscoveryException e)   {   Console.WriteLine(e);   }
        }
    }
}
