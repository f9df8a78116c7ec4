/*
 * Scans a range of host numbers on the local IPv4 /24 network, sending one ICMP ping at a time and
 * reporting results through events. Search resets the current address and sends the first ping.
 * Each completion callback raises DeviceFound on a successful reply, then sends the next ping,
 * until EndAddress is reached or StopPing is set, and then raises Complete. The network prefix
 * comes from this host's first IPv4 address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;


namespace LanvaTix.Models
{

    public class Pinger
    {

        private int timeoutms = 5000;

        private int _startAddress;
        private int _endAddress;
        private int _currentAddress;

        public bool StopPing = false;

        public delegate void UpdateStatusEventHandler(Pinger sender, string message);
        public event UpdateStatusEventHandler UpdateStatus;
        public delegate void UpdatePingCountEventHandler(Pinger pinger);
        public event UpdatePingCountEventHandler UpdatePingCount;
        public delegate void DeviceFoundEventHandler(Pinger sender, string address);
        public event DeviceFoundEventHandler DeviceFound;
        public delegate void CompleteEventHandler(Pinger sender);
        public event CompleteEventHandler Complete;

        public Pinger(int startAddress, int endAddress, int timeoutms)
        {
            this.timeoutms = timeoutms;
            _startAddress = startAddress;
            _endAddress = endAddress;

            // Only the upper bound is clamped; a start below 1 is left for Ping to reject.
            if (_endAddress > 255)
            {
                _endAddress = 255;
            }
        }

        public int StartAddress { get { return _startAddress; } }
        public int EndAddress { get { return _endAddress; } }
        public int CurrentAddress { get { return _currentAddress; } }

        public string LocalIP()
        {
            string HostName = Dns.GetHostName();

            IPHostEntry HostEntry = Dns.GetHostEntry(HostName);

            List<String> AdrList = new List<string>();
            // Keeps only IPv4 addresses; when there are none, a status event is raised and the
            // loopback address is used.
            foreach (IPAddress Address in HostEntry.AddressList.Where(w => w.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork))
            {
                if (Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    AdrList.Add(Address.ToString());
                }
            }

            if (AdrList.Count == 0)
            {
                UpdateStatus?.Invoke(this, "NO LOCAL IP! Subbing in 127.0.0.1");
                AdrList.Add("127.0.0.1");

            }

            int Count = AdrList.Count;

            return AdrList[0];
        }

        public string FirstThree()
        {
            // For an address a.b.c.d this returns "a.b.c", and anything that doesn't split into
            // four parts gives "0.0.0". LocalIP is resolved again on every call.
            List<string> split = LocalIP().Split('.').ToList();    //this will retrieve the ip address

            if (split.Count == 4)
            {
                return split[0] + "." + split[1] + "." + split[2];
            }

            return "0.0.0";
        }

        //---------------- PING ---------------------
       
        private Ping pingSender = new Ping();
        



        /// <summary>
        /// Must run before the first Ping: it replaces the Ping object, attaches the completion
        /// callback and restarts the scan at StartAddress.
        /// </summary>
        private void InitPinger()
        {

            pingSender = new Ping();
            pingSender.PingCompleted += new PingCompletedEventHandler(PingCompletedCallback);

            _currentAddress = _startAddress;

        }

        /// <summary>
        /// Returns true as soon as the first request is sent, not when the scan ends; the Complete
        /// event signals the end.
        /// </summary>
        public async Task<bool> Search()
        {
            try
            {
                InitPinger();
                Ping();
                return true;
            }
            catch (Exception)
            {
                Complete?.Invoke(this);
                return false;
            }
        }

        async private void Ping()
        {

            try
            {
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = Encoding.ASCII.GetBytes(data);

                string ip = FirstThree();

                // Out-of-range host numbers throw into the local catch below, so no request is
                // sent for them, but UpdatePingCount still fires.
                if (_currentAddress < 1)
                {
                    throw new Exception(string.Format("Cannot ping IP {0}.{1}. Last element is below 1.", ip, _currentAddress));
                }
                if (_currentAddress > 255)
                {
                    throw new Exception(string.Format("Cannot ping IP {0}.{1}. Last element is > 255.", ip, _currentAddress));
                }

                // Sends a 32-byte ASCII payload with TTL 64 and don't-fragment set, waiting up to
                // timeoutms for a reply.
                pingSender.SendAsync(string.Format("{0}.{1}", ip, _currentAddress), timeoutms, buffer, new PingOptions(64, true), null);



            }
            catch (Exception)
            {
            }

            UpdatePingCount?.Invoke(this);
        }

        private void PingCompletedCallback(object sender, PingCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                PingReply reply = e.Reply;
                IPAddress address = reply.Address;
                long time = reply.RoundtripTime;

                if (reply.Status == IPStatus.Success)
                {
                    DeviceFound?.Invoke(this, address.ToString());
                }
            }

            // StopPing is checked only after a reply arrives, so the request already in flight
            // finishes first.
            if (StopPing)
            {
                Complete?.Invoke(this);

                return;
            }

            //loop thru addresses
            _currentAddress++;

            // The end address itself is never pinged: start 1 and end 5 pings 1 through 4, and an
            // end clamped to 255 stops at 254.
            if (_currentAddress < _endAddress)
            {
                Ping();
            }

            else
            {
                Complete?.Invoke(this);
            }

        }
    }
}
