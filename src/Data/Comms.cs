/*
 * Talks to a single server over TCP: each GetObjects call opens a connection, sends one framed
 * request built from the employee id, software version, request type, parameters and an optional
 * object, then polls the stream until a framed reply arrives, and closes the connection. Frames
 * are a 10-byte ASCII tag plus a 10-digit length, followed by the payload that DTO_Serializer
 * writes and reads. Apart from the no-network check, failures inside a call are not thrown to the
 * caller; they end in a null result with the message in LastError. Progress is reported through
 * DetailedStatus, ProgressPercent and UpdateStatus, while Busy and BusyWith record the call in
 * flight. Network state comes from Xamarin.Essentials Connectivity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using LanvaTix.Data;
using LanvaTix.Models;
using System.Text;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Net;

namespace LanvaTix.Data
{
    public class Comms
    {
        public delegate void UpdateStatusEventHandler(string message);
        public delegate void WarningEventHandler(string message);
        public delegate void ProgressPercentEventHandler(int percent);
        public delegate void NetworkChangedEventHandler(bool networkAvailable);
         public event UpdateStatusEventHandler UpdateStatus;
        public event WarningEventHandler WarningEvent;
        public event ProgressPercentEventHandler ProgressPercent;
        public event NetworkChangedEventHandler NetworkChanged;
        /// <summary>
        /// When false, DetailedStatus still records the text but raises no UpdateStatus event.
        /// </summary>
        public bool DetailsEnabled = false;
        private LanvaTix.Models.Employee _employee;
        public LanvaTix.Models.Employee Employee
        {
            get
            {
                // A missing employee is replaced by a placeholder with Guid.Empty, so request
                // building can always read an id.
                if (_employee == null)
                    _employee = new Models.Employee { Name = "None", EmployeeId = Guid.Empty };
                return _employee;
            }
            set
            {
                if (value != _employee)
                    _employee = value;
            }
        }
        private string hostURL = "";
        private int hostPort = 0;
        /// <summary>
        /// Holds the message of the most recent failure; GetObjects clears it at the start of each
        /// call, as does ReadData before reading a payload.
        /// </summary>
        public string LastError = "";
        public string LastCommsStats = "";
        private bool networkConnectEventRegistered = false;
        public string SoftwareVersionSuffix = "NotSet";

        private object detailLock = new object();
        private string detailedStatus = "";

        //The Task variable DetailsEnabled Determines whether messages passed to DetailedStatus are actually displayed
        public bool ConnectAsync = false;
        /// <summary>
        /// Set only while GetObjects runs; BusyWith names the request type and the first parameter.
        /// </summary>
        public bool Busy = false;
        public string BusyWith = "";
        public Comms(string softwareVersion, string url, int port)
        {
            // Only an empty string is rejected; a null URL passes this check.
            if (url == String.Empty) throw new ArgumentException("Comms: blank URL is illegal.");
            if (port == 0) throw new ArgumentException("Comms: port 0 is illegal.");
            this.SoftwareVersionSuffix = softwareVersion;
            this.hostURL = url;
            this.hostPort = port;
        }
        public string HostURL
        {
            get { return hostURL; }
            set { if (value != hostURL) hostURL = value; }
        }
        public int HostPort
        {
            get {  return hostPort;}
            set {  hostPort = value;}
        }
        public bool NetworkIsAvailable
        {
            get
            {
                // The connectivity handler is subscribed lazily on the first read of this
                // property, so NetworkChanged fires only after something has asked for network
                // state.
                if (!networkConnectEventRegistered)
                {
                    Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
                    networkConnectEventRegistered = true;
                }
                List<ConnectionProfile> x = Connectivity.ConnectionProfiles.ToList();
                // True when any Ethernet, WiFi or Cellular profile is present; other profile
                // kinds, such as Bluetooth, do not count.
                bool connected = x.Contains(ConnectionProfile.Ethernet)
                               | x.Contains(ConnectionProfile.WiFi)
                               | x.Contains(ConnectionProfile.Cellular);
                return connected;
            }
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var assumedNetworkAccess = e.NetworkAccess;
            // The argument's NetworkAccess is not used; subscribers get the result recomputed from
            // the current connection profiles.
            if (NetworkChanged != null)
                NetworkChanged(NetworkIsAvailable);
        }
        public void DeregisterConnectEvent()
        {
            try
            {
                // The registered flag is left true, so a later NetworkIsAvailable read does not
                // subscribe again.
                if (networkConnectEventRegistered)
                    Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            }
            catch (Exception x) { }
        }
        public bool BlueToothIsAvailable
        {
            // Always reports true; no radio state is checked.
            get { return true;  }
        }

        /// <summary>
        /// Centralized routine for getting objects from server
        /// </summary>
        /// <param name="DTOType">The request type sent to the server</param>
        /// <param name="parms">A variable length list of string Parameters</param>
        /// <returns></returns>
        public async Task<Object> GetObject(string DTOType, List<string> parms, int timeout = 25000, object obj = null)
        {
            List<Object> x = await GetObjects(DTOType, parms, timeout, obj);
            // Yields the single response object only when exactly one came back; a failed call
            // (null list), an empty list or several objects all give null.
            return (x?.Count == 1 ? x[0] : null);
        }
        public string DetailedStatus
        {
            get
            {
                lock (detailLock)
                {
                    return this.detailedStatus;
                }
            }
            // Only real changes raise the event, through UpdateStatusMessage, so nothing is shown
            // when nothing is subscribed.
            set
            {
                // The comparison runs outside the lock, and the event is raised after the lock is
                // released, so handlers never run while it is held.
                if (detailedStatus != value)
                {
                    lock (detailLock)
                    {
                        detailedStatus = value;
                    }
                    if (DetailsEnabled)
                        UpdateStatusMessage("Deet:" + detailedStatus);
                }
            }
        }
        /// <summary>
        /// Returns the server's ResponseObjects, or null on any failure with the reason in
        /// LastError; a server ErrorMessage is also copied to LastError while its objects are still
        /// returned.
        /// </summary>
        public async Task<List<Object>> GetObjects(string DTOType, List<string> parms, int timeout = 25000, object obj = null)
        {
            LastError = "";

            // This throws before the try block, so it is the one failure that reaches the caller,
            // and Busy is not touched.
            if (!NetworkIsAvailable) { LastError = "No Net"; throw new Exception("No Network Connection");}

            // Reported through UpdateStatusMessage, so nothing is shown when nothing is subscribed.
            if (Busy)
                UpdateStatusMessage("Warning Busy with " + BusyWith);

            // Busy is only advisory: a second call proceeds alongside the first after the warning,
            // and each call's finally block clears it when that call ends.
            Busy = true;
            BusyWith = "DTO: " + DTOType + ":";
            if (parms.Count > 0)
                BusyWith += "Parms[0] " + parms[0];

            Stopwatch sw = Stopwatch.StartNew();
            long elapsedGetStream = 0;
            long elapsedSend = 0;
            long elapsedTurnAround = 0;
            long elapsedGetResponse = 0;
            NetworkStream stream = null;
            try
            {
                DetailedStatus = "Get Stream";
                // Connecting is capped at 3000 ms regardless of the timeout argument, which only
                // governs the wait for a reply.
                stream = GetStreamSync(this.hostURL, 3000);
                if (stream == null)
                    throw new Exception("Get Objects: Unable to Connect to " + hostURL + ".");
                elapsedGetStream = sw.ElapsedMilliseconds;
                sw.Restart();
                ClientDTO outboundDTO = new ClientDTO(this.Employee.EmployeeIdString, this.SoftwareVersionSuffix, DTOType, parms, obj);
                DetailedStatus = "Sending " + DTOType;
                bool sent = await SendDTO(stream, outboundDTO);
                if (!sent)
                    throw new Exception("Get Objects: Could not send " + outboundDTO.RequestType + ".");
                elapsedSend = sw.ElapsedMilliseconds;
                sw.Restart();

                elapsedTurnAround = 0;
                DetailedStatus = "Waiting for response";
                // The reply deadline starts after the request is sent. Each idle pass costs a
                // short spin plus a 100 ms sleep, so a 25000 ms timeout allows at most about 250
                // checks.
                DateTime timeoutat = DateTime.Now.AddMilliseconds(timeout);
                while (true)
                {
                    if (!DataAvailable2(stream))
                    {
                        System.Threading.Thread.Sleep(100);
                        if (DateTime.Now > timeoutat)
                        {
                            outboundDTO.TimedOut = true;
                            throw new Exception(String.Format("Timeout {0} ms", timeout));
                        }
                        continue;
                    }
                    // Turnaround is recorded only on the first readable pass, as the wait from the
                    // end of sending until data appears.
                    if (elapsedTurnAround == 0)
                    {
                        elapsedTurnAround = sw.ElapsedMilliseconds;
                        this.DetailedStatus = String.Format("Reading response {0}", elapsedTurnAround);
                    }
                    Object response = await ReadData(stream);
                    // Recv is the time spent reading after data appeared: if data shows up 300 ms
                    // after sending and ReadData returns at 420 ms, elapsedGetResponse is 120.
                    // Total adds GetStream, Send and Recv only, so that 300 ms wait is left out of
                    // it.
                    elapsedGetResponse = sw.ElapsedMilliseconds - elapsedTurnAround;
                    sw.Stop();
                    DetailedStatus = String.Format("Received response {0} ms", elapsedGetResponse);
                    LastCommsStats = string.Format("GetStream:{0} Send:{1} Recv:{2} Total:{3}",
                        elapsedGetStream, elapsedSend, elapsedGetResponse, elapsedGetStream + elapsedSend + elapsedGetResponse);

                    if (response == null)
                        throw new Exception("Null Data");
                    //We got either a DTO or a commandMessage (Format is Command;Parm1;Parm2)
                    if (response is ClientDTO)
                    {
                        ClientDTO inBoundDTO = (ClientDTO)response;
                        if (inBoundDTO.ErrorMessage != null)
                            LastError = inBoundDTO.ErrorMessage;
                        // Request IDs must match; a reply carrying a different request's ID is
                        // treated as a failure rather than returned.
                        if (inBoundDTO.ClientRequestID != outboundDTO.ClientRequestID)
                            throw new Exception(String.Format("Inbound DTO {0} {1} <> outbound {2} {3}",
                                inBoundDTO.RequestType, inBoundDTO.ClientRequestID, outboundDTO.RequestType, outboundDTO.ClientRequestID));
                        // RemoteVersion is refreshed from every successful reply.
                        RemoteVersion = inBoundDTO.SoftwareVersion;
                        return inBoundDTO.ResponseObjects;
                    }
                    if (response is CommandMessage)
                    {
                        // Command messages are not answers: after reporting one, the loop keeps
                        // waiting for the DTO reply under the same deadline.
                        CommandMessage c = (CommandMessage)response;
                        this.UpdateStatusMessage(string.Format("Command {0} #parms:{1} received", c.Command, c.Paramters?.Count));
                        continue;
                    }
                    throw new System.Exception("Returned object type is " + response.GetType().Name + "!");
                }
            }
            catch (Exception x)
            {
                // Every failure after the network check ends here, so the caller sees null and
                // reads LastError.
                LastError = x.Message;
            }
            finally
            {
                // Each call uses its own connection, disposed here whether the call succeeded or
                // not.
                stream?.Dispose();
                Busy = false;
                BusyWith = "";
            }
            return null;
        }
        public string RemoteVersion { get => remoteVersion; set => remoteVersion = value; }

        private async Task<bool> SendDTO(NetworkStream ns, ClientDTO dto)
        {
            try
            {
                if (ns == null) throw new ArgumentException("Network stream is null");
                byte[] buffer = DTO_Serializer.SerializeToByteArray(dto);
                // GetUpperBound(0) + 1 equals the byte count of the serialized payload.
                int buffersize = buffer.GetUpperBound(0) + 1;
                string paddedLength = buffersize.ToString().PadLeft(10, '0');
                // The 20-byte header is the tag padded to 10 characters and the length zero-padded
                // to 10 digits; a 1234-byte payload gives "xml:DTO   0000001234".
                string bufferLengthstr = "xml:DTO".PadRight(10) + paddedLength;
                byte[] assemblyLength = System.Text.Encoding.ASCII.GetBytes(bufferLengthstr);
                //Write length of transmission
                await ns.WriteAsync(assemblyLength, 0, assemblyLength.Length);
                //This is the actual transmission
                await ns.WriteAsync(buffer, 0, buffer.Length);
            }
            catch (Exception x)
            {
                // Any failure, including a null stream, is reported as status text and turned into
                // false, which GetObjects turns into an exception.
                this.UpdateStatusMessage("Err: " + x.Message);
                return false;
            }
            return true;
        }
        private string remoteVersion = "";

        public async Task<Object> ReadData(System.Net.Sockets.NetworkStream stream)
        {
            //Get the length of the read buffer
            string prefix = await GetString(stream, 10);
            // The tag is trimmed and lowercased, so "DTO" with trailing spaces and "dto" are
            // treated alike.
            prefix = prefix.Trim().ToLower();
            // A length that does not parse comes back as 0 from GetInteger, giving an empty
            // payload.
            int size = await GetInteger(stream, 10);

            DetailedStatus = String.Format("Receiving {0} bytes {1}", size, prefix);
            LastError = "";
            byte[] readBuffer;
            
            // The payload gets 30000 ms in total, separate from the GetObjects reply timeout.
            readBuffer = await GetData(stream, size, 30000);
            if (readBuffer.Length != size)
            {
                DetailedStatus = "Read Incomplete Error";
                throw new Exception("ReadData error: Object Size is " + size.ToString() + " but only got " + readBuffer.Length.ToString());
            }
            // The tag is checked only after the payload is read, so the whole frame has been
            // consumed before an unknown tag is rejected.
            if (!prefix.Equals("dto", StringComparison.OrdinalIgnoreCase) &&
                !prefix.Equals("command", StringComparison.OrdinalIgnoreCase) )
                throw new Exception("ReadData error: Unrecognized prefix:" + prefix);
            string debugString = "";
            byte[] readBuffer2 = null;
            try
            {
                debugString = Encoding.Default.GetString(readBuffer);
                readBuffer2 = readBuffer;
                // Renames a type name in the serialized text before deserializing. The replacement
                // is re-encoded with the same encoding used to decode it.
                if (debugString.Contains("ItemslsPlus"))
                {
                    debugString = debugString.Replace("ItemslsPlus", "Itemsls");
                    readBuffer2 = Encoding.Default.GetBytes(debugString);
                }
                Object obj =  DTO_Serializer.Deserialize(readBuffer2);
                return obj;
            }
            catch (Exception x)
            {
                // The wrapped message keeps the tag and the received byte count alongside the
                // serializer's message, and GetObjects stores it in LastError.
                throw new Exception(String.Format("Cannot deserialize {0} data. {1} chars.{2}", prefix, readBuffer.Length, x.Message));
            }
        }
        /// <summary>
        /// Waits TimeoutMilliseconds for Stream to become available to read
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="timeoutMilliseconds"></param>
        /// <returns>true if data is available, false if timeout occurs</returns>
        public bool DataAvailable(System.Net.Sockets.NetworkStream stream, int timeoutMilliseconds)
        {
            // Polls every 100 ms; the deadline is checked only after a sleep, so a timeout of 0
            // still waits one 100 ms pass before returning false.
            DateTime timeoutTime = DateTime.Now.AddMilliseconds(timeoutMilliseconds);
            while (!stream.DataAvailable)
            {
                System.Threading.Thread.Sleep(100);
                if (DateTime.Now > timeoutTime)
                    return false;
            }
            return true;
        }
        public bool DataAvailable2(System.Net.Sockets.NetworkStream stream)
        {
            // A brief busy-wait of up to 100 SpinOnce calls with no sleep of its own; callers that
            // loop on it supply their own delay and deadline, as GetObjects does.
            System.Threading.SpinWait w = new System.Threading.SpinWait();
            while (!stream.DataAvailable && w.Count < 100)
                w.SpinOnce();
            return stream.DataAvailable;
        }

        public async Task<byte[]> GetData(System.Net.Sockets.NetworkStream stream, int objectsize, int timeoutMilliseconds)
        {
            if (objectsize < 0)
                throw new ArgumentOutOfRangeException(nameof(objectsize));
            var received = new System.IO.MemoryStream();
            // The chunk is capped at 81920 bytes; a size of 0 makes an empty chunk, the loop never
            // runs and an empty array is returned.
            var chunk = new byte[Math.Min(objectsize, 81920)];
            int pointer = 0;
            // The deadline covers the whole transfer from this point and is not extended as bytes
            // arrive; it is checked only on passes where no data is waiting.
            DateTime timeoutTime = DateTime.Now.AddMilliseconds(timeoutMilliseconds);
            int bytesRead = 0;
            while (pointer < objectsize)
            {
                if (stream.DataAvailable)
                {
                    //Buffer grows only as data actually arrives, up to objectsize
                    while (stream.DataAvailable && pointer < objectsize)
                    {
                        // Each read is capped at the bytes still owed, so exactly objectsize bytes
                        // are collected and any bytes of the next frame stay in the stream.
                        bytesRead = await stream.ReadAsync(chunk, 0, Math.Min(chunk.Length, objectsize - pointer));
                        if (bytesRead <= 0)
                            break;
                        received.Write(chunk, 0, bytesRead);
                        pointer += bytesRead;
                    }
                    if (pointer < objectsize)
                    {
                        this.DetailedStatus = String.Format("{0}/{1}", pointer, objectsize);
                        //May not want to send progress back on really small messages
                        if (objectsize > 1000)
                            this.ProgressPercent?.Invoke(pointer * 100 / objectsize);
                    }
                }
                else
                {
                    if (DateTime.Now > timeoutTime)
                    {
                        this.DetailedStatus = String.Format("Timeout {0}", timeoutMilliseconds);
                        this.ProgressPercent?.Invoke(0);
                        throw new Exception(this.DetailedStatus);
                    }
                }
                // The 200 ms sleep runs on every pass, including the one that completes the read,
                // so any call with objectsize above 0 takes at least 200 ms.
                System.Threading.Thread.Sleep(200);
            }
            this.DetailedStatus = String.Format("Recv'd {0}", objectsize);
            // Progress is reset to 0 both on success and on timeout.
            this.ProgressPercent?.Invoke(0);
            return received.ToArray();
        }
        public async Task<int> GetInteger(NetworkStream stream, int buffersize)
        {
            int length = 0;
            // Header fields get 2500 ms each. GetData returns exactly buffersize bytes or throws,
            // so decoding buffersize bytes stays in range.
            byte[] buffer = await GetData(stream, buffersize, 2500);
            string assemblySizeString = Encoding.ASCII.GetString(buffer, 0, buffersize).Trim();
            try
            {
                length = Int32.Parse(assemblySizeString);
            }
            catch (Exception x)
            {
                // A parse failure is kept in LastError and reported as length 0 rather than
                // thrown.
                LastError = x.Message;
                return 0;
            }
            return length;
        }
        public async Task<string> GetString(System.Net.Sockets.NetworkStream stream, int buffersize)
        {
            byte[] buffer = await GetData(stream, buffersize, 2500);
            return System.Text.Encoding.ASCII.GetString(buffer, 0, buffersize).Trim();
        }

        public int IPAddressCount()
        {
            int retval = 0;
            try
            {
                string url = this.hostURL;
                IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(url);
                retval = hostEntry.AddressList.ToList().Count;
            }
            catch (Exception x)
            {
                this.LastError = x.Message;
                // -1 marks a DNS failure, with the message in LastError; otherwise the result is
                // the count of resolved addresses.
                return -1;
            }
            return retval;
        }
        /// <summary>
        /// Establishes a TCP connection and returns a networkstream
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private async Task<NetworkStream> GetStream(string url)
        {
            try
            {
                TcpClient client = new TcpClient();

                // Resolves on every call, bypassing the HostEntry cache, and ConnectAsync tries
                // the resolved addresses in turn on hostPort.
                IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(url);
                if (hostEntry.AddressList == null)
                    throw new Exception("Null address list for " + url);
                if (hostEntry.AddressList.Count() == 0)
                    throw new Exception("No addresses in list for " + url);
                await client.ConnectAsync(hostEntry.AddressList, this.hostPort);

                if (client.Connected)
                    return client.GetStream();
            }
            catch (Exception x)
            {
                // Any failure is reported as status text and yields null instead of an exception.
                this.UpdateStatusMessage("GetStream Err: " + x.Message);
            }
            return null;
        }
        private IPHostEntry hostEntry = null;
        private IPHostEntry HostEntry
        {
            get
            {
                // Resolved on first use and cached until URL changes; a failed lookup throws to
                // the caller and leaves the cache empty.
                if (hostEntry == null && url != null)
                    hostEntry = System.Net.Dns.GetHostEntry(url);
                return hostEntry;
            }
            set
            {
                hostEntry = value;
            }
        }
        private string url = null;
        public string URL
        {
            get { return url; }
            set
            {
                if (url != value)
                {
                    url = value;
                    // Clearing the cache forces a fresh DNS lookup for the new host on the next
                    // HostEntry read.
                    HostEntry = null;
                }
            }
        }

        private NetworkStream GetStreamSync(string url, int timeoutMs)
        {
            try
            {
                // Setting URL first means the cached addresses are reused while the host stays the
                // same.
                this.URL = url;
                TcpClient client = new TcpClient();
                Task t = client.ConnectAsync(this.HostEntry.AddressList, hostPort);
                try
                {
                    // Wait returns false on timeout without throwing, so a slow connect falls
                    // through to the Connected check and gives null while the attempt may still be
                    // pending; a refused or failed connect surfaces as an AggregateException.
                    t.Wait(timeoutMs);
                }
                catch (AggregateException x)
                {
                    this.UpdateStatusMessage("Aggregate Exception " +  x.Message);
                    foreach (Exception e in x.InnerExceptions)
                    {
                        this.UpdateStatusMessage("Inner Exception " + e.Message);
                    }
                }
                catch (Exception x)
                {
                    this.UpdateStatusMessage("Exception " + x.Message);
                    if (x.InnerException != null)
                        this.UpdateStatusMessage("Inner Exception " + x.InnerException.Message);
                }
                // Only a completed connection yields a stream; every other path returns null,
                // which GetObjects turns into an unable-to-connect error.
                if (client.Connected)
                    return client.GetStream();
            }
            catch (Exception x)
            {
                this.UpdateStatusMessage("GetStream Err: " + x.Message);
            }
            return null;
        }
        private void UpdateStatusMessage(string message)
        {
            try
            {
                // Exceptions from subscribers are swallowed, so status reporting never interrupts
                // a transfer.
                if (this.UpdateStatus != null)
                    this.UpdateStatus(message);
            }
            catch (Exception x)
            {
                /*Could be a cancel exception when app is shutting down*/
            }
        }
        }
}
