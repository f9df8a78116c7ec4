// Stand-in for the Honeywell scanner SDK (Honeywell.AIDC.CrossPlatform) and the one Zebra printer
// SDK type the app names (Zebra.Sdk). A Honeywell handheld (StandIns.Phone.Manufacturer
// "Honeywell") has one built-in reader; while it is open, StandIns.Phone.Scan reads through it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using StandIns;

namespace Honeywell.AIDC.CrossPlatform
{
    public class BarcodeReaderInfo
    {
        internal BarcodeReaderInfo(string scannerName) { ScannerName = scannerName; }
        public string ScannerName { get; }
    }

    public class BarcodeDataArgs : EventArgs
    {
        internal BarcodeDataArgs(string data, string symbologyName) { Data = data; SymbologyName = symbologyName; TimeStamp = DateTime.Now; }
        public string Data { get; }
        public string SymbologyName { get; }
        public DateTime TimeStamp { get; }
    }

    public class BarcodeReader
    {
        internal static BarcodeReader Open;

        /// <summary>
        /// The scanner name is ignored, and every reader is the handheld's one built-in reader. The
        /// Honeywell SDK binds each reader to the scanner it names.
        /// </summary>
        public BarcodeReader(string scannerName) { }

        public static Task<IList<BarcodeReaderInfo>> GetConnectedBarcodeReaders() =>
            Task.FromResult<IList<BarcodeReaderInfo>>(Phone.Manufacturer == "Honeywell" ? new[] { new BarcodeReaderInfo("dcs.scanner.imager") } : Array.Empty<BarcodeReaderInfo>());

        public event EventHandler<BarcodeDataArgs> BarcodeDataReady;
        public bool IsReaderOpened => Open == this;
        public SettingKeysType SettingKeys { get; } = new SettingKeysType();
        public SettingValuesType SettingValues { get; } = new SettingValuesType();

        public Task<Result> OpenAsync()
        {
            Open = this;
            return Task.FromResult(new Result(Result.Codes.SUCCESS, ""));
        }

        public Task<Result> CloseAsync()
        {
            if (Open == this) Open = null;
            return Task.FromResult(new Result(Result.Codes.SUCCESS, ""));
        }

        /// <summary>The reader accepts every setting.</summary>
        public Task<Result> SetAsync(IDictionary<string, object> settings) => Task.FromResult(new Result(Result.Codes.SUCCESS, ""));

        internal void Raise(string data, string symbologyName) => BarcodeDataReady?.Invoke(this, new BarcodeDataArgs(data, symbologyName));

        public class Result
        {
            public enum Codes { SUCCESS }
            internal Result(Codes code, string message) { Code = code; Message = message; }
            public Codes Code { get; }
            public string Message { get; }
        }

        public class SettingKeysType
        {
            public string TriggerScanMode => nameof(TriggerScanMode);
            public string Code128Enabled => nameof(Code128Enabled);
            public string Code39Enabled => nameof(Code39Enabled);
            public string Ean8Enabled => nameof(Ean8Enabled);
            public string Ean8CheckDigitTransmitEnabled => nameof(Ean8CheckDigitTransmitEnabled);
            public string Ean13Enabled => nameof(Ean13Enabled);
            public string Ean13CheckDigitTransmitEnabled => nameof(Ean13CheckDigitTransmitEnabled);
            public string UpcEExpandToUpcA => nameof(UpcEExpandToUpcA);
            public string UpcECheckDigitTransmitEnabled => nameof(UpcECheckDigitTransmitEnabled);
            public string UpcACheckDigitTransmitEnabled => nameof(UpcACheckDigitTransmitEnabled);
            public string Interleaved25Enabled => nameof(Interleaved25Enabled);
            public string Interleaved25MaximumLength => nameof(Interleaved25MaximumLength);
            public string Postal2DMode => nameof(Postal2DMode);
        }

        public class SettingValuesType
        {
            public string TriggerScanMode_OneShot => nameof(TriggerScanMode_OneShot);
            public string Postal2DMode_Usps => nameof(Postal2DMode_Usps);
        }
    }
}

namespace Honeywell.AIDC.CrossPlatform.External.Scanners { internal static class Namespace { } }

namespace Zebra.Sdk.Printer.Discovery
{
    public class DiscoveryException : Exception
    {
        public DiscoveryException(string message) : base(message) { }
    }
}

namespace Zebra.Sdk.Comm { internal static class Namespace { } }
namespace Zebra.Sdk.Printer { internal static class Namespace { } }
