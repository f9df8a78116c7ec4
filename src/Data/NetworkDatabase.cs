/*
 * Wraps one Comms connection and a SettingManager so the app can make typed, awaitable requests
 * for store, order, palm, inventory, count, buy-guide, barcode and file data. Each request method
 * builds a positional list of string parameters, sometimes with an object payload, and sends it
 * through the private GetObject or GetObjects helpers. Those helpers apply the default timeout,
 * time the call, and copy the connection's LastError and statistics into public fields that
 * callers inspect afterwards. The constructor runs RefreshComms before any request can work, and a
 * change to the HostURL or HostPort setting rebuilds the connection. A NetworkFinder, created on
 * first use, scans for a server and writes the address it finds back into the settings.
 */
using LanvaTix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using LanvaTix.Models.Pricer;

namespace LanvaTix.Data
{
    //************************************************
    //*  Description:   Wrapper for access to network data
    //************************************************
    class NetworkDatabase
    {

        /// <summary>
        /// The active connection. RefreshComms replaces it as a whole. It is null after the old
        /// connection is removed and before the new one is built, and stays null if building fails.
        /// </summary>
        private Comms comms;
        /// <summary>
        /// Source of the host, port, timeout and other values. Its SettingChanged event is what
        /// drives ASettingHasChanged.
        /// </summary>
        private SettingManager settingMan;

        /// <summary>
        /// Delegate types for the events this class raises. Comms and NetworkFinder events are
        /// forwarded through UpdateStatus, UpdateProgressPercent and NetworkChangedHandler, and
        /// RefreshComms rewires them, so subscribers here keep receiving after the connection is
        /// replaced.
        /// </summary>
        public delegate void ProgressPercentEventHandler(int percent);
        public delegate void UpdateStatusEventHandler(string message);
        public delegate void NetworkChangedEventHandler(bool networkAvailable);
        public delegate void NetworkWarningEventHandler(string message);
        public event UpdateStatusEventHandler UpdateStatusEvent;
        /// <summary>
        /// Raised only through the private HandleNetworkWarning method.
        /// </summary>
        public event NetworkWarningEventHandler NetworkWarning;
        public event ProgressPercentEventHandler ProgressPercent;
        /// <summary>
        /// Raised by HandleNetFinderResult after it has processed a search result, even an empty
        /// address.
        /// </summary>
        public event NetFinderResultEventHandler NetFinderResult;
        public event NetworkChangedEventHandler NetworkChanged;
        public delegate void NetFinderResultEventHandler(string address);

        /// <summary>
        /// Pass-through to the connection with no null check, unlike HostURL and HostPort, so it
        /// needs RefreshComms to have succeeded.
        /// </summary>
        public bool NetworkIsAvailable
        {
            get
            {
                return this.comms.NetworkIsAvailable;
            }
        }
        public bool BlueToothIsAvailable
        {
            get
            {
                return this.comms.BlueToothIsAvailable;
            }
        }
        /// <summary>
        /// Returns an empty string when there is no connection. The setter writes only when the
        /// value differs and does not rebuild the connection by itself; ASettingHasChanged follows
        /// it with RefreshComms.
        /// </summary>
        public string HostURL
        {
            get
            {
                if (this.comms != null) { return this.comms.HostURL; }
                else { return ""; }
            }
            set
            {
                if (this.comms != null && value != this.comms.HostURL)
                {
                    this.comms.HostURL = value;
                }
            }
        }
        /// <summary>
        /// Returns 0 when there is no connection. Like HostURL, the setter skips an unchanged value
        /// and leaves any rebuild to ASettingHasChanged.
        /// </summary>
        public int HostPort
        {
            get
            {
                if (this.comms != null) { return this.comms.HostPort; }
                else { return 0; }
            }
            set
            {
                if (this.comms != null && value != this.comms.HostPort)
                {
                    this.comms.HostPort = value;
                }
            }
        }


        /// <summary>
        /// These initial values are replaced in the constructor by the ShortTimeoutMs and
        /// LongTimeoutMs settings. ShortTimeout is the fallback whenever a request passes a timeout
        /// of 0. LongTimeout is passed explicitly for the larger lists: orders, count items and
        /// buy-guide lots.
        /// </summary>
        private int ShortTimeout = 25000;
        private int LongTimeout = 120000; 


        /// <summary>
        /// Sent as a parameter by the inventory item searches. It starts empty, and nothing in this
        /// class assigns it.
        /// </summary>
        public string StoreID = "";
        /// <summary>
        /// GetObject and GetObjects reset this to "" before each request and then overwrite it with
        /// the connection's LastError. It is one field shared by every call, so it describes
        /// whichever request finished last. Several methods then replace it with their own message
        /// before throwing.
        /// </summary>
        public string LastError = "";
        /// <summary>
        /// Updated only by GetObjects, never by the single-object GetObject.
        /// </summary>
        public string LastCommsStats = "";
        /// <summary>
        /// Written by both helpers after every request. The format is shown where it is built.
        /// </summary>
        public string LastCommsAcivity = "";
        /// <summary>
        /// Set and tested under searchLock in StartServerIPSearch. HandleNetFinderResult and the
        /// error path of StartServerIPSearch clear it.
        /// </summary>
        public bool SearchInProgress = false;
        private object searchLock = new object();
        /// <summary>
        /// Created lazily by the NetworkFinder property and never reassigned afterwards, so its
        /// event handlers are attached only once.
        /// </summary>
        private Models.NetworkFinder _netfinder;
        public bool VerboseLogging;

        /// <summary>
        /// Subscribes to setting changes first, then loads both timeouts, then builds the
        /// connection. Any exception from RefreshComms escapes the constructor, leaving no usable
        /// instance.
        /// </summary>
        public NetworkDatabase(SettingManager SettingMan)
        {
            this.settingMan = SettingMan;
            this.settingMan.SettingChanged += new SettingManager.SettingChangedHandler(this.ASettingHasChanged);

            this.ShortTimeout = this.settingMan.ReadInt("ShortTimeoutMs");
            this.LongTimeout = this.settingMan.ReadInt("LongTimeoutMs");
            this.RefreshComms();
        }

        /// <summary>
        /// Direct pass-through to the connection, so it needs comms to be non-null.
        /// </summary>
        public Employee Employee
        {
            get { return this.comms.Employee; }
            set { this.comms.Employee = value; }
        }

        /// <summary>
        /// Reacts only to the HostURL and HostPort settings and ignores every other name. The name
        /// match is case-insensitive, so the "HOSTURL" update made in HandleNetFinderResult is
        /// treated as a HostURL change.
        /// </summary>
        private void ASettingHasChanged(Setting setting)
        {
            bool isChanged = false;
            if (setting.Name.Equals("HostURL", StringComparison.OrdinalIgnoreCase))
            {
                // A value of "Setup", or a URL equal to the current one ignoring case, causes no
                // change and no rebuild.
                if (!setting.ValueToUse.Equals("Setup", StringComparison.OrdinalIgnoreCase)
                    && !setting.ValueToUse.Equals(this.HostURL, StringComparison.OrdinalIgnoreCase))
                {
                    isChanged = true;
                    // This assignment updates the existing connection at once. RefreshComms then
                    // reads the settings again and builds a new connection from them.
                    this.HostURL = setting.ValueToUse;
                }
            }
            else if (setting.Name.Equals("HostPort", StringComparison.OrdinalIgnoreCase))
            {
                // Compares text, not numbers. If HostPort is 8080, a setting of "8080" does
                // nothing. A setting of "08080" differs as text, parses to 8080 and sets
                // isChanged, so the connection is rebuilt even though the port setter skips the
                // equal value.
                if (setting.ValueToUse.Equals(this.HostPort.ToString()))
                {
                    //no change
                }
                else
                {
                    // The starting value has no effect: TryParse always overwrites it, and a
                    // failed parse throws below.
                    int iPort = 4096;
                    if (int.TryParse(setting.ValueToUse, out iPort))
                    {
                        this.HostPort = iPort;
                        isChanged = true;
                    }
                    else
                    {
                        // Thrown out of this handler to whatever raised the setting change; the
                        // connection is left as it was.
                        throw new Exception("Invalid HostPort:'" + setting.ValueToUse + "'");
                    }
                }
            }
            // Both branches only set the flag, so a single handled setting causes at most one
            // rebuild.
            if (isChanged)
            {
                this.RefreshComms();
            }
        }
        /// <summary>
        /// Works in three stages: detach and drop the old connection, check that the host settings
        /// can be read (resetting to defaults if not), then build and wire a new connection from
        /// the settings.
        /// </summary>
        public void RefreshComms()
        {
            try
            {
                if (this.comms != null)
                {
                    this.UpdateStatus(String.Format("RefreshComms: remove old {0}:{1}.", this.comms.HostURL, this.comms.HostPort));
                    // Unsubscribing with new delegate instances works because delegate equality
                    // compares target and method. Detaching stops the discarded connection from
                    // forwarding status, progress or network changes into this object.
                    this.comms.UpdateStatus -= new Comms.UpdateStatusEventHandler(UpdateStatus);
                    this.comms.ProgressPercent -= new Comms.ProgressPercentEventHandler(this.UpdateProgressPercent);
                    this.comms.NetworkChanged -= new Comms.NetworkChangedEventHandler(NetworkChangedHandler);
                    this.comms.DeregisterConnectEvent();
                    this.comms = null;
                }
            }
            catch (Exception ex)
            {
                // A failure while removing is only reported. If it happens before comms is set to
                // null, the old reference stays until the third stage overwrites it.
                this.UpdateStatus("Error removing comms:" + ex.Message);
            }

            try
            {

                // These reads only test that the values are readable; the results are discarded
                // and read again below.
                string hostURL = this.settingMan.ReadVar("HostURL");
                int hostPort = this.settingMan.ReadInt("HostPort");
            }
            catch (Exception)
            {
                // After the reset, the next block reads the default HostURL and HostPort.
                this.settingMan.ResetSettingsToDefault();
                this.UpdateStatus("RefreshComms: Error in settings. Resetting.");
            }

            try
            {
                string hostURL = this.settingMan.ReadVar("HostURL");
                int hostPort = this.settingMan.ReadInt("HostPort");
                // If the constructor throws, comms stays null. If a later line throws, comms is
                // already assigned but its events may be only partly wired. Either way the
                // exception is rethrown to the caller.
                this.comms = new Comms(this.settingMan.VersionSuffix, hostURL, hostPort);
                this.comms.DetailsEnabled = this.settingMan.ReadBoolean("ComDetailsEnabled");
                this.comms.UpdateStatus += new Comms.UpdateStatusEventHandler(UpdateStatus);
                this.comms.ProgressPercent += new Comms.ProgressPercentEventHandler(this.UpdateProgressPercent);
                this.comms.NetworkChanged += new Comms.NetworkChangedEventHandler(NetworkChangedHandler);
                this.UpdateStatus(String.Format("RefreshComms: create new {0}:{1}.", this.comms.HostURL, this.comms.HostPort));
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Logs the change through UpdateStatus, then forwards it to NetworkChanged subscribers.
        /// </summary>
        private void NetworkChangedHandler(bool available)
        {
            UpdateStatus(string.Format("Network Availability change:{0}", available));
            if (NetworkChanged != null)
            {
                NetworkChanged(available);
            }
        }

        /// <summary>
        /// Attached to NetworkFinder.Complete. A null address is treated as empty. An empty address
        /// leaves the HostURL setting unchanged. A new non-empty address is written to the
        /// settings, and an address equal to the stored URL (compared case-sensitively here) is
        /// only logged. In every case NetFinderResult is raised and SearchInProgress is cleared,
        /// which allows the next search.
        /// </summary>
        public void HandleNetFinderResult(string address)
        {
            if (address == null) address = string.Empty;
            if (address != string.Empty)
            {
                if (this.settingMan.ReadVar("HostURL") != address)
                {
                    this.UpdateStatus("Updating Host URL to " + address);
                    this.settingMan.UpdateSetting("HOSTURL", address, false);
                }
                else
                {
                    this.UpdateStatus("Host URL already matches " + address);
                }
            }
            if (this.NetFinderResult != null)
            {
                this.NetFinderResult(address);
            }
            this.SearchInProgress = false;
        }

        /// <summary>
        /// Reading the NetworkFinder property creates the finder and its event wiring if needed,
        /// even for this single check.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ServerAddressIsGood(string address, int port)
        {
            return await NetworkFinder.ServerAddressIsGood(address, port);
        }
        /// <summary>
        /// Same delegation as above; whatever URL the finder returns is passed back unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task<string> SuggestedServerURL(string address, int port)
        {
            return await NetworkFinder.SuggestedServerURL(address, port);
        }

        /// <summary>
        /// Lazily creates the finder from the app version and wires its status, percent and
        /// completion events into this class once, on creation.
        /// </summary>
        public LanvaTix.Models.NetworkFinder NetworkFinder
        {
            get
            {
                if (this._netfinder == null)
                {
                    this._netfinder = new LanvaTix.Models.NetworkFinder(this.settingMan.Version);
                    this._netfinder.UpdateStatus += new Models.NetworkFinder.UpdateStatusEventHandler(UpdateStatus);
                    this._netfinder.UpdatePercent += new LanvaTix.Models.NetworkFinder.UpdatePercentEventHandler(UpdateProgressPercent);
                    this._netfinder.Complete += new LanvaTix.Models.NetworkFinder.CompleteHandler(this.HandleNetFinderResult);
                }
                return this._netfinder;
            }
        }
        /// <summary>
        /// Starts a background scan for the server on the current HostPort. It returns false at
        /// once if a scan is already running, and also returns false if starting the scan throws.
        /// Otherwise it returns the finder's own result. The result address arrives later through
        /// HandleNetFinderResult.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> StartServerIPSearch(int eachPingTimeoutms)
        {
            try
            {
                // The test and the set happen together under the lock, so two concurrent callers
                // cannot both start a search.
                lock (this.searchLock)
                {
                    if (this.SearchInProgress)
                    {
                        this.UpdateStatus("Search already in progress");
                        return false;
                    }
                    else
                    {
                        this.SearchInProgress = true;
                    }
                }
                // The await happens outside the lock because a lock cannot span an await.
                // SearchInProgress is cleared by HandleNetFinderResult, or by the catch below when
                // the search throws before Complete fires.
                return await this.NetworkFinder.StartSearch(1, 254, 128, this.HostPort, eachPingTimeoutms);
            }
            catch(Exception ex)
            {
                // Clearing the flag here is the only way it resets when Complete never fires, so
                // without it no later search could start.
                this.SearchInProgress = false;
                this.UpdateStatus("Error:" + ex.Message);
            }
            // Reached only through the catch block above.
            return false;
        }

        /// <summary>
        /// The settings methods below forward to the SettingManager, some supplying fixed extra
        /// arguments.
        /// </summary>
        public bool AddOrUpdateSetting(string name, string value, string Category = "System", bool quiet = false)
        {
            return this.settingMan.AddOrUpdateSetting(name, value, Category, quiet);
        }
        public int AddSettingIfNotExist(Setting setting)
        {
            return this.settingMan.AddSettingIfNotExist(setting, true);
        }
        public bool UpdateSetting(string name, string value)
        {
            return this.settingMan.UpdateSetting(name, value, false);
        }
        /// <summary>
        /// Stores the value as bool.ToString, i.e. "True" or "False".
        /// </summary>
        public bool UpdateSettingBool(string name, bool value)
        {
            return this.settingMan.UpdateSetting(name, value.ToString(), false);
        }
        /// <summary>
        /// double.ToString uses the current culture, which matches the culture-dependent parse in
        /// SettingValueDouble on the same device.
        /// </summary>
        public bool UpdateSettingDouble(string name, double value)
        {
            return this.settingMan.UpdateSetting(name, value.ToString(), false);
        }
        public bool UpdateSettingInteger(string name, int value)
        {
            return this.settingMan.UpdateSetting(name, value.ToString(), false);
        }

        public bool SettingExists(string name)
        {
            return this.settingMan.SettingExists(name);
        }
        public bool SettingValueBool(string name)
        {
            return this.settingMan.ReadBoolean(name);
        }
        public int SettingValueInt(string name)
        {
            return this.settingMan.ReadInt(name);
        }
        /// <summary>
        /// Goes through SettingValue, so a missing setting throws its "does not exist" error first.
        /// A stored "12.5" returns 12.5 under a culture that uses a period for decimals. Text such
        /// as "abc" throws, with the name and the raw value in the message; building that message
        /// reads the setting a second time.
        /// </summary>
        public double SettingValueDouble(string name)
        {
            double value = 0;
            if (double.TryParse(this.SettingValue(name), out value))
            {
                return value;
            }
            throw new Exception("Unable to read setting '" + name + "'='" + this.SettingValue(name) + "' as double.");
        }
        /// <summary>
        /// Throws for an unknown name rather than returning a default, and returns the setting's
        /// ValueToUse.
        /// </summary>
        public string SettingValue(string name)
        {
            if (!this.SettingExists(name))
            {
                throw new Exception("Setting '" + name + "' does not exist");
            }
            return this.settingMan.Setting(name).ValueToUse;
        }

        /// <summary>
        /// Pass-through to the connection; needs comms to be non-null.
        /// </summary>
        public int IPAddressCount()
        {
            return this.comms.IPAddressCount();
        }
        /// <summary>
        /// Uses a fixed 5000 ms timeout instead of ShortTimeout. A null result or a result of
        /// another type becomes an exception. The message is saved in LastError and the exception
        /// is rethrown to the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<StoreInfo> StoreInfo()
        {
            try
            {
                var responseObj = await GetObject("StoreInfo", new List<string>(), 5000);
                if (responseObj == null) throw new Exception("Store Info is null");
                else if (responseObj is StoreInfo _) return (StoreInfo)responseObj;
                else throw new Exception("Return Obj is not StoreInfo");
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw ex;
            }
        }

        /// <summary>
        /// Same pattern as StoreInfo, with the GetPricerWebSettings request and a 5000 ms timeout.
        /// </summary>
        public async System.Threading.Tasks.Task<PricerWebSettings> PricerWebSettings()
        {
            try
            {
                var responseObj = await GetObject("GetPricerWebSettings", new List<string>(), 5000);
                if (responseObj == null) throw new Exception("PricerWebSettings is null");
                else if (responseObj is PricerWebSettings _) return (PricerWebSettings)responseObj;
                else throw new Exception("Return Obj is not PricerWebSettings");
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw ex;
            }
        }
        /// <summary>
        /// Sends a single empty-string parameter and passes no timeout, so ShortTimeout applies. A
        /// null list (foreach over null throws) or an element that is not a RetailLocation is
        /// caught here. The detail goes to LastError and the caller receives only the generic
        /// message.
        /// </summary>
        public async System.Threading.Tasks.Task<List<RetailLocation>> RetailLocations()
        {
            var retLocList = new List<RetailLocation>();
            try
            {
                var objList = await this.GetObjects("RetailLocationList", new List<string>{""});
                foreach (RetailLocation loc in objList)
                {
                    retLocList.Add(loc);
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("No Retail Locations available.");
            }

            return retLocList;
        }
        /// <summary>
        /// Same list pattern as RetailLocations, with an explicit ShortTimeout and its own generic
        /// error message.
        /// </summary>
        public async System.Threading.Tasks.Task<List<AdjustmentReason>> AdjustmentReasons()
        {
            var arList = new List<AdjustmentReason>();
            try
            {
                var objList = await this.GetObjects("AdjustmentReasonList", new List<string> { "" }, this.ShortTimeout);
                foreach (AdjustmentReason o in objList)
                {
                    arList.Add(o);
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("No Adjustment Reasons available.");
            }

            return arList;
        }
        /// <summary>
        /// Same list pattern, for seasons.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Season>> Seasons()
        {
            var seaList = new List<Season>();
            try
            {
                var objList = await this.GetObjects("SeasonList", new List<string> { "" }, this.ShortTimeout);
                foreach (Season o in objList)
                {
                    seaList.Add(o);
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("No Seasons available.");
            }

            return seaList;
        }

        /// <summary>
        /// Same list pattern, for customers.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Customer>> Customers()
        {
            var customerList = new List<Customer>();
            try
            {
                var objList = await GetObjects("CustomerList", new List<string> { "" }, this.ShortTimeout);
                foreach (Customer o in objList)
                {
                    customerList.Add(o);
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("No Customers available.");
            }

            return customerList;
        }

        /// <summary>
        /// Sends an empty parameter list. A null result is turned into "Unable to Connect.", and
        /// that text lands in LastError while the caller sees only "Get Employees Error".
        /// </summary>
        public async System.Threading.Tasks.Task<List<Employee>> EmployeeList()
        {
            var empList = new List<Employee>();
            var parms = new List<string>();
            try
            {
                var objList = await this.GetObjects("EmployeeList", parms, this.ShortTimeout);
                if (objList != null)
                {
                    foreach (Employee o in objList)
                    {
                        empList.Add(o);
                    }
                }
                else
                {
                    throw new Exception("Unable to Connect.");
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Get Employees Error");
            }


            return empList;
        }

        /// <summary>
        /// The parameters carry the file name and the data's length in characters. The data string
        /// itself goes as the payload, with a 20000 ms timeout. Any result that is not a bool gives
        /// false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SendFile(string filename, string data)
        {
            //Save file on the server from the supplied string
            var parms = new List<string>() { filename, data.Length.ToString() };
            try
            {
                var result = await this.GetObject("SendFile", parms, 20000, data);
                if (result is bool)
                {
                    return (bool)result;
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Send file error.");
            }
            return false;
        }

        /// <summary>
        /// The status is sent as its integer value. The results are sorted by VendorID before
        /// returning; for example, summaries with VendorIDs B, A, C come back as A, B, C.
        /// </summary>
        public async System.Threading.Tasks.Task<List<VendorSummary>> VendorSummariesForOrderStatus(OrderStatusType status)
        {
            var objList = new List<VendorSummary>();
            var parms = new List<string>();
            parms.Add(((int)status).ToString());
            try
            {
                var results = await GetObjects("VendorSummariesOrdStatus", parms, this.ShortTimeout);
                foreach (VendorSummary summary in results)
                {
                    objList.Add(summary);
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Vendor Summaries for Order Status error:" + ex.Message);
            }

            return objList.OrderBy(o => o.VendorID).ToList();
        }
        /// <summary>
        /// Returns the item only when the server sends back exactly one. Zero items or several
        /// items both give null.
        /// </summary>
        public async System.Threading.Tasks.Task<VendorItemPlus> VendorItem(string itemNumber, string vGuid)
        {
            var parms = new List<string>();
            parms.Add(itemNumber);
            parms.Add(vGuid);
            var objList = new List<VendorItemPlus>();
            try
            {
                var results = await this.GetObjects("GetVendorItem", parms, this.ShortTimeout);
                foreach (VendorItemPlus vendorItem in results)
                {
                    objList.Add(vendorItem);
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Vendor item error.");
            }
            if (objList.Count == 1)
            {
                return objList[0];
            }
            return null;
        }

        /// <summary>
        /// Uses LongTimeout, the status as an integer and the vendor GUID text. Any failure,
        /// including a null list, becomes "No Order Summaries available." after saving the detail
        /// in LastError.
        /// </summary>
        public async System.Threading.Tasks.Task<List<OrderSummary>> OrderSummariesForVendor(OrderStatusType status, string vGuid)
        {
            var parms = new List<string>();
            var objList = new List<OrderSummary>();
            parms.Add(((int)status).ToString());
            parms.Add(vGuid);
            try
            {
                var results = await GetObjects("OrderSummaries", parms, this.LongTimeout);
                foreach (OrderSummary order in results)
                {
                    objList.Add(order);
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("No Order Summaries available.");
            }

            return objList;
        }
        /// <summary>
        /// Has no try block. A null list gives an empty result, but a non-empty LastError from the
        /// request throws with that text even if some orders came back.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Order>> Orders(OrderStatusType status, Guid vendorGuid, string key, bool incInv, bool incVend, bool incBarcodes)
        {
            var parms = new List<string>();
            var objList = new List<Order>();
            parms.Add(((int)status).ToString());
            parms.Add(vendorGuid.ToString());
            parms.Add(key);
            parms.Add(true.ToString());
            parms.Add(true.ToString());
            parms.Add(true.ToString());

            var results = await GetObjects("Orders", parms, this.LongTimeout);
            if (results != null)
            {
                foreach (Order ord in results)
                {
                    objList.Add(ord);
                }
            }
            // With a null LastError, ?.Length gives null, and null > 0 is false, so no exception
            // is thrown.
            if (this.LastError?.Length > 0)
            {
                throw new Exception(this.LastError);
            }

            return objList;
        }
        /// <summary>
        /// Positional parameters in the order vendor GUID, status as an integer, key, promotion ID,
        /// item number.
        /// </summary>
        public async System.Threading.Tasks.Task<Order> Order(string vendorGuid, OrderStatusType status, string key, string promoId, string itemNumber)
        {
            var parms = new List<string>();
            parms.Add(vendorGuid);
            parms.Add(((int)status).ToString());
            parms.Add(key);
            parms.Add(promoId);
            parms.Add(itemNumber);

            var results = await this.GetObject("GetOrder", parms, this.ShortTimeout);

            if (this.LastError?.Length > 0)
            {
                throw new Exception(this.LastError);
            }

            // A null result casts to null. A result of any other type throws InvalidCastException.
            return (Order)results;
        }
        /// <summary>
        /// Throws with the request's LastError when set. Otherwise the result is unboxed as a bool.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> OrderExists(int orderID)
        {
            var parms = new List<string>();
            parms.Add(orderID.ToString());

            var results = await this.GetObject("OrderExists", parms, this.ShortTimeout);

            if (this.LastError?.Length > 0)
            {
                throw new Exception(this.LastError);
            }

            return (bool)results;
        }
        /// <summary>
        /// Same as the other Order overload but looks the order up by its numeric ID through
        /// GetOrderById.
        /// </summary>
        public async System.Threading.Tasks.Task<Order> Order(int orderID)
        {
            var parms = new List<string>();
            parms.Add(orderID.ToString());
            var results = await this.GetObject("GetOrderById", parms, this.ShortTimeout);
            if (this.LastError?.Length > 0)
            {
                throw new Exception(this.LastError);
            }
            return (Order)results;
        }
        /// <summary>
        /// The wire order differs from the signature: status, key, vendor GUID, item number,
        /// quantity, then promotion ID. Any Order result is returned even if LastError is set.
        /// Otherwise LastError, or a fixed message when it is empty, is thrown.
        /// </summary>
        public async System.Threading.Tasks.Task<Order> CreateProposedOrderLine(OrderStatusType status, string key, string vGuid, string promoId, string itemNumber, double qty)
        {
            var parms = new List<string>() { ((int)status).ToString(), key, vGuid, itemNumber, qty.ToString(), promoId };
            var result = await this.GetObject("CreateProposedOrderLine", parms, this.ShortTimeout);
            if (result is Order _)
            {
                return (Order)result;
            }
            else if (this.LastError?.Length > 0)
            {
                throw new Exception(this.LastError);
            }
            throw new Exception("Server Cannot Create Proposed Order");
        }

        /// <summary>
        /// Update with all values
        /// </summary>
        public async Task<Order> UpdateOrderLine(Order order)
        {
            //Save order on the server 
            // return null if an error, otherwise return the saved order
            var parms = new List<string>() { };
            // No parameters; the whole order travels as the payload. A result that is not an Order
            // gives null, and the reason, if any, stays in LastError.
            var result = await this.GetObject("UpdateOrder", parms, this.ShortTimeout, order);
            if (result is Order _)
            {
                return (Order)result;
            }
            return null;
        }

        public async Task<Order> AddOrderLine(Order order)
        {
            //Save order on the server 
            // return null if an error, otherwise return the saved order
            var parms = new List<string>() { };
            // Same shape as UpdateOrderLine but with the AddOrder request.
            var result = await this.GetObject("AddOrder", parms, this.ShortTimeout, order);
            if (result is Order _)
            {
                return (Order)result;
            }
            return null;
        }
        /// <summary>
        /// Update with only the changed values.
        /// Mandatory Changes
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateOrder(OrderStatusType status, int orderID, string itemNumber, string costsSemiColon, double averageCost, double price, double qty)
        {
            // Logs the order ID, item number and quantity before sending. The numbers below are
            // formatted with the current culture.
            UpdateStatus(String.Format("UpdateOrder {0} {1} {2}", orderID, itemNumber, qty));

            var parms = new List<string>();
            parms.Add(((int)status).ToString());
            parms.Add(orderID.ToString());
            parms.Add(itemNumber);
            parms.Add(costsSemiColon);
            parms.Add(averageCost.ToString());
            parms.Add(price.ToString());
            parms.Add(qty.ToString());
            int t = 0; // zero means use the default timeout
            var result = await this.GetObject("UpdateOrderLine", parms, t);
            // A result that is not a bool replaces LastError with a fixed message and returns
            // false.
            if (result is bool) return (bool)result;
            else this.LastError = "Update OrderLine: Return Obj is not boolean";
            return false;
        }

        public async System.Threading.Tasks.Task<bool> DeleteOrderLine(int orderID, string orderDesc = "")
        {
            var parms = new List<string>() { orderID.ToString(), orderDesc };
            // A timeout of 0 makes GetObject use ShortTimeout. The order description is sent even
            // when it is empty.
            var result = await this.GetObject("DeleteOrderLine", parms, 0);
            if (result is bool)
            {
                return (bool)result;
            }
            else
            {
                this.LastError = "Update OrderLine: Return Obj is not boolean";
            }
            return false;
        }

        /// <summary>
        /// The caller chooses the timeout, and 0 means ShortTimeout. LastError is checked before
        /// the list, so a reported error throws even when data came back. Cast throws
        /// InvalidCastException for any element that is not a PalmItem.
        /// </summary>
        public async System.Threading.Tasks.Task<List<PalmItem>> GetPalmItemsForOrderGroup(string po_PickGroup, string vendorGuid, int palmID, int timeoutms)
        {
            var parms = new List<string>();
            parms.Add(po_PickGroup);
            parms.Add(vendorGuid);
            parms.Add(palmID.ToString());

            var response = await GetObjects("PalmItemsGroup", parms, timeoutms);
            if (this.LastError.Length > 0)
                throw new Exception(this.LastError ?? "");
            else if (response != null)
                return response.Cast<PalmItem>().ToList();
            else
                return new List<PalmItem>();

        }

        /// <summary>
        /// LastError is not checked here; any result that is not a PalmItem, including an error,
        /// simply gives null.
        /// </summary>
        public async System.Threading.Tasks.Task<PalmItem> GetPalmItem(string po_PickGroup, int palmID, string itemNumber)
        {
            var parms = new List<string>();
            parms.Add(po_PickGroup);
            parms.Add(palmID.ToString());
            parms.Add(itemNumber);
            int timeout = 0; // zero means use the default timeout

            var response = await this.GetObject("GetPalmItem", parms, timeout);

            if (response is PalmItem) return (PalmItem)response;
            return null;
        }


        /// <summary>
        /// The null check is inside the try, so even a null argument reaches the caller wrapped:
        /// the message starts "Cannot Update Palm Item." followed directly by the inner text. The
        /// item goes as the payload with a 10000 ms timeout.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> AddUpdatePalmItem(PalmItem palmItem)
        {
            try
            {
                if (palmItem == null) throw new Exception("Palm item cannot be blank");
                var payload = new List<string> { };

                var result = await this.GetObject("AddUpdatePalmItem", payload, 10000, palmItem);
                if (result is bool) return (bool)result;
                this.LastError = "Return Obj is not boolean";
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Cannot Update Palm Item." + ex.Message);
            }
            return false;
        }

        // Get a single inventory item. Must set values for query and last sale
        // Only calls server
        public async System.Threading.Tasks.Task<InventoryItemPlus> GetInventoryItem(string searchString, bool createFromCatalog)
        {
            // Always sent as true. The parameter order is search string, "True", StoreID,
            // createFromCatalog, then this flag.
            bool calSales = true;
            var parms = new List<string>() { searchString, true.ToString(), this.StoreID, createFromCatalog.ToString(), calSales.ToString() };
            try
            {
                var responseObj = await this.GetObject("InventoryItemBySearch", parms);
                // A null response returns null instead of throwing. Any other non-item type is
                // thrown, recorded in LastError and rethrown.
                if (responseObj == null) return null;
                else if (responseObj is InventoryItemPlus)
                {
                    return (InventoryItemPlus)responseObj;
                }
                else
                {
                    throw new Exception("Return Obj is not inventoryItemPlus");
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw ex;
            }
        }


        /// <summary>
        /// Has no try block, so a null list throws directly to the caller. Elements are normalised
        /// to ItemslsPlus.
        /// </summary>
        public async System.Threading.Tasks.Task<List<ItemslsPlus>> SalesHistory(string itemNumber)
        {
            var parms = new List<string>() { itemNumber, "3" };
            var salesHistory = new List<ItemslsPlus>();

            // Returns items sale using the item Number (parm[0]), the Item sale number (notused), and the quarters.
            var retList = await this.GetObjects("SalesHistory", parms);

            if (retList == null) throw new Exception("Sales History is null");

            var invList = new List<ItemslsPlus>();

            foreach (var obj in retList)
            {
                if (obj is Itemsls)
                {
                    // A plain Itemsls is wrapped through the ItemslsPlus constructor. Any other
                    // element is cast directly and throws if it is not an ItemslsPlus.
                    invList.Add(new ItemslsPlus((Itemsls)obj));
                }
                else
                {
                    invList.Add((ItemslsPlus)obj);
                }
            }

            return invList;
        }

        /// <summary>
        /// Checks the pair and its current item before sending, logs the item's label with price
        /// and quantity, and sends the whole pair as the payload under ShortTimeout.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateItemPairAsync(InventoryPair invPair)
        {
            try
            {
                if (invPair == null) throw new Exception("Inventory Pair cannot be blank");
                if (invPair.CurrentItem == null) throw new Exception("Inventory Pair Current Item cannot be blank");
                UpdateStatus("Update Inv " + invPair.CurrentItem.LabelWithPriceAndQty);
                var payload = new List<string> { };

                var result = await this.GetObject("UpdateItemAndAudit", payload, 0, invPair);
                if (result is bool) return (bool)result;
                this.LastError = "Return Obj is not boolean";
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                // The null-conditional operators are needed because this message is also built
                // when the pair or its current item was null.
                throw new Exception("Cannot Update Item " + invPair?.CurrentItem?.Label);
            }
            return false;
        }


        /// <summary>
        /// A null list gives an empty list. A non-image element throws, and that exception is
        /// caught and reported with the item number.
        /// </summary>
        public async System.Threading.Tasks.Task<List<InventoryImage>> ImagesbyItemNumber(string itemNumber)
        {
            var parms = new List<string>() { itemNumber };
            try
            {
                var imageList = new List<InventoryImage>();
                var results = await GetObjects("ImagesbyItemNumber", parms);
                if (results != null)
                {
                    foreach (InventoryImage image in results)
                    {
                        imageList.Add(image);
                    }
                }
                return imageList;
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Error getting item sales for '" + itemNumber + "'");
            }
        }

        /// <summary>
        /// The image goes as the payload with the default timeout. A result that is not a bool
        /// gives false with LastError set.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SaveInventoryImage(InventoryImage invImage)
        {
            try
            {
                if (invImage == null) throw new Exception("Inventory Image cannot be null");
                var payload = new List<string> { };

                var result = await this.GetObject("SaveInventoryImage", payload, 0, invImage);
                if (result is bool) return (bool)result;
                this.LastError = "Return Obj is not boolean";
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Cannot Add Image ");
            }
            return false;
        }

        /// <summary>
        /// Same shape as SaveInventoryImage, sending the image object to the DeleteInventoryImage
        /// request.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeleteInventoryImage(InventoryImage invImage)
        {
            try
            {
                if (invImage == null) throw new Exception("Inventory Image cannot be null");
                var payload = new List<string> { };

                var result = await this.GetObject("DeleteInventoryImage", payload, 0, invImage);
                if (result is bool) return (bool)result;
                this.LastError = "Return Obj is not boolean";
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Cannot Add Image ");
            }
            return false;
        }

        /// <summary>
        /// Checks the item number before the barcode and rejects null or empty for each; codeType
        /// is not checked. The reassign flag is sent as "True" or "False", the same text
        /// bool.ToString produces.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> AddBarcodeToItemNumber(string itemNumber, string barcode, string codeType, bool allowReAssign)
        {
            try
            {
                if (itemNumber == null) throw new Exception("Item Number cannot be blank");
                else if (itemNumber == string.Empty) throw new Exception("Item Number cannot be blank");
                else if (barcode == null) throw new Exception("barcode cannot be blank");
                else if (barcode == string.Empty) throw new Exception("barcode cannot be blank");

                var payload = new List<string>();
                payload.Add(itemNumber);
                payload.Add(barcode);
                payload.Add(codeType);
                payload.Add(allowReAssign ? "True" : "False");

                var result = await this.GetObject("AddBarcodeToItemNumber", payload);
                if (result is bool) return (bool)result;
                this.LastError = "Return Obj is not boolean";
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Cannot Add barcode to Item " + itemNumber + " barcode " + barcode + ". " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Has no try block. A null list gives an empty result, and an element that is not a
        /// CountHeaderPlus throws InvalidCastException to the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<List<CountHeaderPlus>> Counts(string status, bool includeStats = true, string countID = "")
        {
            var counts = new List<CountHeaderPlus>();
            var parms = new List<string>() { status, includeStats.ToString(), countID };

            var objList = await this.GetObjects("CountHeaders", parms);
            if (objList != null)
            {
                counts = objList.Select(c => (CountHeaderPlus)c).ToList();
            }
            return counts;
        }
        /// <summary>
        /// Uses LongTimeout. A null list gives an empty result, and cast failures are reported with
        /// the inner message appended.
        /// </summary>
        public async System.Threading.Tasks.Task<List<CountDetailPlus>> CountDetailItems(string countID)
        {
            var details = new List<CountDetailPlus>();
            var parms = new List<string>() { countID };
            try
            {
                var objList = await this.GetObjects("CountItems", parms, this.LongTimeout);
                if (objList != null)
                {
                    if (objList != null)
                    {
                        details = objList.Select(c => (CountDetailPlus)c).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Error getting count details:" + ex.Message);
            }
            return details;
        }
        /// <summary>
        /// A null response gives null. Any non-null response is cast and throws if it is not a
        /// CountDetailPlus.
        /// </summary>
        public async System.Threading.Tasks.Task<CountDetailPlus> CountDetailItem(string countID, string searchString)
        {
            var details = new List<CountDetailPlus>();
            var parms = new List<string>() { countID, searchString };
            try
            {
                var objResponse = await this.GetObject("CountItem", parms);
                if (objResponse != null)
                {
                    return (CountDetailPlus)objResponse;
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Error getting count detail:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Same payload pattern as the other add/update methods, using the default timeout.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> AddUpdateCountItem(CountDetailPlus item)
        {
            try
            {
                if (item == null) throw new Exception("Count detail item cannot be blank");
                var payload = new List<string> { };
                var result = await this.GetObject("AddOrUpdateCountItem", payload, 0, item);
                if (result is bool) return (bool)result;
                this.LastError = "Return Obj is not boolean";
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Cannot Update Count Detail Item." + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// A null response is turned into an exception inside the try. LastError receives the
        /// group, palm ID and inner message, while the caller gets a shorter message without the
        /// inner detail.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateCPReceive(string groupID, string vendorGuid, string vendorID, int palmID)
        {
            var parms = new List<string>();
            parms.Add(groupID);
            parms.Add(vendorGuid);
            parms.Add(vendorID);
            parms.Add(palmID.ToString());

            try
            {
                var result = await this.GetObject("UpdateCPReceive", parms);
                if (result == null) throw new Exception("No response from server");
                return (bool)result;
            }
            catch (Exception ex)
            {
                this.LastError = "Update Palm Items failed for Grp / Plm = " + groupID + " / " + palmID.ToString() + ": " + ex.Message;
                throw new Exception("Update Palm Items failed for Grp/Plm = " + groupID + "/" + palmID.ToString());
            }
        }

        /// <summary>
        /// Has no try block. A null response throws, and any other response is unboxed as a bool.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateCPCount(string countID)
        {

            var parms = new List<string>();
            parms.Add(countID);

            var result = await this.GetObject("UpdateCPCount", parms);
            if (result == null) throw new Exception("No response from server");
            if ((bool)result) return true;
            return false;
        }
        /// <summary>
        /// Only empty strings are rejected; null IDs pass the checks. A null response gives false
        /// through the nullable cast.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ChangeCountStatus(string countID, string status)
        {
            try
            {
                if (countID == string.Empty) throw new Exception("Count ID cannot be blank");
                else if (status == string.Empty) throw new Exception("Count StatusType cannot be blank");
                var parms = new List<string>() { countID, status };

                var result = await this.GetObject("ChangeCountStatus", parms);

                return (bool?)result ?? false;
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Cannot Update Count Status: " + ex.Message);
            }
        }

        // Get a single  FULL INVENTORY item. Must set values for query and last sale
        // Only calls server
        public async System.Threading.Tasks.Task<InventoryItemPlus> GetFullCountInventoryItem(string searchString)
        {
            // Like GetInventoryItem but with three parameters. A response that is not an item sets
            // LastError and returns null instead of throwing.
            var parms = new List<string>() { searchString, true.ToString(), this.StoreID };
            try
            {
                var responseObj = await this.GetObject("FullCountInvItemBySearch", parms);
                if (responseObj is InventoryItemPlus)
                {
                    return (InventoryItemPlus)responseObj;
                }
                else
                {
                    this.LastError = "Return Obj is not inventoryItemPlus";
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("No Item available for '" + searchString + "'");
            }
            return null;
        }


        /// <summary>
        /// Sends the item as the payload with an explicit ShortTimeout.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateFullCountInvItem(InventoryItemPlus invItem)
        {
            try
            {
                if (invItem == null) throw new Exception("Inventory item cannot be blank");
                var payload = new List<string> { };

                var result = await this.GetObject("UpdateFullCountInvItem", payload, this.ShortTimeout, invItem);
                if (result is bool) return (bool)result;
                this.LastError = "Return Obj is not boolean";
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Cannot Update Item " + invItem?.Label);
            }
            return false;
        }

        /// <summary>
        /// Sends the item to the AddUpdateELabelItem request. The error message uses the item's
        /// ItemId.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SendUpdatedItemToCp(Item eLabelItem)
        {
            try
            {
                if (eLabelItem == null) throw new Exception("Item cannot be blank");
                var payload = new List<string> { };

                var result = await this.GetObject("AddUpdateELabelItem", payload, this.ShortTimeout, eLabelItem);
                if (result is bool) return (bool)result;
                this.LastError = "Return Obj is not boolean";
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Cannot Update Item " + eLabelItem?.ItemId);
            }
            return false;
        }

        /// <summary>
        /// The ArgumentException for a null or empty ID is caught and rewrapped like a server
        /// failure. A null response gives false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeleteELabelItem(string itemId)
        {
            try
            {
                if (string.IsNullOrEmpty(itemId))
                {
                    throw new ArgumentException("'itemId' cannot be null or empty.", "itemId");
                }
                var payload = new List<string> { itemId };

                var result = await this.GetObject("DeleteELabelItem", payload);
                return (bool?)result ?? false;
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Cannot Delete  ELabelItem " + itemId);
            }
        }

        

        /// <summary>
        /// A null response gives 0. A boxed int is unboxed, and any other type throws and is
        /// reported as a generic error.
        /// </summary>
        public async Task<int> GetBuyGuideLotCount(string storenumber, int lotsize)
        {
            try
            {
                var parms = new List<string>() { storenumber, lotsize.ToString() };
                var result = await this.GetObject("GetBuyGuideLotCount", parms);
                return (int?)result ?? 0;
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Cannot Get BuyGuid Count");
            }
        }

        /// <summary>
        /// The lot number is formatted with float.ToString, so 3f is sent as "3". LongTimeout
        /// applies, and a null list gives an empty result.
        /// </summary>
        public async System.Threading.Tasks.Task<List<BuyGuideLine>> GetBuyGuideLot(string storeNumber, float lotNumber, int lotSize)
        {
            var details = new List<BuyGuideLine>();
            var parms = new List<string>() { storeNumber, lotNumber.ToString(), lotSize.ToString() };
            try
            {
                var objList = await this.GetObjects("GetBuyGuideLot", parms, this.LongTimeout);
                if (objList != null)
                {
                    details = objList.Select(c => (BuyGuideLine)c).ToList();
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception($"Error getting buyguide lot {lotNumber}:{ex.Message}");
            }
            return details;
        }

        // do not check cache
        // call server
        public async System.Threading.Tasks.Task<string> ItemNumberFromBarcode(string barcode)
        {
            // Returns item number can be empty if no mactch or error
            try
            {
                // Rejects null and empty barcodes. A response that is not a string returns "" with
                // LastError set, while exceptions are rethrown with the inner message.
                if (barcode == null) throw new Exception("Barcode cannot be blank");
                else if (barcode == string.Empty) throw new Exception("Barcode cannot be blank");

                var parms = new List<string>() { barcode };
                var responseObj = await this.GetObject("ItemNumberFromBarcode", parms);

                if (responseObj is string)
                {
                    return (string)responseObj;
                }
                else
                {
                    this.LastError = "Return Obj is not string";
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("Cannot get Item number from barcode: " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// The second parameter is sent as "True". A byte array result is treated as zip data and
        /// unpacked; any other result sets LastError and returns null.
        /// </summary>
        public async System.Threading.Tasks.Task<byte[]> GetCompressedFile(string filename)
        {
            var parms = new List<string>() { filename, true.ToString() };
            try
            {
                var responseObj = await this.GetObject("GetCompressedFile", parms);
                if (responseObj is byte[])
                {
                    //reconstruct a stream from the compressed bytes
                    Stream theStrm = new MemoryStream((byte[])responseObj);
                    MemoryStream output = new MemoryStream();

                    // Only the first entry is read, because NextEntry is taken once before the
                    // copy loop.
                    Java.Util.Zip.ZipInputStream zipin = new Java.Util.Zip.ZipInputStream(theStrm);
                    Java.Util.Zip.ZipEntry ze = zipin.NextEntry;
                    byte[] buffer = new byte[4096];
                    int next = zipin.Read(buffer);
                    // Copies in 4096-byte chunks until Read returns -1 at the end of the entry; a
                    // return of 0 also stops the loop.
                    while (next > 0) // -1 means end of stream
                    {
                        output.Write(buffer, 0, next);
                        next = zipin.Read(buffer);
                    }

                    zipin.Close();
                    zipin.Dispose();
                    return output.ToArray();

                }
                else
                {
                    this.LastError = "Return Obj is not correct format";
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                throw new Exception("File not available '" + filename + "'");
            }
            return null;

        }

        /// <summary>
        /// Every single-object request goes through here. A timeout of 0 becomes ShortTimeout; for
        /// example, UpdateOrder passing 0 waits up to the ShortTimeoutMs value. The call is timed,
        /// the activity line is written, and the connection's LastError replaces this class's. The
        /// result is returned untyped for the caller to check and cast.
        /// </summary>
        private async System.Threading.Tasks.Task<object> GetObject(string DTOType, List<string> parms, int timeout = 0, object obj = null)
        {
            this.LastError = "";
            if (timeout == 0)
            {
                timeout = this.ShortTimeout;
            }
            var sw = Stopwatch.StartNew();

            var result = await this.comms.GetObject(DTOType, parms, timeout, obj);
            sw.Stop();
            if (parms.Count > 0)
            {
                // For OrderExists with parameter "42" taking 130 ms, this gives
                // "GETOBJ:OrderExists:Parms:42:130ms". With no parameters the "Parms" part is left
                // out.
                this.LastCommsAcivity = string.Format("GETOBJ:{0}:Parms:{1}:{2}ms", DTOType, string.Join(",", parms), sw.ElapsedMilliseconds);
            }
            else
            {
                this.LastCommsAcivity = string.Format("GETOBJ:{0}:{1}ms", DTOType, sw.ElapsedMilliseconds);
            }
            // Copied whether the result is usable or not. Callers that need to know about errors
            // test LastError after this returns.
            this.LastError = this.comms.LastError;
            return result;
        }
        /// <summary>
        /// The list counterpart of GetObject, with the same timeout default and activity line. It
        /// also copies the connection's LastCommsStats. The obj argument is not used here; null is
        /// passed to the connection.
        /// </summary>
        private async System.Threading.Tasks.Task<List<object>> GetObjects(string DTOType, List<string> parms, int timeout = 0, object obj = null)
        {
            this.LastError = "";
            if (timeout == 0)
            {
                timeout = this.ShortTimeout;
            }
            var sw = Stopwatch.StartNew();
            var objList = await this.comms.GetObjects(DTOType, parms, timeout, null);
            sw.Stop();
            if (parms.Count > 0)
            {
                this.LastCommsAcivity = string.Format("GETOBJ:{0}:Parms:{1}:{2}ms", DTOType, string.Join(",", parms), sw.ElapsedMilliseconds);
            }
            else
            {
                this.LastCommsAcivity = string.Format("GETOBJ:{0}:{1}ms", DTOType, sw.ElapsedMilliseconds);
            }
            this.LastCommsStats = this.comms.LastCommsStats;
            this.LastError = this.comms.LastError;
            return objList;
        }

        /// <summary>
        /// Raises NetworkWarning when anyone is subscribed. Within this class nothing calls it.
        /// </summary>
        private void HandleNetworkWarning(string message)
        {
            if (this.NetworkWarning != null)
            {
                this.NetworkWarning(message);
            }
        }

        /// <summary>
        /// Single funnel for status text, both from this class and from the Comms and NetworkFinder
        /// events wired in RefreshComms and the NetworkFinder property.
        /// </summary>
        private void UpdateStatus(string message)
        {
            if (this.UpdateStatusEvent != null)
            {
                this.UpdateStatusEvent(message);
            }
        }

        /// <summary>
        /// Receives progress from both the connection and the network finder and forwards it to
        /// ProgressPercent subscribers.
        /// </summary>
        public void UpdateProgressPercent(int percent)
        {
            if (this.ProgressPercent != null)
            {
                this.ProgressPercent(percent);
            }
        }

    }
}
