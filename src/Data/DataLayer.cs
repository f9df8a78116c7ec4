/*
 * Connects the app's pages to its data sources: stored settings, a networked server database, a
 * local SQLite database, barcode scanners, and platform services such as battery, display,
 * text-to-speech and the media picker. Most server calls pass straight to NetworkDatabase and then
 * run RecordActivity, which logs traffic and copies the server's last error into LastError. Scans
 * from the Honeywell reader, the broadcast receiver or CreateScanEvent all end in InvokeBarcode.
 * InvokeBarcode first consumes command codes, then checks the scanner-enabled flag, tags
 * electronic-label barcodes and raises NewBarcode. The setting manager, the SQLite database, the
 * Honeywell reader and the pricer web settings are created on first use and cached in fields.
 * Network, logging and setting events are re-raised as this class's own events, so the UI can
 * subscribe in one place.
 */
using Honeywell.AIDC.CrossPlatform;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Essentials;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using System.Net;
using LanvaTix.Models;
using LanvaTix.Models.Pricer;
using Encoding = System.Text.Encoding;

namespace LanvaTix.Data
{
    /// <summary>
    /// Every member is an instance member, so separate instances keep separate scan gates, employee
    /// caches, locale lists and pricer settings.
    /// </summary>
    public class DataLayer
    {
        /// <summary>
        /// Raised only from catch blocks, when logging or a status message handler itself fails;
        /// the text carries the failing step's prefix and the exception message.
        /// </summary>
        public delegate void ErrorStatusEventHandler(string message);
        public event ErrorStatusEventHandler ErrorMessageEvent;
        public delegate void WarningEventHandler(string message);
        public event WarningEventHandler WarningMessageEvent;
        /// <summary>
        /// Relayed unchanged from NetworkDatabase by NetworkChangedHandler.
        /// </summary>
        public delegate void NetworkChangedEventHandler(bool networkAvailable);
        public event NetworkChangedEventHandler NetworkChanged;
        /// <summary>
        /// Raised by RaiseExecuteCommand, which CommandInterpreted calls with the text that follows
        /// CPCMD: in a scanned code; subscribers decide what the text means.
        /// </summary>
        public delegate void ExecuteCommandEventHandler(string message);
        public event ExecuteCommandEventHandler ExecuteCommand;

        public delegate void ProgressPercentEventHandler(int percent);
        public event ProgressPercentEventHandler ProgressPercent;

        /// <summary>
        /// ServerBarCodeScanned fires with the new host after a CPIPWITHPORT code has updated both
        /// host and port. NetFinderIsComplete relays the address from NetworkDatabase's
        /// NetFinderResult event.
        /// </summary>
        public delegate void ServerBarcodeScannedHandler(string address);
        public event ServerBarcodeScannedHandler ServerBarCodeScanned;
        public delegate void FoundServerHandler(string address);
        public event FoundServerHandler NetFinderIsComplete;

        /// <summary>
        /// Re-raised from the setting manager through ASettingHasChanged.
        /// </summary>
        public delegate void SettingChangedHandler(Setting setting);
        public event SettingChangedHandler SettingChanged;

        private Logger dataLogger;
        private Logger uiLogger;
        private SettingManager settingMan;
        /// <summary>
        /// Gate for scan delivery. InvokeBarcodeOnMainThread drops scans while this is false.
        /// InvokeBarcode interprets command codes before checking it, so those still act when they
        /// arrive through the broadcast receiver or CreateScanEvent.
        /// </summary>
        private bool _scannerEnabled;
        private IBroadcastReceiver myBR;
        private BarcodeReaderHoneywell honeywellBCReader;
        /// <summary>
        /// These three fields carry a scan from a reader thread to the parameterless InvokeBarcode,
        /// which is posted to the main thread. They are written under barcodeLock.
        /// </summary>
        private object barcodeObject;
        private string barcodeData;
        private string barcodeType;
        private SQLLiteDatabase _sqlDB;
        private NetworkDatabase netDb;
        public bool OperateOffline;

        /// <summary>
        /// Each logger gets its own lock object, passed into its constructor.
        /// </summary>
        readonly object dlogLock = new object();
        readonly object uilogLock = new object();
        readonly object barcodeLock = new object();

        /// <summary>
        /// Holds NotSet until HandleNetworkWarningMessage stores a network warning here.
        /// </summary>
        public string ServerSoftwareVersionWarning = "NotSet";
        /// <summary>
        /// Copied from NetworkDatabase after server calls. It can become null, because
        /// RecordActivity and several wrappers copy the value even when it is null.
        /// </summary>
        public string LastError = "";

        /// <summary>
        /// Both values are read live from NetworkDatabase on each access; neither is cached.
        /// </summary>
        public bool NetworkIsAvailable { get { return netDb.NetworkIsAvailable; } }
        public bool BlueToothIsAvailable { get { return netDb.BlueToothIsAvailable; } }

        public int BatteryChargeLevel
        {
            get
            {
                // Scales the charge fraction to a percentage. The cast truncates rather than
                // rounds, so 0.876 becomes 87.
                double charge = Battery.ChargeLevel;
                return (int)(charge * 100);
            }
        }
        // -------------------------------------------------------------------

        public event EventHandler<ScanEventArgs> NewBarcode = default;
        public event EventHandler<BatteryInfoChangedEventArgs> BatteryInfoChanged;
        /// <summary>
        /// Forwards the platform battery event, subscribed in the constructor, to this class's
        /// BatteryInfoChanged subscribers with the original sender.
        /// </summary>
        public void Battery_BatteryInfoChanged(object sender, BatteryInfoChangedEventArgs e)
        {
            // Delegate to event handler
            BatteryInfoChanged?.Invoke(sender, e);
        }
        // -------------------------------------------------------------------

        public DataLayer()
        {
            // Logs live under the local application-data folder: one logger for data-layer
            // messages and one for UI messages.
            string logFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            dataLogger = new Logger(logFolder, "datalayer", dlogLock);
            uiLogger = new Logger(logFolder, "userinterface", uilogLock);
            // Reading SettingMan here creates the setting manager. As a result the settingMan
            // field is already set when ServerAddressIsGood, SpeechLanguage and others read it
            // directly.
            netDb = new NetworkDatabase(SettingMan);
            // Both the status event and the warning event of NetworkDatabase go to
            // UpdateNetworkStatusMessage, so network warnings are logged with the Net: prefix.
            netDb.UpdateStatusEvent += UpdateNetworkStatusMessage;
            netDb.NetworkWarning += UpdateNetworkStatusMessage;
            netDb.ProgressPercent += UpdateProgressPercent;
            netDb.NetFinderResult += NetFinderComplete;
            netDb.NetworkChanged += NetworkChangedHandler;
            // Track runs before the Version property is first read in the two log lines below.
            VersionTracking.Track();
            Battery.BatteryInfoChanged += Battery_BatteryInfoChanged;
            dataLogger.Write("Data Layer Created. Version " + Version);
            uiLogger.Write("Data Layer Created. Version " + Version);
            // Every construction deletes log files older than 60 days from both logs.
            DateTime purgeBefore = DateTime.Now.AddDays(-60);
            dataLogger.PurgeOldFiles(purgeBefore);
            uiLogger.PurgeOldFiles(purgeBefore);
            // Started without being awaited, so Locales can still be empty when speech settings
            // are first read. SetSpeechLanguage reloads the list when it finds it empty.
            _ = PopulateLocales();
        }

        public void ResetAllSettings()
        {
            SettingMan.ResetSettingsToDefault();
        }

        public void ResetDatabase()
        {
            // The local tables are dropped and then recreated empty. Reading SQLDb first opens and
            // creates the database if this is its first use.
            SQLDb.DropTables();
            SQLDb.CreateTables();
        }

        private void NetworkChangedHandler(bool available)
        {
            NetworkChanged?.Invoke(available);
        }

        public SettingManager SettingMan
        {
            get
            {
                if (settingMan == null)
                {
                    // The null check means the manager is built and subscribed to only once per
                    // instance, so each setting change is re-raised once.
                    settingMan = new SettingManager("LanvaTixent.set");
                    settingMan.SettingChanged += ASettingHasChanged;
                }
                return settingMan;
            }
        }

        /// <summary>
        /// Formatted as V, then the app version, a dot and the build number; version 2.1 with build
        /// 15 reads V2.1.15.
        /// </summary>
        public string Version { get { return "V" + VersionTracking.CurrentVersion + "." + VersionTracking.CurrentBuild; } }

        public string HostURL { get { return SettingValue("HostURL"); } set { UpdateSetting("HostURL", value); } }

        public string LocalIPAddress
        {
            get
            {
                // Uses the first address DNS returns for this device's host name. That can be an
                // IPv6 address, which has no dots, so SubNet then returns its error text.
                IPAddress address = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault();
                if (address != null) return address.ToString();
                return "Could not locate IP Address";
            }
        }

        public string LocalSubNet()
        {
            return SubNet(LocalIPAddress);
        }

        /// <summary>
        /// Returns the first three dot-separated parts, so a.b.c.d gives a.b.c and any parts after
        /// the fourth are ignored. Fewer than four parts gives an error string, which will not
        /// match a real three-part subnet.
        /// </summary>
        public string SubNet(string ip)
        {
            string[] parts = ip.Split(".");
            if (parts.Length < 4) return "SubNet: Error: Invalid IP Address " + ip;
            return parts[0] + "." + parts[1] + "." + parts[2];
        }

        private void ASettingHasChanged(Setting setting)
        {
            // A null setting throws here, inside the setting manager's event call, and never
            // reaches SettingChanged subscribers.
            if (setting == null) throw new Exception("Null", new Exception("setting"));
            SettingChanged?.Invoke(setting);
        }

        public bool PriceCheckerMode
        {
            get
            {
                // Yes/true and no/false force the mode regardless of case. Auto, detect and any
                // other value fall through to detection. Detection first rules out an IsTablet
                // setting of exactly Yes or True; an auto-detected tablet is not consulted. It
                // then requires a display exactly 1280 wide and at most 800 high: 1280x800 and
                // 1280x720 qualify, 1920x1080 does not.
                switch (SettingValue("IsPriceChecker").ToLower())
                {
                    case "yes":
                    case "true":
                        return true;
                    case "no":
                    case "false":
                        return false;
                    case "auto":
                    case "detect":
                    default:
                        if (SettingValue("IsTablet").Equals("Yes", StringComparison.OrdinalIgnoreCase) | SettingValue("IsTablet").Equals("True", StringComparison.OrdinalIgnoreCase)) return false;
                        break;
                }
                Xamarin.Essentials.DisplayInfo info = DeviceDisplay.MainDisplayInfo;
                return info.Width == 1280 & info.Height <= 800;
            }
        }

        public bool TabletMode
        {
            get
            {
                // Any value other than yes/true/no/false detects from the display. Both width and
                // height must reach the TabletWidth and TabletHeight settings. With limits of 1200
                // and 700, a 1280x800 display counts as a tablet and an 800x1280 one does not.
                switch (SettingValue("IsTablet").ToLower())
                {
                    case "yes":
                    case "true":
                        return true;
                    case "no":
                    case "false":
                        return false;
                    case "auto":
                    case "detect":
                    default:
                        Xamarin.Essentials.DisplayInfo info = DeviceDisplay.MainDisplayInfo;
                        return info.Width >= SettingValueInt("TabletWidth") & info.Height >= SettingValueInt("TabletHeight");
                }
            }
        }

        public string DeviceModel { get { return DeviceInfo.Model; } }
        public string DeviceManufacturer { get { return DeviceInfo.Manufacturer; } }
        public bool DeviceIsEmulated { get { return DeviceInfo.DeviceType == DeviceType.Virtual; } }
        public Xamarin.Essentials.DevicePlatform DevicePlatform { get { return DeviceInfo.Platform; } }
        public double DeviceWidth { get { return DeviceDisplay.MainDisplayInfo.Width; } }
        public double DeviceHeight { get { return DeviceDisplay.MainDisplayInfo.Height; } }
        public double DeviceDensity { get { return DeviceDisplay.MainDisplayInfo.Density; } }

        public bool IsModal(Page page)
        {
            // A NavigationPage is matched against the CurrentPage of each modal entry, with each
            // entry cast to NavigationPage. Any other page is looked for directly in its own modal
            // stack.
            if (page.GetType() == typeof(NavigationPage))
                return page.Navigation.ModalStack.Any(p => ((NavigationPage)p).CurrentPage.Equals(page));
            return page.Navigation.ModalStack.Any(p => p.Equals(page));
        }

        /// <summary>
        /// The unsent flag is passed through to the logger, which chooses which files to list.
        /// </summary>
        public List<FileInfo> DataLogFileInfos(bool unsent = false) { return dataLogger.LogFileInfos(unsent); }
        public List<FileInfo> UILogFileInfos(bool unsent = false) { return uiLogger.LogFileInfos(unsent); }

        public async Task<bool> ServerAddressIsGood()
        {
            // The subnet is checked before any network access. A host whose first three parts
            // differ from this device's returns false at once, with no connection attempt.
            string host = settingMan.ReadVar("HostURL");
            if (LocalSubNet() != SubNet(host))
            {
                LogDataLayerMessage("Subnet is incorrect " + LocalSubNet() + " " + SubNet(host));
                return false;
            }
            int port = settingMan.ReadInt("HostPort");
            LogDataLayerMessage(string.Format("Checking Server Address {0}:{1}", host, port));
            return await netDb.ServerAddressIsGood(host, port);
        }

        public async Task<string> SuggestedServerURL()
        {
            // Host and port come from the stored settings; NetworkDatabase works out the
            // suggestion.
            string host = settingMan.ReadVar("HostURL");
            int port = settingMan.ReadInt("HostPort");
            return await netDb.SuggestedServerURL(host, port);
        }

        public async Task<bool> StartServerIPSearch(int eachPingTimeoutms)
        {
            LogDataLayerMessage("Starting IP Search...");
            return await netDb.StartServerIPSearch(eachPingTimeoutms);
        }

        // -------------------------------------------------------------------
        // Scanner

        public async Task<bool> EnableScannerAsync()
        {
            try
            {
                // The flag is set before the reader opens, so it stays true even when opening
                // throws and this returns false. Only a device reporting Honeywell as manufacturer
                // opens the reader, which is created on first use. Other devices return true
                // without opening anything.
                _scannerEnabled = true;
                LogDataLayerMessage("Enable Scanner");
                if (DeviceInfo.Manufacturer == "Honeywell") return await BarcodeReaderHoneyWell.OpenBarcodeReader();
                return true;
            }
            catch (Exception ex)
            {
                LogDataLayerMessage("Enable scanner error:" + ex.Message);
            }
            return false;
        }

        public async Task<bool> DisableScannerAsync()
        {
            try
            {
                // The flag is cleared first, so scans that arrive while the reader closes are
                // discarded. Errors are logged and the method still returns true.
                _scannerEnabled = false;
                LogDataLayerMessage("Disable Scanner");
                if (DeviceInfo.Manufacturer == "Honeywell") return await BarcodeReaderHoneyWell.CloseBarcodeReader();
                return true;
            }
            catch (Exception ex)
            {
                LogDataLayerMessage("Disable scanner error:" + ex.Message);
            }
            return true;
        }

        public IBroadcastReceiver BR
        {
            private get { return myBR; }
            // The old receiver is unsubscribed before the new one is subscribed. Assigning the
            // same receiver again therefore leaves a single subscription, and each scan is
            // delivered once.
            set
            {
                if (myBR != null) myBR.NewBarcode -= InvokeBarcode;
                myBR = value;
                if (myBR != null) myBR.NewBarcode += InvokeBarcode;
            }
        }

        private BarcodeReaderHoneywell BarcodeReaderHoneyWell
        {
            get
            {
                // Created on first access. Its scans go through InvokeBarcodeOnMainThread, which
                // handles calls from any thread; its status and error messages go to the data log.
                if (honeywellBCReader == null)
                {
                    honeywellBCReader = new BarcodeReaderHoneywell();
                    honeywellBCReader.NewBarcode += InvokeBarcodeOnMainThread;
                    honeywellBCReader.StatusMessage += LogDataLayerMessage;
                    honeywellBCReader.ErrorMessage += LogDataLayerMessage;
                }
                return honeywellBCReader;
            }
        }

        public void InvokeBarcodeOnMainThread(object sender, ScanEventArgs e)
        {
            // A scan raised on the main thread is delivered at once. From any other thread, the
            // scan is stored in the shared fields under barcodeLock and the parameterless
            // InvokeBarcode is posted to read them back. While the scanner is disabled the scan is
            // only logged.
            if (_scannerEnabled)
            {
                if (MainThread.IsMainThread)
                {
                    InvokeBarcode(sender, e);
                    return;
                }
                lock (barcodeLock)
                {
                    barcodeData = e.Data;
                    barcodeType = e.LabelType;
                    barcodeObject = sender;
                    MainThread.BeginInvokeOnMainThread(InvokeBarcode);
                }
            }
            else LogDataLayerMessage("Scanner disabled. Discarded '" + e.Data + "'");
        }

        public void InvokeBarcode()
        {
            // Rebuilds the scan arguments from the fields that InvokeBarcodeOnMainThread stored;
            // it runs when the main thread processes that post.
            InvokeBarcode(barcodeObject, new ScanEventArgs { Data = barcodeData, LabelType = barcodeType });
        }

        public async Task<string[]> ELabelPrefixes()
        {
            // LabelPrefixes is a comma-separated list whose entries are not trimmed. A,B gives two
            // prefixes, A gives one, and null settings or an empty list give an empty array.
            PricerWebSettings settings = await PricerWebSettings();
            string prefixes = settings?.LabelPrefixes;
            if (!string.IsNullOrEmpty(prefixes))
            {
                if (prefixes.Contains(",")) return prefixes.Split(",");
                return new string[] { prefixes };
            }
            return new string[0];
        }

        public async Task<int> ELabelLength()
        {
            PricerWebSettings settings = await PricerWebSettings();
            // BarcodeIsELabel calls this only after it has confirmed that the settings are not
            // null.
            return settings.LabelLength;
        }

        public async Task<bool> BarcodeIsELabel(string barcode)
        {
            try
            {
                // PricerWebSettings caches a non-null result, so once this check passes, the calls
                // in ELabelPrefixes and ELabelLength reuse the cache.
                PricerWebSettings settings = await PricerWebSettings();
                if (settings != null)
                {
                    string[] prefixes = await ELabelPrefixes();
                    int length = await ELabelLength();
                    // A first prefix of * accepts any prefix and only the length is checked.
                    // Otherwise a positive length must match, and then some prefix must start the
                    // barcode. With prefixes G1,G2 and length 17, a 17-character barcode starting
                    // with G1 is a label and a 16-character one is not. With length 0 only the
                    // prefix is checked. An empty entry, as a trailing comma produces, matches
                    // every barcode.
                    if (prefixes.Length != 0 && prefixes[0] == "*" && length > 0) return barcode.Length == length;
                    if (length > 0 && barcode.Length != length) return false;
                    foreach (string prefix in prefixes)
                    {
                        if (barcode.StartsWith(prefix)) return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any failure, including a null barcode, is logged and reported as not a label.
                LogDataLayerMessage("ELabel Barcode Error:" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Declared async void, so it returns to its caller at the first await and the caller never
        /// sees later exceptions. NewBarcode is raised only after the label check has finished.
        /// </summary>
        public async void InvokeBarcode(object sender, ScanEventArgs e)
        {
            LogDataLayerMessage("Scanned " + e.LabelType + " '" + e.Data + "'");
            // Command codes are interpreted before the enabled check. An interpreted code ends
            // here and is never passed to NewBarcode listeners.
            if (CheckForQRCodes(e.Data)) return;

            if (_scannerEnabled)
            {
                // Labels are tagged only after a PricerManager has been assigned to PricerMan. The
                // tag is put in front of LabelType, so an EAN13 scan becomes ELabel:EAN13.
                if (PricerMan != null)
                {
                    if (await BarcodeIsELabel(e.Data))
                    {
                        LogDataLayerMessage("Elabel " + e.Data + " scanned.");
                        e.LabelType = "ELabel:" + e.LabelType;
                    }
                }
                if (NewBarcode != null) NewBarcode.Invoke(sender, e);
                else LogDataLayerMessage("Discarded " + e.Data + ". No Event Listeners.");
            }
            else LogDataLayerMessage("Discarded " + e.Data + ". Scanner Not enabled");
        }

        public void CreateScanEvent(string data, string source)
        {
            // Feeds typed or simulated input through the same path as a real scan but skips the
            // main-thread hand-off. The label type records the source, for example
            // Manual:Keyboard. The sender is the current broadcast receiver, which may be null.
            LogDataLayerMessage("Create fake scan " + data + " from " + source);
            var args = new ScanEventArgs();
            args.Data = data;
            args.LabelType = "Manual:" + source;
            InvokeBarcode(myBR, args);
        }

        private bool CheckForQRCodes(string data)
        {
            try
            {
                // Only data beginning with CP or KIOSKMODE: is tried as a command. When
                // CommandInterpreted returns false the data goes on as an ordinary barcode, so
                // CPU123 is delivered to listeners.
                if (data == null) data = "";
                if (data.StartsWith("CP") || data.StartsWith("KIOSKMODE:")) return CommandInterpreted(data);
            }
            catch (Exception ex)
            {
                LogDataLayerMessage("Check for QR Codes Error: " + ex.Message + ":'" + data + "'");
            }
            return false;
        }

        private bool CommandInterpreted(string data)
        {
            try
            {
                LogDataLayerMessage("Interpreting command data: '" + data + "'");
                // Replace removes every occurrence of CPCMD:, not only the leading one. A bare
                // CPCMD: with nothing after it is logged as invalid but still counts as handled,
                // so it never reaches NewBarcode listeners.
                if (data.StartsWith("CPCMD:"))
                {
                    data = data.Replace("CPCMD:", "");
                    if (data.Length > 0)
                    {
                        LogDataLayerMessage("Valid command data: '" + data + "'");
                        RaiseExecuteCommand(data);
                    }
                    else LogDataLayerMessage("Invalid command data: '" + data + "'");
                    return true;
                }

                if (data.StartsWith("CPIPWITHPORT:"))
                {
                    data = data.Replace("CPIPWITHPORT:", "");
                    // The payload must split on ^ into exactly three parts, ip^middle^port, and
                    // the middle part is not used; h^x^8080 sets host h and port 8080. With any
                    // other part count the code leaves this block with the prefix already
                    // stripped. It then returns false, and the scan is delivered as a barcode.
                    if (data.Contains('^'))
                    {
                        string[] parts = data.Split('^');
                        if (parts.Length == 3)
                        {
                            string ip = parts[0];
                            string port = parts[2];
                            // A subnet mismatch is only logged; the address is stored anyway.
                            if (SubNet(ip) != LocalSubNet())
                                LogDataLayerMessage("IP address subnet scanned on desktop " + SubNet(ip) + " does not match local IP subnet " + LocalSubNet());

                            // The non-short-circuit & runs the port update even when the URL
                            // update fails. The event fires only when both updates succeed.
                            if (UpdateServerURL(ip) & UpdateServerPort(port)) ServerBarCodeScanned?.Invoke(ip);
                            else LogDataLayerMessage("Unable to update settings from : " + data);
                            return true;
                        }
                    }
                    else LogDataLayerMessage("Missing Colon. Data not usable: " + data);
                }

                if (data.StartsWith("KIOSKMODE:"))
                {
                    // The word after the colon must be exactly ON or OFF. Anything else, including
                    // an empty value, is ignored but still consumed. If ChangeKioskMode throws,
                    // the catch below returns false, and the code then goes on as an ordinary
                    // barcode.
                    if (data.Split(':')[1] == "ON") ChangeKioskMode(true);
                    else if (data.Split(':')[1] == "OFF") ChangeKioskMode(false);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogDataLayerMessage("Error: " + ex.Message + ": Command not interpreted:" + data);
            }
            return false;
        }

        public void ChangeKioskMode(bool on)
        {
            // Throws when the device has no Enterprise Home Screen file; the command handler logs it.
            new ZebraEnterpriseHomeScreenFileModder().KioskModeIsEnabled = on;
            LogDataLayerMessage("Kiosk mode changed to " + (on ? "On" : "Off"));
        }

        public bool UpdateServerURL(string url)
        {
            try
            {
                // An identical value, compared case-sensitively, counts as success and nothing is
                // written. Any exception is logged and returns false.
                string current = settingMan.ReadVar("HostURL");
                if (current.Equals(url, StringComparison.Ordinal))
                {
                    LogDataLayerMessage("The server address '" + current + "' is already correct.");
                    return true;
                }
                if (SettingMan.UpdateSetting("HostURL", url, false))
                {
                    LogDataLayerMessage("The server address is now " + url);
                    return true;
                }
                LogDataLayerMessage("Cannot update Server Address to " + url);
                return false;
            }
            catch (Exception ex)
            {
                LogDataLayerMessage("Server URL update Error:" + ex.Message);
            }
            return false;
        }

        public bool UpdateServerPort(string newPort)
        {
            int port = 0;
            try
            {
                // Non-numeric text, zero and values above 65535 are rejected with a logged message
                // and false, so 70000 fails and 8080 passes. The stored text is compared exactly
                // as written, so 08080 is written even when 8080 is stored.
                if (!int.TryParse(newPort, out port)) throw new Exception("Could not parse " + newPort + " as integer");
                if (port > 65535 | port == 0) throw new Exception(string.Format("Port {0} is not valid.", port));

                string current = settingMan.ReadVar("HostPort");
                if (!current.Equals(newPort, StringComparison.Ordinal))
                {
                    if (SettingMan.UpdateSetting("HostPort", newPort, false)) LogDataLayerMessage("The server port is now " + newPort);
                    else throw new Exception("Port not updated to " + newPort);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogDataLayerMessage("Port update Error:" + ex.Message);
            }
            return false;
        }

        public void RaiseExecuteCommand(string message)
        {
            ExecuteCommand?.Invoke(message);
        }

        public void NetFinderComplete(string address)
        {
            try
            {
                // An exception thrown by a subscriber is logged here and does not reach
                // NetworkDatabase, which raised the event.
                NetFinderIsComplete?.Invoke(address);
            }
            catch (Exception ex)
            {
                LogDataLayerMessage(ex.Message);
            }
        }

        // -------------------------------------------------------------------
        // Messages and logging

        public void HandleNetworkWarningMessage(string message)
        {
            try
            {
                // The warning is stored before the event is raised, so subscribers can also read
                // it from ServerSoftwareVersionWarning. A null message is caught and reported
                // through ErrorMessageEvent.
                if (message == null) throw new ArgumentNullException(nameof(message));
                ServerSoftwareVersionWarning = message;
                WarningMessageEvent?.Invoke(message);
                LogDataLayerMessage("Net Warning:" + message);
            }
            catch (Exception ex)
            {
                ErrorMessageEvent?.Invoke("UpdateNetworkStatusMessage error:" + ex.Message);
            }
        }

        public void UpdateNetworkStatusMessage(string message)
        {
            try
            {
                // A null message is reported through ErrorMessageEvent and is not logged.
                if (message == null) throw new ArgumentNullException(nameof(message));
                LogDataLayerMessage("Net:" + message);
            }
            catch (Exception ex)
            {
                ErrorMessageEvent?.Invoke("UpdateNetworkStatusMessage error:" + ex.Message);
            }
        }

        public void UpdateSQLDataStatusMessage(string message)
        {
            try
            {
                if (message == null) throw new ArgumentNullException(nameof(message));
                LogDataLayerMessage("SQL:" + message);
            }
            catch (Exception ex)
            {
                ErrorMessageEvent?.Invoke("UpdateSQLDataStatusMessage error:" + ex.Message);
            }
        }

        public void LogDataLayerMessage(string message)
        {
            // Logger failures never propagate; they become ErrorMessageEvent notifications, so
            // every caller can log without a try block of its own.
            try
            {
                dataLogger.Write(message);
            }
            catch (Exception ex)
            {
                ErrorMessageEvent?.Invoke("Data Log error:" + ex.Message);
            }
        }

        public void LogUIMessage(string message)
        {
            try
            {
                uiLogger.Write(message);
            }
            catch (Exception ex)
            {
                ErrorMessageEvent?.Invoke("UI Log error:" + ex.Message);
            }
        }

        public void UpdateProgressPercent(int percent)
        {
            ProgressPercent?.Invoke(percent);
        }

        // -------------------------------------------------------------------
        //
        public SQLLiteDatabase SQLDb
        {
            get
            {
                // Created and opened on first read. The status handler is attached before
                // CreateLanvaTixDB runs, so database creation messages are logged under SQL:.
                if (_sqlDB == null)
                {
                    _sqlDB = new SQLLiteDatabase();
                    _sqlDB.UpdateStatusEvent += UpdateSQLDataStatusMessage;
                    _sqlDB.CreateLanvaTixDB("Inventory.db3");
                }
                return _sqlDB;
            }
        }

        // -------------------------------------------------------------------

        // Shake Properties
        public bool ShakeSKUEnable { get { return GetSettingBool("ShakeSKU:Enable"); } set { UpdateSettingBool("ShakeSKU:Enable", value); } }
        /// <summary>
        /// Each shake flag maps to a boolean setting with the flag's name and an :Enable suffix,
        /// read and written through NetworkDatabase.
        /// </summary>
        public bool ShakeDescEnable { get { return GetSettingBool("ShakeDesc:Enable"); } set { UpdateSettingBool("ShakeDesc:Enable", value); } }
        public bool ShakeOrgQtyEnable { get { return GetSettingBool("ShakeOrgQty:Enable"); } set { UpdateSettingBool("ShakeOrgQty:Enable", value); } }
        public bool ShakeEditedQtyEnable { get { return GetSettingBool("ShakeEditedQty:Enable"); } set { UpdateSettingBool("ShakeEditedQty:Enable", value); } }
        public bool ShakeVarianceQtyEnable { get { return GetSettingBool("ShakeVarianceQty:Enable"); } set { UpdateSettingBool("ShakeVarianceQty:Enable", value); } }
        /// <summary>
        /// Only values from 0 to 5 inclusive are stored. A value of 6 or -1 is logged and the
        /// stored value stays as it was.
        /// </summary>
        public int ShakeSensorSpeed { get { return GetSettingInt("ShakeSensorSpeed"); } set { if (value >= 0 && value <= 5) UpdateSetting("ShakeSensorSpeed", value.ToString()); else LogDataLayerMessage("Value must be between 0-5."); } }
        // -------------------------------------------------------------------

        public float SpeechVolume
        {
            get { return GetSettingFloat("SpeechVolume"); }
            set
            {
                // Clamped to 0–100 before storing, so 150 is stored as 100 and -3 as 0. The getter
                // narrows the stored double to float.
                if (value < 0.0f) value = 0.0f;
                if (value > 100.0f) value = 100.0f;

                UpdateSetting("SpeechVolume", value.ToString());
            }
        }

        public float SpeechPitch
        {
            get { return GetSettingFloat("SpeechPitch"); }
            set
            {
                // Uses the same 0–100 clamp as SpeechVolume.
                if (value < 0.0f) value = 0.0f;
                if (value > 100.0f) value = 100.0f;

                UpdateSetting("SpeechPitch", value.ToString());
            }
        }
        List<Locale> _locales = new List<Locale>();
        readonly object localLock = new object();
        /// <summary>
        /// Loads the platform's text-to-speech locales sorted by name and swaps the whole list in
        /// under localLock. The list is built before the swap, so readers see either the old list
        /// or the complete new one. Returns the new count.
        /// </summary>
        public async Task<int> PopulateLocales()
        {
            List<Locale> nl = await LocalesAsync();
            lock (localLock)
            {
                _locales = nl;
                return _locales.Count;
            }
        }

        public List<Locale> Locales { get => _locales; set => _locales = value; }
        public async Task<List<Locale>> LocalesAsync()
        {
            var locales = await TextToSpeech.GetLocalesAsync();
            return locales.OrderBy(o => o.Name).ToList();
        }

        public async Task<bool> SetSpeechLanguage(string language)
        {
            bool result = true;
            // Reloads only when the list exists and is empty. A null list skips the reload,
            // because comparing null with 0 gives false.
            if (_locales?.Count == 0) await PopulateLocales();

            // The argument must have the form Language;Country, such as en;GB. Text without a
            // semicolon throws IndexOutOfRangeException. A pair not found in Locales, compared
            // without regard to case, is replaced by EN;United States. The result is always true.
            string lang = language.Split(";")[0];
            string country = language.Split(';')[1];
            if (!Locales.Any(w => w.Language.Equals(lang, StringComparison.InvariantCultureIgnoreCase) && w.Country.Equals(country, StringComparison.InvariantCultureIgnoreCase)))
            {
                // This language is not in Locales list.
                language = "EN;United States";
            }
            settingMan.UpdateSetting("SpeechLanguage", language);
            return result;
        }

        public Locale SpeechLocale
        {
            get
            {
                // Reads the stored pair. When Locales has no match, the setting is reset to
                // EN;United States. Returns the Locale that matches the pair read at the start, or
                // null.
                string lang = SpeechLanguage.Split(";")[0];
                string country = SpeechLanguage.Split(';')[1];
                if (!Locales.Any(w => w.Language.Equals(lang, StringComparison.InvariantCultureIgnoreCase) && w.Country.Equals(country, StringComparison.InvariantCultureIgnoreCase)))
                {
                    // This language is not in Locales list.
                    SpeechLanguage = "EN;United States";
                }
                return Locales.FirstOrDefault(w => w.Language.Equals(lang, StringComparison.InvariantCultureIgnoreCase) && w.Country.Equals(country, StringComparison.InvariantCultureIgnoreCase));
            }
            set
            {
                // A Locale is stored as Language;Country, so Language en with Country GB becomes
                // en;GB, and null stores the EN;United States fallback. The SpeechLanguage setter
                // then checks the pair.
                if (value != null) SpeechLanguage = value.Language + ";" + value.Country;
                else SpeechLanguage = "EN;United States";
            }
        }

        public string SpeechLanguage
        {
            get
            {
                return settingMan.ReadVar("SpeechLanguage");
            }
            set
            {
                // The check runs under localLock, so a list swap in PopulateLocales waits until it
                // ends; the write happens after the lock is released. Text without a semicolon
                // throws before anything is stored.
                lock (localLock)
                {
                    string lang = value.Split(";")[0];
                    string country = value.Split(';')[1];
                    if (!Locales.Any(w => w.Language.Equals(lang, StringComparison.InvariantCultureIgnoreCase) && w.Country.Equals(country, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // This language is not in Locales list.
                        value = "EN;United States";
                    }
                }
                settingMan.UpdateSetting("SpeechLanguage", value);
            }
        }

        /// <summary>
        /// The speech flags follow the same pattern as the shake flags: a boolean setting with the
        /// flag's name and an :Enable suffix.
        /// </summary>
        public bool SpeechIsEnabled { get { return GetSettingBool("Speech:Enable"); } set { UpdateSettingBool("Speech:Enable", value); } }
        public bool SpeechFirstScanEnable { get { return GetSettingBool("SpeechFirstScan:Enable"); } set { UpdateSettingBool("SpeechFirstScan:Enable", value); } }
        public bool SpeechEditEnable { get { return GetSettingBool("SpeechEdit:Enable"); } set { UpdateSettingBool("SpeechEdit:Enable", value); } }
        public bool SpeechSKUEnable { get { return GetSettingBool("SpeechSKU:Enable"); } set { UpdateSettingBool("SpeechSKU:Enable", value); } }
        public bool SpeechDescEnable { get { return GetSettingBool("SpeechDesc:Enable"); } set { UpdateSettingBool("SpeechDesc:Enable", value); } }
        public bool SpeechOrgQtyEnable { get { return GetSettingBool("SpeechOrgQty:Enable"); } set { UpdateSettingBool("SpeechOrgQty:Enable", value); } }
        public bool SpeechEditedQtyEnable { get { return GetSettingBool("SpeechEditedQty:Enable"); } set { UpdateSettingBool("SpeechEditedQty:Enable", value); } }
        public bool SpeechVarianceQtyEnable { get { return GetSettingBool("SpeechVarianceQty:Enable"); } set { UpdateSettingBool("SpeechVarianceQty:Enable", value); } }

        // -------------------------------------------------------------------

        public bool UpdateSetting(string name, string value) { return netDb.UpdateSetting(name, value); }
        /// <summary>
        /// These pass straight through to NetworkDatabase, which was built with the setting
        /// manager. GetSettingFloat narrows the double value to float.
        /// </summary>
        public void UpdateSettingBool(string name, bool value) { netDb.UpdateSettingBool(name, value); }
        public string GetSetting(string name) { return netDb.SettingValue(name); }
        public bool GetSettingBool(string name) { return netDb.SettingValueBool(name); }
        public double GetSettingDouble(string name) { return netDb.SettingValueDouble(name); }
        public float GetSettingFloat(string name) { return (float)netDb.SettingValueDouble(name); }
        public int GetSettingInt(string name) { return netDb.SettingValueInt(name); }

        // ------------------------------------------------------------------
        // Needed for receive
        public bool ReceiveAssume0 { get { return netDb.SettingValueBool("ReceiveAssume0"); } set { netDb.UpdateSettingBool("ReceiveAssume0", value); } }
        // For quick receive
        public bool ReceiveAssume1 { get { return netDb.SettingValueBool("ReceiveAssume1"); } set { netDb.UpdateSettingBool("ReceiveAssume1", value); } }
        // For manual receive
        public bool ReceiveRescanAdd1 { get { return netDb.SettingValueBool("ReceiveAdd1SecondScan"); } set { netDb.UpdateSettingBool("ReceiveAdd1SecondScan", value); } }

        // -------------------------------------------------------------------
        // Needed for counting
        public bool CountAssume0 { get { return netDb.SettingValueBool("CountAssume0"); } set { netDb.UpdateSettingBool("CountAssume0", value); } }
        /// <summary>
        /// The rescan flags read settings with different names: CountRescanAdd1 uses
        /// CountAdd1SecondScan, just as ReceiveRescanAdd1 uses ReceiveAdd1SecondScan.
        /// </summary>
        public bool CountAssume1 { get { return netDb.SettingValueBool("CountAssume1"); } set { netDb.UpdateSettingBool("CountAssume1", value); } }
        public bool CountRescanAdd1 { get { return netDb.SettingValueBool("CountAdd1SecondScan"); } set { netDb.UpdateSettingBool("CountAdd1SecondScan", value); } }

        // -------------------------------------------------------------------
        public bool OrderRescanAdd1 { get { return netDb.SettingValueBool("OrderAdd1SecondScan"); } set { netDb.UpdateSettingBool("OrderAdd1SecondScan", value); } }

        // Use Alphanumeric password entry screen
        public bool UseAlphaPasswordKeyboard { get { return netDb.SettingValueBool("AlphaPasswords"); } set { netDb.UpdateSettingBool("AlphaPasswords", value); } }
        // -------------------------------------------------------------------

        // For Installation Setup.
        public bool SettingExists(string name) { return netDb.SettingExists(name); }

        // For Installation Setup.
        public bool AddOrUpdateSetting(string name, string value, string Category = "System", bool quiet = false) { return netDb.AddOrUpdateSetting(name, value, Category, quiet); }
        /// <summary>
        /// Thin pass-throughs to NetworkDatabase with matching names; SettingValueBoolean calls
        /// SettingValueBool.
        /// </summary>
        public int AddSettingIfNotExist(Setting setting) { return netDb.AddSettingIfNotExist(setting); }
        public int SettingValueInt(string name) { return netDb.SettingValueInt(name); }
        public double SettingValueDouble(string name) { return netDb.SettingValueDouble(name); }
        public bool SettingValueBoolean(string name) { return netDb.SettingValueBool(name); }
        public string SettingValue(string name) { return netDb.SettingValue(name); }
        public int IPAddressCount() { return netDb.IPAddressCount(); }

        public async Task<StoreInfo> GetStoreInfo()
        {
            // Most server wrappers below follow this pattern: call NetworkDatabase, then
            // RecordActivity to log the traffic and copy LastError.
            StoreInfo info = await netDb.StoreInfo();
            RecordActivity();
            return info;
        }

        List<Employee> cachedEmployees = new List<Employee>();
        DateTime lastEmployeeUpdateTime = DateTime.MinValue;

        /// <summary>
        /// Returns a list cached for five minutes. While the network is up, an empty or expired
        /// cache is refreshed from the server: a list fetched at minute 0 is returned as is at
        /// minute 4 and fetched again at minute 6. Without the network, an empty cache is filled
        /// from the local database and a full cache is returned however old it is.
        /// </summary>
        public async Task<List<Employee>> EmployeeList()
        {

            // Local cache solves Retail Pro's 150ms delay.
            if (NetworkIsAvailable && (cachedEmployees.Count == 0 | lastEmployeeUpdateTime.AddMinutes(5) < DateTime.Now))
            {
                List<Employee> employees = await netDb.EmployeeList();
                RecordActivity();
                // An empty or missing server list throws and leaves the existing cache unchanged.
                // The cache and its time are updated only after the local save has been attempted.
                if (employees == null || employees.Count == 0) throw new Exception("Could not get employee list from server.");
                ReplaceLocalEmployees(employees); // Save to local database for when server is unavailable.
                cachedEmployees = employees;
                lastEmployeeUpdateTime = DateTime.Now;
            }
            else if (cachedEmployees.Count == 0)
                cachedEmployees = LocalEmployeeList(); // No network: the employees saved at the last download.
            return cachedEmployees;
        }

        public Employee CurrentEmployee { get { return netDb.Employee; } set { netDb.Employee = value; } }

        /// <summary>
        /// Errors are logged and an empty list is returned, so EmployeeList falls back to no
        /// employees and does not fail.
        /// </summary>
        List<Employee> LocalEmployeeList()
        {
            try
            {
                return SQLDb.Employees();
            }
            catch (Exception ex)
            {
                LogDataLayerMessage(ex.ToString());
                LogDataLayerMessage("Cannot get local employees");
            }

            return new List<Employee>();
        }

        /// <summary>
        /// Errors are logged and 0 is returned; EmployeeList does not use the count.
        /// </summary>
        int ReplaceLocalEmployees(List<Employee> employeeList)
        {
            try
            {
                return SQLDb.ReplaceEmployees(employeeList);
            }
            catch (Exception ex)
            {
                LogDataLayerMessage(ex.ToString());
                LogDataLayerMessage("Cannot replace local employees");
            }

            return 0;
        }

        public async Task<List<RetailLocation>> RetailLocations()
        {
            List<RetailLocation> locations = await netDb.RetailLocations();
            RecordActivity();
            return locations;
        }

        public async Task<List<AdjustmentReason>> AdjustmentReasons()
        {
            List<AdjustmentReason> reasons = await netDb.AdjustmentReasons();
            RecordActivity();
            return reasons;
        }

        public async Task<List<Season>> Seasons()
        {
            List<Season> seasons = await netDb.Seasons();
            RecordActivity();
            return seasons;
        }

        public async Task<bool> SendFile(string filename, bool useCompression)
        {
            // Reads the whole file as text. With compression the contents are gzipped and .gz is
            // added to the name sent, so report.log is sent as report.log.gz; the local file is
            // not changed.
            string contents = File.ReadAllText(filename);
            if (useCompression)
            {
                contents = await Compression.ToGZip(contents);
                filename = filename + ".gz";
            }
            bool result = await netDb.SendFile(filename, contents);
            RecordActivity();
            return result;
        }

        private PricerManager _pricerMan;

        /// <summary>
        /// Builds a new PricerManager on each call without storing it; scan tagging uses it only
        /// after it has been assigned to PricerMan. Throws when the settings cannot be loaded or
        /// the module is disabled. The three repositories share one PricerWebData built from those
        /// settings.
        /// </summary>
        public async Task<PricerManager> GetPricerMan()
        {
            PricerWebSettings settings = await PricerWebSettings();

            if (settings == null) throw new Exception("Cannot Get Pricer Settings");

            if (!settings.Enabled) throw new Exception("Pricer Module Not Enabled.");

            var pricerWebData = new PricerWebData(settings);

            return new PricerManager
                (datasource: this,
                itemRepo: new PricerGenericRepo<Item>(pricerWebData),
                labelRepo: new PricerGenericRepo<LanvaTix.Models.Pricer.Label>(pricerWebData),
                linkRepo: new PricerGenericRepo<Link>(pricerWebData),
                pricerSettings: settings);
        }

        public PricerManager PricerMan
        {
            get => _pricerMan;
            set => _pricerMan = value;
        }

		PricerWebSettings _pricerWebSettings;
		public async Task<PricerWebSettings> PricerWebSettings ()
		{
			// Only a non-null result is cached, so while the server returns none, every call asks
			// again. Once loaded, the settings are not refreshed for the life of this instance.
			if (_pricerWebSettings == null)
			{
				_pricerWebSettings = await netDb.PricerWebSettings();
				RecordActivity();
			}

			return _pricerWebSettings;
		}

		public async Task<List<VendorSummary>> VendorSummariesForOrderStatus(OrderStatusType status)
        {
            List<VendorSummary> Vendors;
            Vendors = await netDb.VendorSummariesForOrderStatus(status);
            RecordActivity();
            return Vendors;
        }

        public async Task<VendorItemPlus> VendorItem(string itemNumber, string vGuid)
        {
            VendorItemPlus vItem;
            vItem = await netDb.VendorItem(itemNumber, vGuid);
            RecordActivity();
            return vItem;
        }

        public async Task<List<OrderSummary>> OrderSummariesForVendor(OrderStatusType status, string vGuid)
        {
            List<OrderSummary> summaries;
            summaries = await netDb.OrderSummariesForVendor(status, vGuid);
            RecordActivity();
            return summaries;
        }

        public async Task<List<Order>> Orders(OrderStatusType status, Guid vendorGuid, string key, bool incInv, bool incVend, bool incBarcodes)
        {
            List<Order> orderLines;
            orderLines = await netDb.Orders(status, vendorGuid, key, incInv, incVend, incBarcodes);
            RecordActivity();
            return orderLines;
        }

        /// <summary>
        /// Logs NetworkDatabase's last communication text when VerboseLogging is on, and logs any
        /// non-empty error. LastError is copied even when it is null or empty, which clears an
        /// earlier error.
        /// </summary>
        private void RecordActivity()
        {
            if (SettingMan.ReadBoolean("VerboseLogging")) LogDataLayerMessage(netDb.LastCommsAcivity);
            if (netDb.LastError != null && netDb.LastError.Length > 0) LogDataLayerMessage("Error:" + netDb.LastError);
            LastError = netDb.LastError;
        }

        public async Task<Order> CreateProposedOrderLine(OrderStatusType status, string key, string vGuid, string promoId, string itemNumber, double qty)
        {
            // Only an empty string is rejected, and before any server call; a null guid is passed
            // on.
            if (vGuid == string.Empty) throw new Exception("Cannot create an order with No Vendor Guid");
            Order order;
            order = await netDb.CreateProposedOrderLine(status, key, vGuid, promoId, itemNumber, qty);
            RecordActivity();
            return order;
        }

        public async Task<bool> OrderExistsOnServer(int orderId)
        {
            bool result;
            result = await netDb.OrderExists(orderId);
            RecordActivity();
            return result;
        }

        public async Task<Order> GetOrderFromServer(int orderId)
        {
            Order order;
            order = await netDb.Order(orderId);
            RecordActivity();
            return order;
        }

        public async Task<Order> GetOrderFromServer(string vendorGuid, OrderStatusType status, string key, string promoId, string itemNumber)
        {
            Order order;
            order = await netDb.Order(vendorGuid, status, key, promoId, itemNumber);
            RecordActivity();
            return order;
        }

        public async Task<Order> UpdateOrderLine(Order order)
        {
            Order newOrder;
            newOrder = await netDb.UpdateOrderLine(order);

            //It worked!
            if (newOrder != null)
            {
                // On success, both the submitted order and the returned one are marked as having
                // no changes and as not offline. A null result leaves the submitted order's flags
                // as they were, so it still reads as pending.
                order.ThereWereChanges = false;
                order.IsOfflineOrder = false;
                newOrder.ThereWereChanges = false;
                newOrder.IsOfflineOrder = false;
            }
            RecordActivity();
            return newOrder;
        }

        public async Task<Order> AddOrderLine(Order order)
        {
            Order newOrder;
            newOrder = await netDb.AddOrderLine(order);

            //It worked
            if (newOrder != null)
            {
                // Handles the flags the same way as UpdateOrderLine.
                order.ThereWereChanges = false;
                order.IsOfflineOrder = false;
                newOrder.ThereWereChanges = false;
                newOrder.IsOfflineOrder = false;
            }
            RecordActivity();
            return newOrder;
        }

        public async Task<bool> DeleteOrderLine(Order item)
        {
            bool result;
            // The server identifies the line by OrderId together with LabelLine1.
            result = await netDb.DeleteOrderLine(item.OrderId, item.LabelLine1);
            RecordActivity();
            return result;
        }

        public List<PalmSession> LocalPalmSessions()
        {
            return SQLDb.PalmSessions();
        }

        public List<PalmItem> LocalPalmItems(int palmID)
        {
            return SQLDb.PalmItems(palmID);
        }

        public int LocalPalmItemCount(int palmID)
        {
            return SQLDb.PalmItemCount(palmID);
        }

        public List<PalmItem> AllLocalPalmItems()
        {
            return SQLDb.PalmItems();
        }

        public bool DeleteLocalPalmSessionIncludeItems(string groupId, string vendorGuid, int palmID)
        {
            // Only palmID selects what is deleted: the session when one exists, then its items in
            // every case. Always returns true; database errors propagate to the caller.
            var thisPalm = SQLDb.PalmSession(palmID);
            if (thisPalm != null) SQLDb.DeletePalmSession(thisPalm);
            SQLDb.DeletePalmItems(palmID);
            return true;
        }

        public int MyPalmID(string groupId)
        {
            // Sessions are sorted oldest first, so Last is the newest session for the group. A
            // group without sessions gives -999999.
            List<PalmSession> pSessions = (from o in SQLDb.PalmSessions() where o.GroupID == groupId orderby o.TimeStamp select o).ToList();
            if (pSessions.Count > 0) return pSessions.Last().PalmID;
            return -999999;
        }

        public int AddMyPalmID(string groupId, string vendorGuid, int palmID, string employeeName)
        {
            var ps = new PalmSession();
            // MyPalmID sorts sessions on the time stamp set here.
            ps.TimeStamp = DateTime.Now;
            ps.GroupID = groupId;
            ps.VendorGuid = vendorGuid;
            ps.PalmID = palmID;
            ps.EmployeeName = employeeName;
            return SQLDb.AddPalmSession(ps);
        }

        public int UpdateMyPalmID(string groupId, string vendorGuid, int palmID, string employeeName)
        {
            // Creates the session when it is missing, then reads it again and refreshes its time
            // stamp, which makes it the newest for MyPalmID. An existing session keeps its group,
            // vendor and employee; only its time stamp changes.
            var ps = SQLDb.PalmSession(palmID);
            if (ps == null)
            {
                AddMyPalmID(groupId, vendorGuid, palmID, employeeName);
                ps = SQLDb.PalmSession(palmID);
            }
            ps.TimeStamp = DateTime.Now;
            return SQLDb.UpdatePalmSession(ps);
        }

        public async Task<List<PalmItem>> GetPalmItemsForOrderGroup(string groupID, string vendorGuid, int palmID, int timeoutms)
        {
            List<PalmItem> palmItems = await netDb.GetPalmItemsForOrderGroup(groupID, vendorGuid, palmID, timeoutms);
            RecordActivity();
            return palmItems;
        }

        public async Task<PalmItem> GetPalmItem(string po_PickGroup, int palmID, string itemNumber)
        {
            PalmItem palm = await netDb.GetPalmItem(po_PickGroup, palmID, itemNumber);
            // Server flags on the fetched item are reset before it is returned.
            if (palm != null) palm.ResetServerFlags();
            RecordActivity();
            return palm;
        }

        public async Task<bool> AddUpdatePalmItem(PalmItem palmItem)
        {
            bool result = await netDb.AddUpdatePalmItem(palmItem);
            RecordActivity();
            return result;
        }

        public async Task<bool> UpdateCPReceive(string groupID, string vendorGuid, string VendorID, int palmID)
        {
            bool result = await netDb.UpdateCPReceive(groupID, vendorGuid, VendorID, palmID);
            RecordActivity();
            return result;
        }

        public async Task<bool> ChangeCountStatus(string countID, string status)
        {
            bool result = await netDb.ChangeCountStatus(countID, status);
            RecordActivity();
            return result;
        }

        public async Task<List<CountHeaderPlus>> Counts(string status, bool includeStats = true, string countID = "")
        {
            List<CountHeaderPlus> counts = await netDb.Counts(status, includeStats, countID);
            // Unlike most wrappers, this one only copies LastError and logs nothing.
            LastError = netDb.LastError;
            return counts;
        }

        public async Task<List<CountDetailPlus>> CountDetailItems(string countID)
        {
            List<CountDetailPlus> items = await netDb.CountDetailItems(countID);
            RecordActivity();
            return items;
        }

        public async Task<CountDetailPlus> CountDetailItem(string countID, string searchString)
        {
            CountDetailPlus item;
            item = await netDb.CountDetailItem(countID, searchString);
            RecordActivity();
            return item;
        }

        // Uncondtionaly Save (Add or Updates a count) using relatively slow server-delayed fireforget. Use this when there is no GUI display.
        public async void AddUpdateCountDetailItemAsync(CountDetailPlus item, bool manageEdits = false)
        {
            // Fire-and-forget: it is async void, so the caller can neither await it nor see its
            // result. Edits are accepted before sending and rolled back with UnAcceptEdits when
            // the server does not confirm. Without manageEdits the item's edit state is not
            // touched.
            if (manageEdits) item.AcceptEdits();
            bool received = await netDb.AddUpdateCountItem(item);
            RecordActivity();
            if (!received && manageEdits) item.UnAcceptEdits();
        }

        // Uncondtionaly Save (Add or Updates a count) using slow server-delayed confimation. May not be acceptble when waiting for GUI response.
        public async Task<bool> AddUpdateCountDetailItem(CountDetailPlus item, bool manageEdits = false)
        {
            // Uses the same accept-then-roll-back order, but the caller awaits the server's
            // confirmation.
            if (manageEdits) item.AcceptEdits();
            bool received = await netDb.AddUpdateCountItem(item);
            RecordActivity();
            if (!received && manageEdits) item.UnAcceptEdits();
            return received;
        }

        public async Task<bool> UpdateCPCount(string countID)
        {
            bool success = await netDb.UpdateCPCount(countID);
            RecordActivity();
            return success;
        }

        public async Task<InventoryItemPlus> GetInventoryItem(string searchText, bool createFromCatalog = true)
        {
            // Empty input and a missing network both throw before any server request, so callers
            // need to catch both.
            if (string.IsNullOrEmpty(searchText))
            {
                throw new ArgumentException("'searchText' cannot be null or empty.", nameof(searchText));
            }
            if (!NetworkIsAvailable) throw new Exception("No network.");
            InventoryItemPlus iItem = await netDb.GetInventoryItem(searchText, createFromCatalog);
            RecordActivity();
            return iItem;
        }

        public async Task<bool> UpdateItemPairAsync(InventoryPair invPair)
        {
            bool success = await netDb.UpdateItemPairAsync(invPair);
            RecordActivity();
            return success;
        }

        public async Task<bool> AddBarcodeToItemNumber(string itemNumber, string barcode, string codeType, bool allowReassign)
        {
            bool result;
            result = await netDb.AddBarcodeToItemNumber(itemNumber, barcode, codeType, allowReassign);
            RecordActivity();
            return result;
        }

        public async Task<List<InventoryImage>> ImagesbyItemNumber(string itemNumber)
        {
            List<InventoryImage> images;
            images = await netDb.ImagesbyItemNumber(itemNumber);
            LastError = netDb.LastError;
            return images;
        }

        public async Task<bool> SaveInventoryImage(InventoryImage invImage)
        {
            bool result;
            result = await netDb.SaveInventoryImage(invImage);
            LastError = netDb.LastError;
            return result;
        }

        public async Task<bool> DeleteInventoryImage(InventoryImage invImage)
        {
            bool result;
            result = await netDb.DeleteInventoryImage(invImage);
            LastError = netDb.LastError;
            return result;
        }

        public async Task<bool> SaveImageToGallery(byte[] bytes, string sourceURL)
        {
            bool result;
            // The image is saved through the platform media service, yet LastError is still copied
            // from NetworkDatabase.
            result = await DependencyService.Get<IMediaService>().SaveImageToGallery(bytes, sourceURL);
            LastError = netDb.LastError;
            return result;
        }

        public async Task<Dictionary<string, byte[]>> GetImageFromGallery()
        {
            var mediaService = DependencyService.Get<IMediaService>();
            return await mediaService.GetImageFromGallery();
        }

        public async Task<Dictionary<string, byte[]>> PickImageFromGallery()
        {
            // Returns null when the user cancels the picker. Otherwise the whole photo is read
            // into memory and returned as a one-entry dictionary keyed by its file name.
            var result = await MediaPicker.PickPhotoAsync(new MediaPickerOptions
            {
                Title = "Please pick an image"
            });

            if (result != null)
            {
                var stream = await result.OpenReadAsync();

                var memStream = new System.IO.MemoryStream();
                await stream.CopyToAsync(memStream);
                var bytes = memStream.ToArray();
                var pickedImage = new Dictionary<string, byte[]>();
                pickedImage.Add(result.FileName, bytes);
                return pickedImage;
            }

            return null;

        }

        public async Task<bool> AddUpdateELabelItem(Item eLabelItem)
        {
            bool result;
            result = await netDb.SendUpdatedItemToCp(eLabelItem);
            LastError = netDb.LastError;
            return result;
        }

        public async Task<bool> DeleteELabelItemFromCP(string itemId)
        {
            bool result = await netDb.DeleteELabelItem(itemId);
            LastError = netDb.LastError;
            return result;
        }

        // ---
        public int DeleteBuyGuide()
        {
            // Buy guide lines are read from and deleted in the local database; lot counts and lots
            // come from the server.
            return SQLDb.DeleteBuyGuide();
        }

        public BuyGuideLine GetBuyGuideLine(string itemNumber)
        {
            return SQLDb.GetBuyGuideLine(itemNumber);
        }

        public async Task<int> GetBuyGuideLotCount(string storeNumber, int lotsize)
        {
            int lotCount;
            lotCount = await netDb.GetBuyGuideLotCount(storeNumber, lotsize);
            RecordActivity();
            return lotCount;
        }

        public async Task<List<BuyGuideLine>> GetBuyGuideLot(string storeNumber, float number, int lotsize)
        {
            List<BuyGuideLine> lines;
            lines = await netDb.GetBuyGuideLot(storeNumber, number, lotsize);
            RecordActivity();
            return lines;
        }

        public async Task<List<ItemslsPlus>> SalesHistory(string itemNumber)
        {
            List<ItemslsPlus> items;
            items = await netDb.SalesHistory(itemNumber);
            LastError = netDb.LastError;
            return items;
        }

        public async Task<string> ItemNumberFromBarcode(string barcode)
        {
            // Neither logs nor updates LastError.
            return await netDb.ItemNumberFromBarcode(barcode);
        }

        public string SKUKeyboardType
        {
            // Reads and writes through the setting manager directly instead of going through
            // NetworkDatabase.
            get { return settingMan.ReadVar("SKUKeyboardType"); }
            set { settingMan.UpdateSetting("SKUKeyboardType", value); }
        }
    }
}
