// Stand-in for Android's bitmaps (handed on to SkiaSharp), media scanner and Bluetooth (Mono.Android).
// The bonded devices are the printer the phone has paired (StandIns.Phone.PrinterName); bytes
// written to its RFCOMM socket go to StandIns.Phone.Printed.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Java.Util;
using SkiaSharp;
using StandIns;

namespace Android.Graphics
{
    public sealed class Bitmap
    {
        internal SKBitmap Sk;
        internal Bitmap(SKBitmap sk) { Sk = sk; }

        public int Width => Sk.Width;
        public int Height => Sk.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight), new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest)));

        public bool Compress(CompressFormat format, int quality, Stream stream) => Sk.Encode(stream, format.Format, quality);

        public void Recycle() => Sk.Dispose();

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new(SKEncodedImageFormat.Jpeg), Png = new(SKEncodedImageFormat.Png);
            internal readonly SKEncodedImageFormat Format;
            CompressFormat(SKEncodedImageFormat format) { Format = format; }
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the bytes are no image, as on Android.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            using SKData bytes = SKData.CreateCopy(new System.ReadOnlySpan<byte>(data, offset, length));
            using SKCodec codec = SKCodec.Create(bytes);
            return codec == null ? null : new Bitmap(SKBitmap.Decode(codec));
        }
    }
}

namespace Android.Media
{
    public static class MediaScannerConnection
    {
        public interface IOnScanCompletedListener { }

        /// <summary>The phone has no gallery index; the file is already where the gallery reads.</summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback) { }
    }
}

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public ICollection<BluetoothDevice> BondedDevices =>
            Phone.PrinterName == null ? new List<BluetoothDevice>() : new List<BluetoothDevice> { new BluetoothDevice(Phone.PrinterName, "00:07:4D:00:00:01") };

        public BluetoothDevice GetRemoteDevice(string address) =>
            BondedDevices.FirstOrDefault(d => d.Address == address) ?? new BluetoothDevice(null, address);
    }

    public sealed class BluetoothDevice
    {
        internal BluetoothDevice(string name, string address) { Name = name; Address = address; }

        public string Name { get; }
        public string Address { get; }

        /// <summary>A printer offers the serial port profile.</summary>
        public ParcelUuid[] GetUuids() => new[] { new ParcelUuid(UUID.FromString("00001101-0000-1000-8000-00805f9b34fb")) };

        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket();
    }

    public sealed class BluetoothSocket
    {
        internal BluetoothSocket() { }

        public bool IsConnected { get; private set; }
        public Stream OutputStream { get; } = new Rfcomm();

        /// <summary>
        /// Connect always succeeds at once here, whatever the device or UUID, unlike Android, where
        /// it blocks and throws an IOException when no connection can be made.
        /// </summary>
        public void Connect() => IsConnected = true;

        public void Close()
        {
            OutputStream.Dispose();
            IsConnected = false;
        }

        sealed class Rfcomm : MemoryStream
        {
            /// <summary>
            /// Written bytes reach Phone.Printed only when flushed or closed, as one batch, whereas
            /// on Android each write goes out over the socket.
            /// </summary>
            public override void Flush()
            {
                if (!CanWrite || Length == 0) return;
                Phone.Printed?.Invoke(ToArray());
                SetLength(0);
            }

            protected override void Dispose(bool disposing)
            {
                Flush();
                base.Dispose(disposing);
            }
        }
    }
}
