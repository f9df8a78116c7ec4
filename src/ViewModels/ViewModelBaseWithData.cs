/*
 * Provides an abstract view model that sits on a DataLayer and turns its state into bindable
 * properties for network and server checks, store info, employee sign-in, menu access, barcode
 * modes, battery, speech, feedback sounds and vibration, label printing and settings. The
 * constructor stores the navigation and data layer; assigning DataSource subscribes the handlers
 * that keep network, battery, server search and warning state current. A scan of the server
 * barcode, or a call to RefreshStoreInfo, runs the chain: guard checks on network and host, then
 * ValidateServer, then fetching StoreInfo and pricer settings. Most settings live in the data
 * layer, so these properties read and write through it instead of keeping local copies. Status
 * text flows through ModelStatus and DataStatus, whose setters log each new message through the
 * data layer before raising change notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using LanvaTix.Data;
using LanvaTix.Models;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanvaTix.ViewModels
{
    public abstract class ViewModelBaseWithData : ViewModelBase
    {
        /// <summary>
        /// Starts at a fixed past value and becomes DateTime.Now each time the StoreInfo setter
        /// accepts a new value, so it records when store info was last loaded.
        /// </summary>
        public DateTime StoreInfoDateStamp { get; private set; } = new DateTime(2001, 1, 1);
        /// <summary>
        /// Lock object for the check-and-set of storeInfoUpdateInProgress in RefreshStoreInfo.
        /// </summary>
        private object storeInfoLock = new object();

        /// <summary>
        /// Replaced by the list fetched in SignIn; Employees exposes this field directly.
        /// </summary>
        private List<Employee> employees = new List<Employee>();

        /// <summary>
        /// Guards the check-and-set of the uploading flag in UploadLogFiles.
        /// </summary>
        private object uploadLock = new object();
        /// <summary>
        /// Percentage threshold used by BatteryLevelLow; a level of 15 or less, but above 0, counts
        /// as low.
        /// </summary>
        private int BatteryLowLimit = 15;

        /// <summary>
        /// Passed to the label manager by PrintBTLabel along with the item being printed.
        /// </summary>
        public string LastScannedBarcode { get; set; } = "";

        public INavigation Navigation;

        bool _networkValidHasBeenRefreshed;
        bool _networkIsValid;
        bool btAvailable;
        bool serverHasBeenValidated;

        bool validating;

        readonly object modelStatusLock = new object();
        bool _searchingForServer;
        DataLayer dataSource;

        /// <summary>
        /// DataSource is assigned through its property setter, which also subscribes the network,
        /// battery, server-search and warning handlers; the constructor then adds the progress and
        /// server-barcode handlers when a data layer is present.
        /// </summary>
        public ViewModelBaseWithData(DataLayer repo, INavigation nav)
        {
            Navigation = nav;
            DataSource = repo;
            if (DataSource != null)
            {
                DataSource.ProgressPercent += DBProgressPercentUpdate;
                DataSource.ServerBarCodeScanned += ServerBarcodeScanned;
            }
        }

        public string LocalIPAddress => DataSource.LocalIPAddress;

        /// <summary>
        /// Raises a change notification only when the value actually changes; it is computed by
        /// RefreshNetworkIsValid, not read live from the data layer.
        /// </summary>
        public bool NetworkIsValid {
            get => _networkIsValid;
            set
            {
                if (_networkIsValid != value)
                {
                    _networkIsValid = value;
                    OnPropertyChanged("NetworkIsValid");
                }
            }
        }

        /// <summary>
        /// Combines three checks into NetworkIsValid: the network must be up, the host must share
        /// the device's subnet and the host setting must not be "Setup". Any single failure makes
        /// the result false.
        /// </summary>
        public void RefreshNetworkIsValid()
        {
            _networkValidHasBeenRefreshed = true;
            bool valid = true;
            if (!NetworkIsAvailable)
            {
                valid = false;
            }

            if (HostURLWrongSubnet)
            {
                valid = false;
            }

            if (HostURLEqualsSetup)
            {
                valid = false;
            }

            NetworkIsValid = valid;
        }

        public bool ShowConnectNetwork => !NetworkIsAvailable;

        /// <summary>
        /// Raised by the data layer when connectivity changes. It re-raises every property that
        /// depends on the network, and on loss it clears ServerHasBeenValidated so the next store
        /// refresh validates the server again.
        /// </summary>
        void NetworkChangedHandler(bool available)
        {
            OnPropertyChanged("NetworkIsAvailable");
            OnPropertyChanged("ServerNeedFirstTimeSetup");
            OnPropertyChanged("NetworkIsValid");
            OnPropertyChanged("ShowButtons");
            OnPropertyChanged("ShowConnectNetwork");
            if (!available) ServerHasBeenValidated = false;
            // Reassigning through the setter raises the Bluetooth notifications only when the
            // stored value differs from the data layer's current value.
            BlueToothIsAvailable = dataSource.BlueToothIsAvailable;
            ModelStatus = "Network is " + (available ? "" : "NOT") + " available.";
        }

        /// <summary>
        /// Warning messages from the data layer are routed into ServerSoftwareVersion, whose setter
        /// also writes them to DataStatus.
        /// </summary>
        void NetworkWarningHandler(string message)
        {
            ServerSoftwareVersion = message;
        }

        public bool NetworkIsAvailable => DataSource.NetworkIsAvailable;

        public bool NetworkIsNotAvailable => !NetworkIsAvailable;

        /// <summary>
        /// The getter reads live from the data layer, while the setter only updates the local
        /// btAvailable copy that decides whether notifications are raised.
        /// </summary>
        public bool BlueToothIsAvailable {
            get => DataSource.BlueToothIsAvailable;

            set
            {
                if (value != btAvailable)
                {
                    btAvailable = value;
                    OnPropertyChanged("BlueToothIsAvailable");
                    OnPropertyChanged("BlueToothIsNotAvailable");
                }
            }
        }

        public bool BlueToothIsNotAvailable => !BlueToothIsAvailable;

        /// <summary>
        /// Handler for the data layer's server barcode event. It refreshes the host bindings first,
        /// stops when offline or when the host is still "Setup", and otherwise loads store info,
        /// which validates the server if needed.
        /// </summary>
        public async void ServerBarcodeScanned(string ip)
        {
            OnPropertyChanged("HostURL");
            OnPropertyChanged("ServerNeedFirstTimeSetup");
            if (!dataSource.NetworkIsAvailable) return;
            if (HostURLEqualsSetup) return;
            if (HostURLWrongSubnet)
            {
                OnPropertyChanged("NetworkIsValid");
            }
            else
            {
                OnPropertyChanged("NetworkIsValid");
            }

            await RefreshStoreInfo();
        }

        public string HostURL {
            get => dataSource.HostURL;
            set => dataSource.HostURL = value;
        }

        /// <summary>
        /// Empty when the subnets match; otherwise a new line followed by the host and local
        /// subnets, so it can be appended to another message.
        /// </summary>
        public string HostURLWrongSubnetMessage {
            get
            {
                if (!HostURLWrongSubnet) return "";
                string host = dataSource.SubNet(HostURL);
                string device = dataSource.LocalSubNet();
                return Environment.NewLine + "Host:" + host + " Local:" + device;
            }
        }

        /// <summary>
        /// False when offline or when the host is "Setup", because neither case has a real host
        /// address to compare. Otherwise it compares the subnet the data layer derives from the
        /// stored HostURL with the device's own subnet.
        /// </summary>
        public bool HostURLWrongSubnet {
            get
            {
                if (NetworkIsNotAvailable) return false;
                if (HostURLEqualsSetup) return false;
                string hostIP = dataSource.SettingValue("HostURL");
                string hostSubNet = dataSource.SubNet(hostIP);
                string localSubNet = dataSource.LocalSubNet();
                return localSubNet != hostSubNet;
            }
        }

        public bool HostURLEqualsSetup {
            // Case-insensitive, so "setup" and "SETUP" also count as needing first-time setup.
            get => dataSource.SettingValue("HostURL").Equals("Setup", StringComparison.OrdinalIgnoreCase);
        }

        public bool ServerNeedFirstTimeSetup {
            // True only while online, not currently searching for the server and with the host
            // still set to "Setup".
            get => NetworkIsAvailable & !SearchingForServer && HostURLEqualsSetup;
        }

        string serverSoftwareVersion = "NotSet";

        public string ServerSoftwareVersion {
            get => serverSoftwareVersion;

            // Each assignment also writes "Server Software V" plus the value to DataStatus, which
            // logs it.
            set
            {
                serverSoftwareVersion = value;
                DataStatus = "Server Software V" + value;
                OnPropertyChanged(nameof(ServerSoftwareVersion));
            }
        }

        public bool ServerHasNotBeenValidated => !ServerHasBeenValidated;

        /// <summary>
        /// Setting this raises notifications for every property derived from validation state, even
        /// when the value is unchanged, so bindings can be refreshed by assigning the same value
        /// again.
        /// </summary>
        public bool ServerHasBeenValidated {
            get => serverHasBeenValidated;

            set
            {
                if (value != serverHasBeenValidated)
                {
                    serverHasBeenValidated = value;
                    OnPropertyChanged("ServerHasBeenValidated");
                }

                OnPropertyChanged("ServerHasNotBeenValidated");
                OnPropertyChanged("HostURLEqualsSetup");
                OnPropertyChanged("HostURL");
                OnPropertyChanged("ServerNeedFirstTimeSetup");
                OnPropertyChanged("ShowButtons");
                OnPropertyChanged("NetworkIsValid");
                OnPropertyChanged("NetworkIsNotAvailable");
            }
        }

        /// <summary>
        /// Protects the check-and-set of the validating flag so two overlapping calls cannot both
        /// start validating.
        /// </summary>
        readonly object validateLock = new object(); //Used to protect simultaneous Validation calls

        /// <summary>
        /// Returns at once if already validated. Otherwise it checks the host setting, network and
        /// subnet, then asks the data layer whether the address is good; if not, it takes the
        /// server's suggested URL, saves it as the host setting and still marks the server
        /// validated. Any failure is written to DataStatus and the method returns the current
        /// validation state, which stays false.
        /// </summary>
        public async Task<bool> ValidateServer()
        {
            if (ServerHasBeenValidated) return true;
            try
            {
                string url = dataSource.SettingValue("HostURL");
                if (url.Equals("setup")) throw new Exception("Server URL = Setup");
                if(!NetworkIsAvailable) throw new Exception("Network not available.");
                if (HostURLWrongSubnet) throw new Exception("Network wrong subnet.");
                RefreshNetworkIsValid();
                lock (validateLock)
                {
                    if (validating) throw new Exception("Already Validating");
                    validating = true;
                }

                DataStatus = "Validating Server " + url;
                bool isGood = await DataSource.ServerAddressIsGood();
                if (!isGood)
                {
                    // A null or empty suggestion throws, which ends validation without marking the
                    // server validated.
                    string redirected = await DataSource.SuggestedServerURL();
                    switch (redirected)
                    {
                        case null:
                        case "":
                            throw new Exception("Suggested url is null.");
                        default:
                            DataStatus = url + " replied with URL '" + redirected + "'.";
                            // The third argument to UpdateSetting is passed as false here; its
                            // effect belongs to the setting manager.
                            dataSource.SettingMan.UpdateSetting("HOSTURL", redirected, false);
                            break;
                    }
                }
                else
                {
                    DataStatus = "Server Address " + url + " is Correct.";
                }
                validating = false;
                ServerHasBeenValidated = true;
            }
            catch (Exception e)
            {
                DataStatus = e.Message;
            }
            finally
            {
                validating = false;
            }

            return ServerHasBeenValidated;
        }

        /// <summary>
        /// Always raises "ServerSetupRequired", and raises "SearchingForServer" only on a real
        /// change.
        /// </summary>
        public bool SearchingForServer {
            get => _searchingForServer;
            set
            {
                if (value != _searchingForServer)
                {
                    _searchingForServer = value;
                    OnPropertyChanged("SearchingForServer");
                }

                OnPropertyChanged("ServerSetupRequired");
            }
        }

        /// <summary>
        /// Refuses to start a second search while one is running. The flag set here is cleared by
        /// NetFinderIsCompleteHandler when the data layer reports that the search is done.
        /// </summary>
        public async Task<bool> StartIPSearch()
        {
            if (SearchingForServer)
            {
                ModelStatus = "Already Searching for the Server";
                return false;
            }

            ModelStatus = "Searching for the Server";
            SearchingForServer = true;
            // The data layer receives 5000 as its search argument; the result is whatever that
            // search returns.
            return await dataSource.StartServerIPSearch(5000);
        }

        /// <summary>
        /// Called through the NetFinderIsComplete event. A null or empty address means the search
        /// found nothing; in both cases the searching flag is cleared first so a new search may
        /// start.
        /// </summary>
        public async void NetFinderIsCompleteHandler(string address)
        {
            try
            {
                SearchingForServer = false;
                if (address != null && address != string.Empty)
                {
                    ModelStatus = "Server address is now " + address;
                }
                else
                {
                    ModelStatus = "Could not find the server";
                }
            }
            catch (Exception e)
            {
                ModelStatus = "Found server error:" + e.Message;
            }
        }

        void SettingsSaved()
        {
            ServerHasBeenValidated = false;
        }

        /// <summary>
        /// Subscribes four handlers to the new data layer. A null value is stored but subscribes
        /// nothing, and most other properties dereference DataSource without a null check.
        /// </summary>
        public DataLayer DataSource {
            get => dataSource;
            set
            {
                dataSource = value;
                if (DataSource == null) return;
                dataSource.NetFinderIsComplete += NetFinderIsCompleteHandler;
                dataSource.NetworkChanged += NetworkChangedHandler;
                dataSource.BatteryInfoChanged += Battery_BatteryInfoChangedHandler;
                dataSource.WarningMessageEvent += NetworkWarningHandler;
            }
        }

        public bool ReceiveEagerSave {
            // Stored as bool.ToString(), that is "True" or "False", and read back through
            // SettingValueBoolean; the two properties below store their settings the same way.
            get => DataSource.SettingValueBoolean("ReceiveEagerSave");

            set => DataSource.UpdateSetting("ReceiveEagerSave", value.ToString());
        }

        public bool CountEagerSave {
            get => DataSource.SettingValueBoolean("BatchCountEagerSave");

            set => DataSource.UpdateSetting("BatchCountEagerSave", value.ToString());
        }

        public bool OrderEagerSave {
            get => DataSource.SettingValueBoolean("OrderEagerSave");

            set => DataSource.UpdateSetting("OrderEagerSave", value.ToString());
        }

        public string Version => DataSource.Version;

        #region Access Rights
        /// <summary>
        /// Menu sequence numbers passed to Employee.MenuAccess; each Allow property below checks
        /// one of them.
        /// </summary>
        const int CountMenuNum = 50000;
        const int OrderMenuNum = 100000;
        const int ReceiveMenuNum = 150000;
        const int MaintenanceMenuNum = 200000;

        public bool AllowCount => AllowMenu(CountMenuNum);

        public bool AllowOrder => AllowMenu(OrderMenuNum);

        public bool AllowReceive => AllowMenu(ReceiveMenuNum);

        public bool AllowMaint => AllowMenu(MaintenanceMenuNum);
        #endregion Access Rights

        /// <summary>
        /// Grants access only when an employee is current and MenuAccess returns exactly "A" for
        /// the sequence; no employee means no access.
        /// </summary>
        public bool AllowMenu(int sequence)
        {
            if (CurrentEmployee == null) return false;
            return CurrentEmployee.MenuAccess(sequence) == "A";
        }

        /// <summary>
        /// Uses ReadOnly, which depends on maintenance access, so the caption changes when the
        /// signed-in employee changes.
        /// </summary>
        public string LanvaTixButtonText => ReadOnly ? "Stock Check" : "Live Inventory";
        public bool ShowLanvaTixButton => SignedIn;
        public bool ShowBatchCountButton => SignedIn && AllowMenu(CountMenuNum);
        public bool ShowOrderButton => SignedIn && AllowMenu(OrderMenuNum);
        public bool ShowRecvButton => SignedIn && AllowMenu(ReceiveMenuNum);
        /// <summary>
        /// Reads the backing field rather than the property; the ServerHasBeenValidated setter
        /// raises "ShowButtons" whenever it is assigned.
        /// </summary>
        public bool ShowButtons => NetworkIsAvailable & serverHasBeenValidated;

        #region StoreInfo
        StoreInfo storeInfo;

        /// <summary>
        /// Rejects null by throwing. On every accepted value it stamps StoreInfoDateStamp and
        /// replaces AddressStrings with a new collection without blank or whitespace-only lines,
        /// for example "A", " ", "B" becomes "A", "B"; a missing collection becomes an empty one.
        /// </summary>
        public StoreInfo StoreInfo {
            get => storeInfo;

            set
            {
                if (value == null) throw new Exception("Cannot set null store info");
                storeInfo = value;
                StoreInfoDateStamp = DateTime.Now;
                if (storeInfo.AddressStrings == null)
                    storeInfo.AddressStrings = new System.Collections.ObjectModel.ObservableCollection<string>();
                else storeInfo.AddressStrings =
                    new System.Collections.ObjectModel.ObservableCollection<string>(
                        storeInfo.AddressStrings.Where(w => w.Trim() != string.Empty));
                OnPropertyChanged("StoreInfo");
            }
        }

        /// <summary>
        /// These three return null until StoreInfo has been loaded.
        /// </summary>
        public ImageSource StoreLogo => StoreInfo != null ? StoreInfo.ImageSource1 : null;

        public byte[] StoreLogoBytes1 => StoreInfo != null ? StoreInfo.ImageBytes1 : null;

        public byte[] StoreLogoBytes2 => StoreInfo != null ? StoreInfo.ImageBytes2 : null;

        #endregion StoreInfo

        /// <summary>
        /// Set inside RefreshStoreInfo to keep overlapping refreshes from fetching store info at
        /// the same time.
        /// </summary>
        bool storeInfoUpdateInProgress;

        /// <summary>
        /// Prices are read-only whenever the user lacks maintenance access; with access, they are
        /// editable only when the "AllowPriceChange" setting equals "True", ignoring case.
        /// </summary>
        public bool PriceIsReadonly {
            get
            {
                if (ReadOnly) return true;
                return !DataSource.SettingValue("AllowPriceChange").Equals("True", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The pricer manager is loaded by RefreshStoreInfo when store info says pricer is enabled,
        /// so this stays false until then.
        /// </summary>
        public bool PricerEnabled => DataSource.PricerMan != null;

        public bool ShowPricerButton => PricerEnabled && ShowButtons;

        public List<Employee> Employees => employees;

        public Employee SelectedEmployee { get; set; }

        #region SignInSignOut

        public bool SignedIn => CurrentEmployee != null && CurrentEmployee.SignedOn;

        public bool SignedOut => !SignedIn;

        /// <summary>
        /// Clears the current employee and reloads the list. If the "DefaultEmployee" setting is
        /// non-empty, the first employee whose id contains it, ignoring case, is signed on
        /// automatically; setting "12" would match an id "E120". Otherwise a modal SignIn page is
        /// pushed. It returns false on every path, so the outcome shows through CurrentEmployee and
        /// SignedIn.
        /// </summary>
        public async Task<bool> SignIn()
        {
            try
            {
                CurrentEmployee = null;
                ModelStatus = "Getting Employee List";
                employees = await dataSource.EmployeeList();
                string defaultEmployee = dataSource.SettingValue("DefaultEmployee");
                var normalEmployee = string.IsNullOrEmpty(defaultEmployee) ? null :
                    Employees.FirstOrDefault(f => f.EmployeeIdString.ToLower().Contains(defaultEmployee.ToLower()));
                if (normalEmployee != null)
                {
                    normalEmployee.SignedOn = true;
                    CurrentEmployee = normalEmployee;
                }
                else
                {
                    CurrentEmployee = null;
                    SelectedEmployee = null;
                    LanvaTix.Models.SignIn pg = new LanvaTix.Models.SignIn(this, dataSource.UseAlphaPasswordKeyboard);
                    await Navigation.PushModalAsync(pg);
                }
            }
            catch (Exception e)
            {
                // The feedback task is discarded rather than awaited so the error status is set
                // without waiting for sound or vibration.
                _ = PlayFeedback(FeedbackType.GeneralError);
                ModelStatus = "SignIn Error:" + e.Message;
            }
            return false;
        }

        /// <summary>
        /// Marks the employee signed off before dropping it, so the Employee object in the list
        /// also reads as signed off.
        /// </summary>
        public async Task<bool> SignOut()
        {
            if (CurrentEmployee != null) CurrentEmployee.SignedOn = false;
            CurrentEmployee = null;
            return true;
        }

        /// <summary>
        /// The current employee is held by the data layer, not here. The setter raises every
        /// sign-in dependent property and sets ModelStatus to either the signed-in name or a
        /// sign-in prompt.
        /// </summary>
        public Employee CurrentEmployee {
            get => dataSource.CurrentEmployee;
            set
            {
                dataSource.CurrentEmployee = value;
                OnPropertyChanged("CurrentEmployee");
                OnPropertyChanged("SignedIn");
                OnPropertyChanged("SignedOut");
                OnPropertyChanged("LanvaTixButtonText");
                OnPropertyChanged("ShowLanvaTixButton");
                OnPropertyChanged("ShowBatchCountButton");
                OnPropertyChanged("ShowRecvButton");
                OnPropertyChanged("ShowOrderButton");
                ModelStatus = SignedIn ? "Signed in as " + CurrentEmployeeName : "Please Sign In";
            }
        }

        public string CurrentEmployeeIdString => CurrentEmployee?.EmployeeIdString ?? "None";

        public string CurrentEmployeeName => CurrentEmployee?.Name ?? "None";

        #endregion SignInSignOut

        /// <summary>
        /// Live inventory is read-only for anyone without the maintenance menu right.
        /// </summary>
        public bool ReadOnly => !AllowLiveReadWrite;

        public bool AllowLiveReadWrite => AllowMenu(MaintenanceMenuNum);

        #region DiscontinuedWarning

        string discontinuedWarningString;

        /// <summary>
        /// Null becomes empty. A non-empty value is logged as a new warning; an empty value logs
        /// the previous warning as cleared, but only if one existed.
        /// </summary>
        public string DiscoWarningString {
            get => discontinuedWarningString;

            set
            {
                if (value == null) value = ""; //make null value string empty
                if (value.Length > 0)
                {
                    DataStatus = "New Warning: " + value;
                }
                else if (discontinuedWarningString?.Length > 0)
                {
                    DataStatus = "Cleared Warning: " + discontinuedWarningString;
                }

                discontinuedWarningString = value;
                OnPropertyChanged("DiscoWarningString");
                OnPropertyChanged("DiscoWarningExists");
            }
        }

        public bool DiscoWarningExists => DiscoWarningString?.Length > 0;

        /// <summary>
        /// Logs the current warning before clearing; the setter then logs it a second time under
        /// its own "Cleared Warning" text, since the previous value was non-empty.
        /// </summary>
        public void ClearWarning()
        {
            DataStatus = "ClearedWarning: " + DiscoWarningString;
            DiscoWarningString = "";
        }

        #endregion DiscontinuedWarning

        /// <summary>
        /// Runs a fixed chain of checks: network up, host not "Setup", host on the local subnet,
        /// server validated (validating on demand), and no refresh already running. It then fetches
        /// store info, saves the server's MainVguid and loads pricer settings when the store
        /// enables them. It returns true only when all of this finishes; every failure leaves a
        /// message in DataStatus and returns false.
        /// </summary>
        public async Task<bool> RefreshStoreInfo()
        {
            try
            {
                if (!dataSource.NetworkIsAvailable)
                {
                    DataStatus = "StoreInfo:Network Not Avail";
                    return false;
                }

                if (HostURLEqualsSetup)
                {
                    DataStatus = "StoreInfo:Host=Setup";
                    return false;
                }

                if (HostURLWrongSubnet)
                {
                    DataStatus = "StoreInfo:WrongSubNet";
                    return false;
                }
                if (!ServerHasBeenValidated)
                {
                    DataStatus = "StoreInfo:Server Not Validated";
                    bool isValid = await ValidateServer();
                    if (!isValid) return false;
                    DataStatus = "StoreInfo:Server Validated";
                }

                // A quick check before taking the lock; the same test is repeated inside the lock
                // so two callers that both pass here cannot both set the flag.
                if (storeInfoUpdateInProgress)
                {
                    DataStatus = "StoreInfo:Update in progress";
                    return false;
                }

                lock (storeInfoLock)
                {
                    if (storeInfoUpdateInProgress)
                    {
                        DataStatus = "StoreInfo already updating";
                        return false;
                    }

                    storeInfoUpdateInProgress = true;
                }

                DataStatus = "Getting StoreInfo...";
                // Assigns through the StoreInfo setter, which throws on null; that exception is
                // handled by the catch below and reported with the "StoreInfo Error:" prefix.
                StoreInfo = await dataSource.GetStoreInfo();
                if (StoreInfo == null)
                {
                    DataStatus = "No store info found";
                    return false;
                }

                DataStatus = StoreInfo.StoreName;
                string serverVguid = StoreInfo.MainVguid;
                // The server's MainVguid is saved under the "Main" group unless it equals the
                // string form of Guid.Empty.
                if (serverVguid != Guid.Empty.ToString())
                {
                    dataSource.AddOrUpdateSetting("MainVguid", StoreInfo.MainVguid, "Main");
                }

                // Pricer settings are fetched only once, when none are loaded yet; the two
                // notifications let pricer buttons appear after loading.
                if (StoreInfo.PricerEnabled & DataSource.PricerMan == null)
                {
                    DataStatus = "Getting Pricer Settings...";
                    DataSource.PricerMan = await DataSource.GetPricerMan();
                    if (DataSource.PricerMan != null) DataStatus = "Got Pricer Settings";
                    else DataStatus = "Did NOT Get Pricer Settings";
                    OnPropertyChanged("PricerEnabled");
                    OnPropertyChanged("ShowPricerButton");
                }

                return true;
            }
            catch (Exception ex)
            {
                // An exception whose message is "Null" is examined through its inner exception:
                // "Null Addresses" reports a missing store address, and any other inner message
                // reports missing store info only if none is loaded yet.
                if (ex.Message == "Null")
                {
                    if (ex.InnerException != null)
                    {
                        if (ex.InnerException.Message == "Null Addresses")
                        {
                            DataStatus = "Cannot Get Store Address";
                        }
                        else if (StoreInfo == null)
                        {
                            DataStatus = "Cannot Get Store Info";
                        }
                    }
                }
                else
                {
                    DataStatus = "StoreInfo Error:" + ex.Message;
                }

                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns above, and clears the
                // in-progress flag.
                storeInfoUpdateInProgress = false;
            }
        }

        #region BuyGuideUpload

        bool buyGuideMode;

        /// <summary>
        /// Also raises AllowBuyGuideUpload, which combines this mode with network availability.
        /// </summary>
        public bool BuyGuideMode {
            get => buyGuideMode;

            set
            {
                buyGuideMode = value;
                OnPropertyChanged("BuyGuideMode");
                OnPropertyChanged("AllowBuyGuideUpload");
            }
        }

        public bool AllowBuyGuideUpload => BuyGuideMode && NetworkIsAvailable;

        public bool NotBuyGuideMode => !BuyGuideMode;

        #endregion BuyGuideUpload

        #region RespondToBarcode

        bool respondToBarcode;

        /// <summary>
        /// Logs only real changes, but always raises IgnoreBarcodeScanner so the inverse binding
        /// stays current.
        /// </summary>
        public bool RespondToBarcode {
            get => respondToBarcode;

            set
            {
                if (value != respondToBarcode)
                {
                    DataStatus = "RespondToBarcode is now " + (value ? "Enabled" : "Disabled");
                    respondToBarcode = value;
                }

                OnPropertyChanged("IgnoreBarcodeScanner");
            }
        }

        public bool IgnoreBarcodeScanner => !RespondToBarcode; //inverse of RespondToBarcode

        public Task<bool> EnableScannerAsync()
        {
            return DataSource.EnableScannerAsync();
        }

        public Task<bool> DisableScannerAsync()
        {
            return DataSource.DisableScannerAsync();
        }
        #endregion RespondToBarcode

        public bool Leave4000 { get; set; }

        /// <summary>
        /// Reports the first problem found: "Null scan", "Empty scan" or "Too long." for more than
        /// 18 characters; for example a 19-character scan gives "Too long.". It throws unless
        /// supressException is true, in which case the caller gets the error text, or "OK" when the
        /// data passes.
        /// </summary>
        public virtual string EnsureDataIsOK(string data, bool supressException = false)
        {
            string error = "OK";
            if (data == null) error = "Null scan";
            if (data == string.Empty) error = "Empty scan";
            if (data != null && data.Length > 18) error = "Too long.";

            if (error != "OK" && !supressException) throw new Exception("Error: Data is '" + error + "'");
            return error;
        }

        /// <summary>
        /// Converts only when the label type contains "UPC" or "EAN13" and the data starts with '4'
        /// and is 12 to 15 characters long; anything else comes back unchanged. It strips all
        /// leading '4's, then all leading '0's, then the last character: "400001234567" becomes
        /// "1234567", then "123456".
        /// </summary>
        public string ItemNumberFrom4000Barcode(string data, string labelType = "UPC")
        {
            bool isRightType = labelType.Contains("UPC") | labelType.Contains("EAN13");
            string discoString = data;
            bool startsWith4 = (isRightType && data.StartsWith('4') && data.Length >= 12) && data.Length <= 15;
            if (!startsWith4) return data;

            discoString = data.TrimStart('4').TrimStart('0');
            discoString = discoString.Remove(discoString.Length - 1, 1);
            return discoString;
        }

        /// <summary>
        /// Same stripping as the overload above, but the length test is only more than 11
        /// characters, with no upper limit. Null or empty data throws an ArgumentException that the
        /// catch turns into a DataStatus message, and the method then returns the input unchanged.
        /// </summary>
        public string ItemNumberFrom4000Barcode(string data, bool isUPCA, bool isEAN13)
        {
            try
            {
                if (String.IsNullOrEmpty(data))
                {
                    throw new ArgumentException("'data' cannot be null or empty.", nameof(data));
                }

                string convertedData = data;
                if ((isUPCA || isEAN13) && data.StartsWith('4') && data.Length > 11)
                {
                    convertedData = convertedData.TrimStart('4').TrimStart('0');
                    convertedData = convertedData.Remove(convertedData.Length - 1, 1);
                    return convertedData;
                }

                return data;
            }
            catch (Exception ex)
            {
                DataStatus = "Error: Convert Inhouse B/C:" + ex.Message;
                return data;
            }
        }

        #region AssignBarcodeMode

        /// <summary>
        /// Entering or leaving the mode sets a status prompt only on a real transition, so repeated
        /// calls do not repeat the message.
        /// </summary>
        public void StartAssignBarcodeMode()
        {
            if (!AssignBarcodeMode)
            {
                AssignBarcodeMode = true;
                ModelStatus = "Scan a barcode to assign to this item. Or click 'Cancel Barcode'";
            }
        }

        public void CancelAssignBarcodeMode()
        {
            if (AssignBarcodeMode)
            {
                AssignBarcodeMode = false;
                ModelStatus = "Assign Barcode Mode Canceled.";
            }
        }

        bool assignBarcodeMode;

        /// <summary>
        /// Raises BarcodeButtonText too, so the button caption follows the mode.
        /// </summary>
        public bool AssignBarcodeMode {
            get => assignBarcodeMode;

            set
            {
                if (assignBarcodeMode != value)
                {
                    assignBarcodeMode = value;
                    OnPropertyChanged("AssignBarcodeMode");
                    OnPropertyChanged("BarcodeButtonText");
                }
            }
        }

        #endregion AssignBarcodeMode

        #region LinkLabelMode

        /// <summary>
        /// Unlike the barcode mode methods, these set the status message even when the mode is
        /// already in the requested state.
        /// </summary>
        public void StartLinkLabelMode()
        {
            LinkLabelMode = true;
            ModelStatus = "Scan a label to assign to this item. Or click 'Cancel'";
        }

        public void CancelLinkLabelMode()
        {
            LinkLabelMode = false;
            ModelStatus = "Link Label Mode Canceled.";
        }

        bool linkLabelMode;

        public bool LinkLabelMode {
            get => linkLabelMode;
            set
            {
                if (linkLabelMode != value)
                {
                    linkLabelMode = value;
                    OnPropertyChanged("LinkLabelMode");
                    OnPropertyChanged("LinkButtonText");
                }
            }
        }

        bool deleteBarcodeMode;

        /// <summary>
        /// Raises BarcodeButtonText as well, although that caption reads only AssignBarcodeMode.
        /// </summary>
        public bool DeleteBarcodeMode {
            get => deleteBarcodeMode;

            set
            {
                if (deleteBarcodeMode != value)
                {
                    deleteBarcodeMode = value;
                    OnPropertyChanged("DeleteBarcodeMode");
                    OnPropertyChanged("BarcodeButtonText");
                }
            }
        }

        #endregion LinkLabelMode

        bool unLinkLabelMode;

        public string LinkButtonText => !LinkLabelMode ? "Link" : "Cancel Link";

        public string BarcodeButtonText => !AssignBarcodeMode ? "Assign Barcode" : "Cancel Assign";

        /// <summary>
        /// Attaches a barcode to an item through the data layer. It rejects a null item number and
        /// a barcode equal to the item number. A barcode that already resolves to another item is
        /// moved only when the "AllowBarcodeReassign" setting is on. Assign mode always ends,
        /// success or error feedback plays, and the result says whether the data layer added the
        /// barcode.
        /// </summary>
        public async Task<bool>
            AssignBarcodeToItemNumber(string itemNumber, string barcode,
                string codeType) //Assign barcode to this item record
        {
            bool result = false;
            try
            {
                if (itemNumber == null) throw new Exception("Item number is null.");
                // A blank item number or a missing network only sets a status message; execution
                // goes on to the lookup below.
                if (itemNumber == string.Empty) ModelStatus = "Item number is blank.";
                if (!DataSource.NetworkIsAvailable) ModelStatus = "Cannot assign barcodes when offline.";

                if (itemNumber.Equals(barcode, StringComparison.OrdinalIgnoreCase)) throw new Exception("'" + barcode + "' is this item's item number");

                // The barcode is looked up as an item key to find out whether it already belongs
                // to some item; the true argument is passed through to the data layer.
                InventoryItemPlus existingItem = await DataSource.GetInventoryItem(barcode, true);
                bool reassignMode = false;
                if (existingItem != null)
                {
                    if (existingItem.ItemNumber == itemNumber) throw new Exception("'" + barcode + "' already resolves to this item");
                    if (!DataSource.SettingValueBoolean("AllowBarcodeReassign")) throw new Exception("'" + barcode + "' already belongs to '" + existingItem.ItemNumber + "'. (See AllowReAssign Setting)");
                    reassignMode = true;
                }

                result = await DataSource.AddBarcodeToItemNumber(itemNumber, barcode, codeType, reassignMode);
                if (result)
                {
                    if (reassignMode) ModelStatus = "'" + barcode + "' reassigned to " + itemNumber + " from " + existingItem.ItemNumber;
                    else ModelStatus = "'" + barcode + "' assigned to " + itemNumber;
                }
                else
                {
                    ModelStatus = "Could not assign '" + barcode + "' to this item.";
                }
            }
            catch (Exception e)
            {
                ModelStatus = "Error:" + e.Message;
            }
            finally
            {
                // Runs after success, failure or exception, so the screen always leaves assign
                // mode.
                AssignBarcodeMode = false;
            }

            // Feedback plays after the finally block, so the mode is already cleared when the
            // sound or vibration starts.
            if (result) await PlayFeedback(FeedbackType.GeneralSuccess);
            else await PlayFeedback(FeedbackType.GeneralError);

            return result;
        }

        string modelStatus;

        protected string dataStatus;

        /// <summary>
        /// Sends each data and UI log file to the server and returns how many succeeded; it returns
        /// 0 at once if an upload is already running. Each file is first renamed with a time
        /// suffix, for example "data.log" at 14:05:09 becomes "data_140509.log". A sent file is
        /// then renamed to "data_140509.log.sent"; a failed one is deleted. A summary of files and
        /// bytes goes to dataStatus.
        /// </summary>
        public async Task<int> UploadLogFiles()
        {
            int counter = 0;
            try
            {
                lock (uploadLock)
                {
                    if (uploading) return 0;
                    uploading = true;
                }

                var items = dataSource.DataLogFileInfos();
                items.AddRange(dataSource.UILogFileInfos());
                long byteCount = 0;
                foreach (FileInfo fi in items)
                {
                    string home = Path.GetDirectoryName(fi.FullName);
                    string root = Path.GetFileNameWithoutExtension(fi.FullName) + "_" +
                                  DateTime.Now.ToString("HHmmss");
                    string ext = Path.GetExtension(fi.FullName);
                    string copyOfFile = Path.Combine(home, root + ext);
                    File.Move(fi.FullName, copyOfFile);
                    // These write the backing fields directly, bypassing the setters, so the
                    // messages are neither logged nor raised as property changes.
                    modelStatus = "Uploading log file " + copyOfFile;
                    dataStatus = "Uploading log file " + copyOfFile;
                    bool success = await dataSource.SendFile(copyOfFile, false);
                    if (success)
                    {
                        byteCount += fi.Length;
                        counter++;
                        File.Move(copyOfFile,copyOfFile + ".sent");
                    }
                    else
                    {
                        File.Delete(copyOfFile);
                        modelStatus = $"Upload {copyOfFile} {fi.Length} bytes failed.";
                        dataStatus = $"Upload {copyOfFile} {fi.Length} bytes failed.";
                    }
                }

                if (items.Count > 0)
                {
                    dataStatus = $"Uploaded {counter} of {items.Count} files. {byteCount} bytes.";
                }
            }
            catch (Exception e)
            {
                // The whole exception, not just its message, is appended, and it is stored without
                // logging or notification.
                dataStatus = "Upload logs error:" + e;
            }
            finally
            {
                uploading = false;
            }

            return counter;
        }

        #region OnscreenPresentation

        public bool OperatingSystemIsWindows => DataSource.DevicePlatform == DevicePlatform.UWP;
        public bool OperatingSystemIsAndroid => DataSource.DevicePlatform == DevicePlatform.Android;

        #endregion OnscreenPresentation


        private bool uploading;
        BatteryPowerSource lastPowerSource;
        BatteryState lastBatteryState;
        int lastBatteryLevel;

        /// <summary>
        /// Handles battery events from the data layer. ChargeLevel runs from 0 to 1 and is
        /// truncated to a percentage, so 0.157 becomes 15. Status messages and notifications are
        /// produced only when level, power source or state differ from the last values seen.
        /// </summary>
        public void Battery_BatteryInfoChangedHandler(object sender, BatteryInfoChangedEventArgs e)
        {
            int nowBatteryLevel = (int)(e.ChargeLevel * 100);
            if (nowBatteryLevel != lastBatteryLevel)
            {
                ModelStatus = $"Battery level is {nowBatteryLevel}.";
                lastBatteryLevel = nowBatteryLevel;
                OnPropertyChanged(nameof(BatteryLevel));
                // BatteryLevelLow is raised only while the level is low, so a binding is not told
                // when the level rises above the limit.
                if (BatteryLevelLow) OnPropertyChanged(nameof(BatteryLevelLow));
            }

            BatteryPowerSource powerSource = e.PowerSource;
            if (powerSource != lastPowerSource)
            {
                ModelStatus = $"Battery power source is {e.PowerSource}.";
                lastPowerSource = powerSource;
            }

            BatteryState batteryState = e.State;
            if (batteryState != lastBatteryState)
            {
                ModelStatus = $"Battery state is {e.State}.";
                lastBatteryState = batteryState;
            }
        }


        /// <summary>
        /// Read live from the platform battery API rather than from the last event values.
        /// </summary>
        public int BatteryLevel => (int)(Battery.ChargeLevel * 100);

        /// <summary>
        /// Zero is excluded, so only levels from 1 to BatteryLowLimit count as low.
        /// </summary>
        public bool BatteryLevelLow => BatteryLevel > 0 && BatteryLevel <= BatteryLowLimit;

        #region Keyboard Interval

        /// <summary>
        /// Values are clamped to 0 through 120 before saving, so 150 is stored as 120 and -5 as 0.
        /// </summary>
        public int KeyboardIntervalSeconds {
            get => DataSource.SettingValueInt("KeyboardIntervalSeconds");

            set
            {
                if (value < 0) value = 0;
                if (value > 120) value = 120;
                DataSource.UpdateSetting(nameof(KeyboardIntervalSeconds), value.ToString());
                OnPropertyChanged(nameof(KeyboardIntervalSeconds));
            }
        }
        
        #endregion

        #region Pricecheck/TabletFormat

        /// <summary>
        /// Tablet layout is used when either price-checker mode or tablet mode is on in the data
        /// layer.
        /// </summary>
        public bool TabletFormat => (DataSource.PriceCheckerMode | DataSource.TabletMode);

        public bool PhoneFormat => !TabletFormat;
        #endregion

        #region FontSize


        /// <summary>
        /// All sizes scale from FontSizeNormal, which is device width divided by density and then
        /// by 30. A width of 1080 at density 3 gives 12, so extra small is 3.6, small 7.2, large
        /// 19.2, extra large 30 and title 48.
        /// </summary>
        public double FontSizeExtraSmall => FontSizeNormal * .3;
        public double FontSizeSmall => FontSizeNormal * .6;
        public double FontSizeNormal => DataSource.DeviceWidth / (DataSource.DeviceDensity) / 30;
        public double FontSizeLarge => FontSizeNormal * 1.6;
        public double FontSizeExtraLarge => FontSizeNormal * 2.5;
        public double FontSizeTitle => FontSizeNormal * 4;

        #endregion FontSize

        #region PlayFeedback

        /// <summary>
        /// Looks up per-type settings named after the enum value, such as "FBAudio:GeneralError"
        /// for the sound and "FBVib:GeneralError" for the pattern, and plays each channel only if
        /// its Enable setting is on. It returns true whatever happens.
        /// </summary>
        public async Task<bool> PlayFeedback(FeedbackType feedbackType)
        {
            if (dataSource.SettingValueBoolean("FBAudio:Enable"))
            {
                await PlaySoundfile(dataSource.SettingValue("FBAudio:" + feedbackType));
            }

            if (dataSource.SettingValueBoolean("FBVib:Enable"))
            {
                await Vibrate(dataSource.SettingValue("FBVib:" + feedbackType));
            }

            return true;
        }

        /// <summary>
        /// One shared audio player; each sound is loaded into it just before it plays.
        /// </summary>
        ISimpleAudioPlayer player = CrossSimpleAudioPlayer.Current;

        /// <summary>
        /// Sound names are resolved as manifest resources in the App assembly and get the resource
        /// prefix added when it is missing.
        /// </summary>
        Stream audioStream(string soundfile)
        {
            Assembly assembly = typeof(App).GetTypeInfo().Assembly;
            string prefix = "LanvaTix.Droid.Resources.raw.";
            if (!soundfile.StartsWith(prefix)) soundfile = prefix + soundfile;
            return assembly.GetManifestResourceStream(soundfile);
        }

        
        /// <summary>
        /// Plays a comma-separated pattern such as "short,long": 100 ms, a 200 ms pause, then 400
        /// ms. Names are case-insensitive; any unknown name vibrates for 20 ms, and "none" does
        /// nothing and returns true. A null pattern throws.
        /// </summary>
        public async Task<bool> Vibrate(string pattern)
        {
            if (pattern == null) throw new ArgumentNullException(nameof(pattern));
            if (pattern.Equals("none", StringComparison.OrdinalIgnoreCase)) return true;
            var p = pattern.Split(',').ToList();
            if (p.Count > 0)
            {
                foreach (string s in p)
                {
                    int duration = 20;
                    switch (s.ToLower())
                    {
                        case "veryshort": duration = 50; break;
                        case "short": duration = 100; break;
                        case "medium": duration = 200; break;
                        case "long": duration = 400; break;
                        case "verylong": duration = 800; break;
                    }

                    Vibrate(duration);
                    // The pause is skipped after the final entry, so the pattern ends right after
                    // its last vibration.
                    if (p.IndexOf(s) + 1 < p.Count)
                    {
                        Thread.Sleep(200); //Delay between vibrations
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A blank name or exactly "none" plays nothing and still returns true; load or play errors
        /// set ModelStatus and return false.
        /// </summary>
        public async Task<bool> PlaySoundfile(string soundfile)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(soundfile) && soundfile != "none")
                {
                    player.Load(audioStream(soundfile));
                    player.Play();
                }

                return true;
            }
            catch (Exception e)
            {
                ModelStatus = $"Error playing sound {soundfile}. {e.Message}";
            }

            return false;
        }

        /// <summary>
        /// Returns false if the device cannot vibrate or the call throws, and true once the request
        /// is sent.
        /// </summary>
        public bool Vibrate(int millseconds = 500)
        {
            try
            {
                ModelStatus = $"Vibrate {millseconds}ms.";
                Vibration.Vibrate(millseconds);
            }
            catch (FeatureNotSupportedException e)
            {
                // Feature not supported on device
                return false;
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                return false;
            }

            return true; 
        }

        #endregion


        #region Text To Speech
        
        /// <summary>
        /// Builds options with Volume and Pitch set to 10 and the first locale from Locales whose
        /// Country equals the given country, or no locale when none matches.
        /// </summary>
        public SpeechOptions GetSpeechOptionsAsync(int volume, int pitch, string Country)
        {
            var settings = new SpeechOptions()
            {
                Volume = 10,
                Pitch = 10,
                Locale = Locales.FirstOrDefault(loc => loc.Country == Country)
            };

            return settings;
        }

        #region SpeechSettings

        /// <summary>
        /// All speech settings are stored in the data layer; these properties only pass values
        /// through.
        /// </summary>
        public bool SpeechIsEnabled {
            get => dataSource.SpeechIsEnabled;
            set => dataSource.SpeechIsEnabled = value;
        }

        public float SpeechVolume {
            get => dataSource.SpeechVolume;
            set => dataSource.SpeechVolume = value;
        }

        public float SpeechPitch {
            get => dataSource.SpeechPitch;
            set => dataSource.SpeechPitch = value;
        }

        public string SpeechLanguage {
            get => dataSource.SpeechLanguage;
            set => dataSource.SpeechLanguage = value;
        }
        
        public IEnumerable<Locale> Locales => DataSource.Locales;

        public Locale SpeechLocale { get => dataSource.SpeechLocale; set => dataSource.SpeechLocale = value; }

        /// <summary>
        /// Does nothing when speech is disabled. Otherwise it cancels any speech in progress,
        /// returns quietly for zero volume or empty text, and speaks with volume scaled from 0–100
        /// to 0–1 and pitch divided by 50, so volume 80 and pitch 50 give 0.8 and 1.0. A fresh
        /// token source lets the next call or CancelSpeech stop this utterance.
        /// </summary>
        public async Task Speak(string text, bool asSKU = false)
        {
            try
            {
                if (!SpeechIsEnabled) return;
                CancelSpeech();
                if (SpeechVolume == 0 | text.Equals(string.Empty)) return;
                ctSpeech = new CancellationTokenSource();
                var opt = new SpeechOptions()
                {
                    Volume = (SpeechVolume / 100f),
                    Pitch = (SpeechPitch / 50f),
                    Locale = SpeechLocale
                };
                await TextToSpeech.SpeakAsync(FormattedSpeechText(text, asSKU), opt, ctSpeech.Token);
            }
            catch (Exception e)
            {
                ModelStatus = "Speech Error:" + e.Message;
            }
        }

        /// <summary>
        /// With asSKU, each character is spoken separately after a "SKU#" prefix: "AB1" becomes
        /// "SKU#  A B 1".
        /// </summary>
        public string FormattedSpeechText(string text, bool asSKU)
        {
            if (asSKU)
            {
                return text.ToCharArray().Aggregate("SKU# ", (result, next) => result + " " + next);
            }

            return text;
        }
        #region SpeechOptions

        public bool SpeechFirstScanEnable {
            get => dataSource.SpeechFirstScanEnable;
            set => dataSource.SpeechFirstScanEnable = value;
        }

        public bool SpeechEditEnable {
            get => dataSource.SpeechEditEnable;
            set => dataSource.SpeechEditEnable = value;
        }

        public bool SpeechSKUEnable {
            get => dataSource.SpeechSKUEnable;
            set => dataSource.SpeechSKUEnable = value;
        }

        public bool SpeechDescEnable {
            get => dataSource.SpeechDescEnable;
            set => dataSource.SpeechDescEnable = value;
        }

        public bool SpeechOrgQtyEnable {
            get => dataSource.SpeechOrgQtyEnable;
            set => dataSource.SpeechOrgQtyEnable = value;
        }

        public bool SpeechEditedQtyEnable {
            get => dataSource.SpeechEditedQtyEnable;
            set => dataSource.SpeechEditedQtyEnable = value;
        }

        public bool SpeechVarianceQtyEnable {
            get => dataSource.SpeechVarianceQtyEnable;
            set => dataSource.SpeechVarianceQtyEnable = value;
        }

        #endregion SpeechOptions

        #endregion SpeechSettings

        /// <summary>
        /// Created anew for each Speak call; CancelSpeech cancels the latest one.
        /// </summary>
        CancellationTokenSource ctSpeech;

        /// <summary>
        /// Returns without action when no speech has started or the last one is already cancelled;
        /// errors only set ModelStatus.
        /// </summary>
        public void CancelSpeech()
        {
            try
            {
                if (ctSpeech?.IsCancellationRequested ?? true) return;
                ctSpeech.Cancel();
            }
            catch (Exception e)
            {
                ModelStatus = "Cancel Speech Error:" + e.Message;
            }
        }
        #endregion SpeechMethods

        #region Navigation

        /// <summary>
        /// Removes the first page on the navigation stack that is of type T and reports whether one
        /// was found.
        /// </summary>
        public bool RemovePage<T>()
        {
            var page = Navigation.NavigationStack.FirstOrDefault(p => p is T);
            if (page != null)
            {
                Navigation.RemovePage(page);
                return true;
            }

            return false;
        }
        #endregion

        #region LabelMan

        LabelMan labelMan = null;
        /// <summary>
        /// Returns the labelMan field when set; otherwise builds a new LabelMan from the data
        /// layer.
        /// </summary>
        public LabelMan LabelMan => labelMan ?? new LabelMan(dataSource);

        public async Task<string> CalibrateZebra()
        {
            return await LabelMan.CalibrateZebra();
        }

        public async Task<string> SetLabelTypeBlackMark()
        {
            return await LabelMan.SetLabelTypeBlackMark();
        }

        public async Task<string> SetLabelTypeGapSense()
        {
            return await LabelMan.SetLabelTypeGapSense();
        }

        /// <summary>
        /// Looks the item up by number and prints through the overload below, which reports a
        /// missing item as "No item.".
        /// </summary>
        public async Task<string> PrintBTLabel(string itemNumber)
        {
            InventoryItemPlus item = await DataSource.GetInventoryItem(itemNumber, true);
            return await PrintBTLabel(item);
        }

        /// <summary>
        /// Prints one label for the item with the last scanned barcode. Errors play error feedback,
        /// put the message in ModelStatus and return "Print Error"; success returns the label
        /// manager's own result text.
        /// </summary>
        public async Task<string> PrintBTLabel(InventoryItemPlus item)
        {
            try
            {
                if (item == null) throw new Exception("No item.");

                modelStatus = $"Label {item.ItemNumber} {item.Description1}";
                string result = await LabelMan.PrintLabel(item, LastScannedBarcode);
                ModelStatus = result;
                return result;
            }
            catch (Exception ex)
            {
                await PlayFeedback(FeedbackType.GeneralError);
                ModelStatus = ex.Message;
                return "Print Error";
            }
        }

        /// <summary>
        /// Clears the stored label manager so the LabelMan getter builds a fresh one.
        /// </summary>
        public async Task<bool> ResetLabelMan()
        {
            labelMan = null;
            return true;
        }

        /// <summary>
        /// The count must be positive; zero, including the default argument, and negatives play
        /// error feedback and return "Error".
        /// </summary>
        public async Task<string> SetLabelTearOff(int dots = 0)
        {
            try
            {
                if (dots <= 0) throw new Exception("Tear off dots must be positive.");

                string result = await LabelMan.EnableLabelTearoff(dots);
                ModelStatus = result;
                return result;
            }
            catch (Exception ex)
            {
                await PlayFeedback(FeedbackType.GeneralError);
                ModelStatus = ex.Message;
                return "Error";
            }
        }
        #endregion LabelMan

        string support2Website => "http://" + Support2WebURL;
        /// <summary>
        /// Developer mode reads the "Support2LAN" setting and normal mode reads "Support2URL";
        /// support2Website prefixes the scheme to whichever is chosen.
        /// </summary>
        string Support2WebURL => dataSource.SettingValue(DevMode ? "Support2LAN" : "Support2URL");
        /// <summary>
        /// Saves and notifies only when the new value differs from the stored setting; Support2LAN
        /// below works the same way.
        /// </summary>
        public string Support2URL {
            get => dataSource.SettingValue("Support2URL");
            set
            {
                if (value != Support2URL)
                {
                    dataSource.UpdateSetting("Support2URL", value);
                    OnPropertyChanged("Support2URL");
                }
            }
        }

        public string Support2LAN {
            get => dataSource.SettingValue("Support2LAN");
            set
            {
                if (value != Support2LAN)
                {
                    dataSource.UpdateSetting("Support2LAN", value);
                    OnPropertyChanged("Support2LAN");
                }
            }
        }

        private bool _devMode = false;

        /// <summary>
        /// Raises only DevModeString; bindings to DevMode itself are not told of a change.
        /// </summary>
        public bool DevMode {
            get => _devMode;
            set
            {
                _devMode = value;
                OnPropertyChanged(nameof(DevModeString));
            }
        }

        public string DevModeString => _devMode ? "Developer Mode" : "Normal Mode";

        /// <summary>
        /// Repeating the current message is ignored, so it is neither logged again nor raised
        /// again.
        /// </summary>
        public string ModelStatus {
            get => modelStatus;
            set
            {
                if (value != modelStatus)
                {
                    DataSource.LogUIMessage(value);
                    modelStatus = value;
                    OnPropertyChanged("ModelStatus");
                }
            }
        }

        /// <summary>
        /// Same change-only rule as ModelStatus, but messages go to the data layer's data-log
        /// channel instead of the UI log.
        /// </summary>
        public string DataStatus {
            get => dataStatus;
            set
            {
                if (value != dataStatus)
                {
                    DataSource.LogDataLayerMessage(value);
                    dataStatus = value;
                    OnPropertyChanged("DataStatus");
                }
            }
        }
    }
}
