/*
 * Wraps a Honeywell cross-platform barcode reader and turns its scans into events for the rest of
 * the app. InitBarcodeReader picks the first connected reader and hooks its BarcodeDataReady
 * event. OpenBarcodeReader calls InitBarcodeReader when no reader exists yet, opens the device and
 * pushes scan-mode and symbology settings, and CloseBarcodeReader closes it again. Each device
 * scan passes through ProcessNewBarcode, which drops any scan arriving within two seconds of the
 * last accepted one and raises NewBarcode for the rest. Progress and most failures go out through
 * the StatusMessage and ErrorMessage events rather than back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Honeywell.AIDC.CrossPlatform;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanvaTix.Models
{
    class BarcodeReaderHoneywell
    {
        /// <summary>
        /// Raised once per accepted scan; the sender is this wrapper, not the device reader, and
        /// the args carry the raw data and the symbology name.
        /// </summary>
        public event BarcodeDataEventHandler NewBarcode;
        public delegate void BarcodeDataEventHandler(object sender, ScanEventArgs e);

        public event StatusMessageEventHandler StatusMessage;
        public delegate void StatusMessageEventHandler(string message);

        public event ErrorMessageEventHandler ErrorMessage;
        public delegate void ErrorMessageEventHandler(string message);

        /// <summary>
        /// Starts five minutes in the past so the very first scan always passes the two-second gap
        /// test in ProcessNewBarcode.
        /// </summary>
        private DateTime _lastbarcodeTime = DateTime.Now.AddMinutes(-5);
        /// <summary>
        /// Stays null until InitBarcodeReader finds a device; the public methods test it before
        /// going through Reader.
        /// </summary>
        private BarcodeReader _reader = null;

        /// <summary>
        /// Symbology and device timestamp of the most recent accepted scan, overwritten by
        /// ProcessNewBarcode just before NewBarcode fires.
        /// </summary>
        public string SymbologyName;
        public DateTime ScanTime;

        public BarcodeReaderHoneywell()
        {
        }

        /// <summary>
        /// Guarded accessor that throws instead of returning null, so it is read only after _reader
        /// has been checked or set.
        /// </summary>
        private BarcodeReader Reader
        {
            get 
            {
                if (_reader == null)
                    throw new Exception("Barcode Reader is Null");
                return _reader; 
            }
        }



        /// <summary>
        /// Uses the first reader in the connected list and returns true once the data handler is
        /// attached. The no-reader case throws into its own catch, so both that case and any
        /// discovery failure end as false with no event raised.
        /// </summary>
        public async Task<bool> InitBarcodeReader()
        {
            try
            {
                var list = await BarcodeReader.GetConnectedBarcodeReaders();
                if (list.Count > 0)
                {
                    _reader = new BarcodeReader(list[0].ScannerName);
                    // Forwards every device scan to ProcessNewBarcode, where the debouncing
                    // happens.
                    _reader.BarcodeDataReady += (sender, e) =>
                    {
                        ProcessNewBarcode(sender, e);
                    };
                    return true;
                }
                throw new Exception("No Honeywell barcode readers attached.");
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Returns true only when OpenAsync succeeds. An already-open reader or a failed open is
        /// reported through ErrorMessage and returns false, while a failed InitBarcodeReader
        /// returns false with no message.
        /// </summary>
        public async Task<bool> OpenBarcodeReader()
        {
            if (_reader == null)
            {
                bool ok = await InitBarcodeReader();
                if (!ok)
                    return false;
            }
            if (_reader == null)
                throw new Exception("Unable to create Honeywell Barcode Reader");
            if (!Reader.IsReaderOpened)
            {
                var result = await Reader.OpenAsync();
                if (result.Code == BarcodeReader.Result.Codes.SUCCESS)
                {
                    UpdateStatus("Barcode reader open.");
                    // Settings can only be applied to an opened reader, so this runs after a
                    // successful OpenAsync; the call is not awaited, and any failure arrives later
                    // through ErrorMessage.
                    SetScannerAndSymbologySettings(_reader);
                    UpdateStatus("Barcode reader symbology set.");
                    return true;
                }
                else
                    ReportError("Open Barcode Reader: " + result.Code.ToString() + " Message:" + result.Message);
            }
            else
                ReportError("Reader already open");
            return false;
        }
        /// <summary>
        /// Returns false with no event when no reader was ever created. Otherwise it returns true
        /// only on a successful CloseAsync, and the already-closed, failed-close and thrown cases
        /// are all reported through ErrorMessage.
        /// </summary>
        public async Task<bool> CloseBarcodeReader()
        {
            try
            {
                if (_reader == null)
                    return false;
                if (Reader.IsReaderOpened)
                {
                    var result = await Reader.CloseAsync();
                    if (result.Code == BarcodeReader.Result.Codes.SUCCESS)
                    {
                        UpdateStatus("Barcode reader close.");
                        return true;
                    }
                    else
                        ReportError("CloseAsync failed, Code:" + result.Code.ToString() + " Message:" + result.Message);

                }
                else
                    ReportError("Barcode reader already closed.");
            }
            catch (Exception lex)
            {
                ReportError("Close Reader Error:" + lex.Message);
            }
            return false;
        }
        /// <summary>
        /// Turns a device scan into a ScanEventArgs for NewBarcode subscribers, or reports it as
        /// ignored when it comes too soon after the last accepted scan.
        /// </summary>
        public void ProcessNewBarcode(object sender, BarcodeDataArgs e)
        {
            try
            {
                // Ignored scans do not move the timer. Example: with one scan per second starting
                // at t=0s, scans are accepted at 0, 3 and 6 seconds, because at t=2s the test 0+2
                // < 2 is false.
                if (_lastbarcodeTime.AddSeconds(2) < DateTime.Now)
                {
                    _lastbarcodeTime = DateTime.Now;
                    this.SymbologyName = e.SymbologyName;
                    this.ScanTime = e.TimeStamp;
                    // LabelType receives the symbology name, the same value that was just stored
                    // in SymbologyName.
                    var args = new ScanEventArgs();
                    args.Data = e.Data;
                    args.LabelType = e.SymbologyName;
                    NewBarcode?.Invoke(this, args);
                }
                else
                    this.StatusMessage("Ignored " + e.Data + ". <2 seconds.");
            }
            catch (Exception lex)
            {
                ReportError("Barcode Error:" + lex.Message);
            }
        }
        /// <summary>
        /// Applies one-shot trigger mode and the listed symbology options in a single SetAsync
        /// call, and does nothing when the reader is not open. Being async void, it returns nothing
        /// to the caller, so results are seen only through ErrorMessage.
        /// </summary>
        private async void SetScannerAndSymbologySettings(BarcodeReader reader)
        {
            try
            {
                if (reader.IsReaderOpened)
                {
                    // Keys and values come from the reader's own SettingKeys and SettingValues;
                    // Interleaved 2 of 5 is capped at length 100, and UPC-E is expanded to UPC-A.
                    var properties = new Dictionary<string, object>
                    {
                        {reader.SettingKeys.TriggerScanMode, reader.SettingValues.TriggerScanMode_OneShot},
                        {reader.SettingKeys.Code128Enabled, true},
                        {reader.SettingKeys.Code39Enabled, true},
                        {reader.SettingKeys.Ean8Enabled, true},
                        {reader.SettingKeys.Ean8CheckDigitTransmitEnabled, true},
                        {reader.SettingKeys.Ean13Enabled, true},
                        {reader.SettingKeys.Ean13CheckDigitTransmitEnabled, true},
                        {reader.SettingKeys.UpcEExpandToUpcA, true},
                        {reader.SettingKeys.UpcECheckDigitTransmitEnabled, true},
                        {reader.SettingKeys.UpcACheckDigitTransmitEnabled, true},
                        {reader.SettingKeys.Interleaved25Enabled, true},
                        {reader.SettingKeys.Interleaved25MaximumLength, 100},
                        {reader.SettingKeys.Postal2DMode, reader.SettingValues.Postal2DMode_Usps},
                    };
                    Honeywell.AIDC.CrossPlatform.BarcodeReader.Result result = await reader.SetAsync(properties);
                    if (result.Code != BarcodeReader.Result.Codes.SUCCESS)
                        ReportError("Symbology settings failed, Code:" + result.Code.ToString() +
                                " Message:" + result.Message);
                }
            }
            catch (Exception lex)
            {
                ReportError("Symbology settings failed. Message: " + lex.Message);
            }
        }

        /// <summary>
        /// Both helpers raise their event only when it has subscribers; with no handlers the
        /// message is simply dropped.
        /// </summary>
        private void ReportError(string message)
        {
            ErrorMessage?.Invoke(message);
        }
        private void UpdateStatus(string message)
        {
            StatusMessage?.Invoke(message);
        }
    }
}
