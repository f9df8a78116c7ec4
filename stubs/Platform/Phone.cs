// The handheld itself, for every stand-in in this library: what the device would show or do
// (speech, vibration, sound, printer bytes, opened links) goes out through Output, and what
// the user does to it (scan, photo, wifi, shake, paired printer) comes in here.
using System;
using System.Text;
using Android.App;
using Android.Content;
using Honeywell.AIDC.CrossPlatform;
using Xamarin.Essentials;

namespace StandIns
{
    public static class Phone
    {
        /// <summary>Receives (kind, text); kind is "speech", "vibrate", "sound", "printer" or "open".</summary>
        public static Action<string, string> Output = (kind, text) => Console.WriteLine($"[{kind}] {text}");

        public static void Say(string kind, string text) => Output?.Invoke(kind, text);

        /// <summary>File the next camera shot or gallery pick returns, used once; null means the user cancels.</summary>
        public static string Photo;

        internal static string TakePhoto()
        {
            string p = Photo;
            Photo = null;
            return p;
        }

        public static string Manufacturer = "Zebra Technologies";
        public static string Model = "TC52";

        /// <summary>Name of the paired Bluetooth printer; null when none is paired.</summary>
        public static string PrinterName;

        /// <summary>Where the bytes sent to the printer over RFCOMM go.</summary>
        public static Action<byte[]> Printed = bytes => Say("printer", Encoding.UTF8.GetString(bytes));

        static bool wifi = true;

        /// <summary>Setting it raises Connectivity.ConnectivityChanged when the state changes.</summary>
        public static bool Wifi
        {
            get => wifi;
            set
            {
                if (wifi == value) return;
                wifi = value;
                Connectivity.Changed();
            }
        }

        public static void Shake() => Accelerometer.Shake();

        /// <summary>
        /// A scan: to the Honeywell reader when the app has one open, else as the DataWedge intent
        /// broadcast the device is set up to send.
        /// </summary>
        public static void Scan(string data, string labelType = "LABEL-TYPE-CODE128")
        {
            if (BarcodeReader.Open != null) { BarcodeReader.Open.Raise(data, labelType); return; }
            Intent intent = new Intent("com.lanvatix.ACTION");
            intent.PutExtra("com.symbol.datawedge.data_string", data);
            intent.PutExtra("com.symbol.datawedge.label_type", labelType);
            Context.Deliver(intent);
        }

        /// <summary>Starts an activity as the system does: OnCreate, then OnResume.</summary>
        public static void Launch(Activity activity)
        {
            activity.Create(null);
            activity.Resume();
        }

        /// <summary>Ends an activity as the system does: OnDestroy.</summary>
        public static void Close(Activity activity) => activity.Destroy();
    }
}
