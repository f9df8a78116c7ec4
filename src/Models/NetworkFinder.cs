/*
 * Scans a range of numbered addresses for a host that answers a "GetServerIP" request, and checks
 * or suggests a known server address. StartSearch splits the range among Pinger objects, attaches
 * its handlers to their events and runs each Search in turn. A responding address goes to
 * HandleNewDevice, which queries it through ServerDevice and, when the reported server confirms
 * the same address and machine name, raises Complete with that address and calls Stop. The shared
 * stop flag makes later results be ignored, and when the last pinger removes itself without a
 * stop, Complete fires with an empty string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanvaTix.Data;
using Xamarin.Essentials;

namespace LanvaTix.Models
{
	public class NetworkFinder
	{
		public delegate void CompleteHandler(string address);
		public event CompleteHandler Complete;

		public delegate void UpdatePercentEventHandler(int percentage);
		public event UpdatePercentEventHandler UpdatePercent;    
		
		public delegate void UpdateStatusEventHandler(string message);
		public event UpdateStatusEventHandler UpdateStatus;

		private object _pingerLock = new object();
		private List<Pinger> _pingers;

		private bool searchInProgress;

		/// <summary>
		/// Port used by HandleNewDevice for each responding address; StartSearch replaces the
		/// default 4096 with its own port argument.
		/// </summary>
		private int port = 4096;

		private int pingCount = 0;

		private object percLock = new object();
		/// <summary>
		/// Last percentage reported, so UpdatePercent fires only when the whole-number value
		/// changes.
		/// </summary>
		private int lastPercent;

		private object commsLock = new object();
		/// <summary>
		/// Set by Stop and cleared by StartSearch; while set, ping counts and found devices are
		/// ignored and RemovePinger raises no Complete.
		/// </summary>
		private bool stop;

		private List<LanDevice> lanDevices;
		private object deviceLock = new object();

		private string _softwareVersion = "0.0";
		public NetworkFinder(string softwareVersion)
		{
			_softwareVersion = softwareVersion;
		}

		public async Task<bool> ServerAddressIsGood(string address, int port)
		{
			if (address == null) throw new ArgumentNullException("address");
			if (address == string.Empty) throw new ArgumentOutOfRangeException("address");
			if (address.Equals("Setup", StringComparison.CurrentCultureIgnoreCase)) throw new ArgumentException("Host=Setup");

			// Get an esitiamte of the address and the canonical machine name
			LanDevice potentialServerDevice = new LanDevice(address, address, port, 0);

			// The given address fills both Address and MachineName, so the check passes if the
			// reply reports either that same address or a machine name equal to it,
			// case-insensitively.
			LanDevice serverDevice = await ServerDevice(potentialServerDevice);
			if (serverDevice == null) return false;

			// Address match
			return potentialServerDevice.Address.Equals(serverDevice.Address, StringComparison.CurrentCultureIgnoreCase) |
				potentialServerDevice.MachineName.Equals(serverDevice.MachineName, StringComparison.CurrentCultureIgnoreCase);
		}

		public async Task<string> SuggestedServerURL(string address, int port)
		{
			// Get an esitiamte of the address and the canonical machine name
			LanDevice potentialServerDevice = new LanDevice(address, address, port, 0);

			LanDevice serverDevice = await ServerDevice(potentialServerDevice);
			if (serverDevice == null) return "";

			// On UWP the machine name is returned, elsewhere the address; an empty string means no
			// usable reply.
			if (DeviceInfo.Platform == DevicePlatform.UWP)
				return serverDevice.MachineName;
			else
				return serverDevice.Address;
		}

		public async Task<bool> StartSearch(int startAddress, int endAddress, int addressesPerPinger, int port, int eachPingTimeoutms)
		{
			// Make the object re-entrant
			if (searchInProgress) return false;

			// A second call while a search runs returns false at once; the flag is cleared in
			// finally whether the search ends normally or by an exception.
			searchInProgress = true;
			this.stop = false;

			try
			{
				this.port = port;
				lanDevices = new List<LanDevice>();

				this._pingers = new List<Pinger>();
				int nextStartAddress = startAddress;
				while (nextStartAddress <= endAddress)
				{
					// Each chunk spans addressesPerPinger + 1 addresses, clipped to endAddress:
					// start 1, end 254 and 50 per pinger give 1-51, 52-102, 103-153, 154-204 and
					// 205-254.
					int nextEndAddress = nextStartAddress + addressesPerPinger;
					if (nextEndAddress > endAddress) nextEndAddress = endAddress;
					
					Pinger pinger = new Pinger(nextStartAddress, nextEndAddress, eachPingTimeoutms);
					pinger.UpdateStatus        +=   new  Pinger.UpdateStatusEventHandler(this.UpdatePingStatusMessage);
					pinger.UpdatePingCount     +=   new  Pinger.UpdatePingCountEventHandler(this.UpdatePingCount);
					pinger.DeviceFound         +=   new  Pinger.DeviceFoundEventHandler(this.HandleNewDevice);
					pinger.Complete            +=   new  Pinger.CompleteEventHandler(this.RemovePinger);

					lock (_pingerLock)
					{
						this._pingers.Add(pinger);
					}

					nextStartAddress = nextEndAddress + 1;
				}

				// A finished pinger removes itself from _pingers (RemovePinger), so a copy is walked.
				foreach (var nextPinger in _pingers.ToArray())
				{
					// Pingers run one after another, each awaited before the next starts; the
					// method returns true once all finish and false if any step throws.
					await nextPinger.Search();
				}
				
				return true;
			}
			catch (Exception) { }
			finally
			{
				searchInProgress = false;
			}

			return false;
		}
		
		private void UpdatePingCount(Pinger pinger)
		{
			try
			{
				if (this.stop) return;
				
				pingCount++;
				
				// The percentage assumes 255 pings in all: 3 pings give 300/255 = 1, 128 give 50
				// and 255 give 100.
				int percentage = pingCount * 100 / 255;
                if (percentage != lastPercent)
                {
                    lock (percLock)
                    {
	                    this.lastPercent = percentage;
	                    UpdatePercent?.Invoke(percentage);
                    }
                }
                
			}
			catch (Exception e)
			{ 
				UpdateStatusMessage("Error:" + e.Message);
			}
		}

		public bool CancelQuery;
		public void Stop()
		{
			// A second call does nothing; setting StopPing asks each pinger to end, and exceptions
			// while walking the list are swallowed.
			if (this.stop) return;
			
			this.stop = true;
			
			// --- Stop all pingers
			try
			{
				foreach (var nextPinger in this._pingers)
				{
					nextPinger.StopPing = true;
				}
			}
			catch (Exception) { }
		}
		
		public void RemovePinger(Pinger pinger)
		{
			// --- Sync & Remove Pinger
			lock (_pingerLock)
			{
				// Runs through each pinger's Complete event; under _pingerLock it stops the
				// pinger, detaches the four handlers StartSearch attached and drops it from the
				// list.
				pinger.StopPing = true;
				
				pinger.UpdateStatus    -= new Pinger.UpdateStatusEventHandler(this.UpdatePingStatusMessage);
				pinger.UpdatePingCount -= new Pinger.UpdatePingCountEventHandler(this.UpdatePingCount);
				pinger.DeviceFound     -= new Pinger.DeviceFoundEventHandler(this.HandleNewDevice);
				pinger.Complete        -= new Pinger.CompleteEventHandler(this.RemovePinger);
				
				// Once the last pinger is gone, Complete fires with an empty string, meaning no
				// server was found, unless Stop was called.
				this._pingers.Remove(pinger);
			}

			// --- Notify
			if (this._pingers.Count == 0 && !this.stop) Complete?.Invoke("");
		}

		public List<LanDevice> LanDevices => lanDevices;

		public  async void AddDeviceToList(Pinger pinger, LanDevice newDevice)
		{
			// --- Check if we are in the process of ending
			lock (commsLock)
			{
	            // The stop check is made under commsLock and the list is changed under deviceLock.
	            if (stop) return;
	        }
			
            try
            {
	            lock (deviceLock)
	            {
		            lanDevices.Add(newDevice);
	            }
	            return;
            }
            catch (Exception)
            { }
		}		
		
		public async void HandleNewDevice(Pinger pinger, string address)
		{
			try
			{
				// The first query asks the responding address which server address it reports; a
				// result arriving after Stop is dropped.
				LanDevice initLanDevice = new LanDevice("", address, port, 0);

                // a device responded to an IP - try and find out if it's a server host
                LanDevice potentialServerDevice = await ServerDevice(initLanDevice);

                if (this.stop) { this.UpdateStatus("Ignore Found Device " + address + ". Stop flag was set."); return; }

				// The second query goes to the reported address itself; only when that reply gives
				// back the same address and machine name is the server confirmed, Complete raised
				// and all pingers stopped.
				if (potentialServerDevice != null)
				{
	                // Get an esitiamte of the address and the canonical machine name
	                LanDevice serverDevice = await ServerDevice(potentialServerDevice);

	                if (this.stop) { this.UpdateStatus("Ignore Potential Server " + serverDevice.Address + ". Stop flag = true."); return;}

	                // Address and machine name match
	                if (serverDevice != null && 
	                    serverDevice.Address.Equals(potentialServerDevice.Address, StringComparison.CurrentCultureIgnoreCase) &&
	                    serverDevice.MachineName.Equals(potentialServerDevice.MachineName, StringComparison.CurrentCultureIgnoreCase))
	                {
		                // Signal the found server address
		    			Complete?.Invoke(serverDevice.Address);
		                Stop();
	                }
				}
			}
			catch (Exception) {}
		}
		
		public async Task<LanDevice> ServerDevice(List<LanDevice> devices)
		{
			// CancelQuery is cleared here, so setting it from elsewhere during the loop makes this
			// return null after the current query; otherwise the first device that reports a
			// server wins.
			CancelQuery = false;
			foreach (var nextDevice in devices)
			{
				LanDevice potentialServerDevice = await ServerDevice(nextDevice);

				if (CancelQuery) return null;

				// Found one
				if (potentialServerDevice != null) return potentialServerDevice;
			}

			return null;
		}
		
		/// <summary>
		/// If the device is not a server host - returns null. Asks the host for its
		/// server address and returns it as a LanDevice structure
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public async Task<LanDevice> ServerDevice(LanDevice device)
		{
			UpdateStatusMessage(string.Format("Querying {0}:{1}", device.Address, device.Port));
			try
			{
				Comms comms = new Comms("", device.Address, device.Port);
				// Any exception, including a reply that is not a string, is reported through
				// UpdateStatus and gives null.
				object o = await comms.GetObject("GetServerIP", new List<string>(), 6000, null);		

				string ipAddress = (string) o;
				
				if (ipAddress != null && ipAddress != string.Empty)
				{
					// ^ is used as divider in newer versions
					// old versions only return an IP address
					LanDevice newLanDevice = new LanDevice();
					// A reply "X^Y^4096" gives Address X, MachineName Y, Port 4096 and IsCPC; a
					// reply without ^ sets only Address, with IsOldCPC.
					if (ipAddress.Contains("^"))
					{
						newLanDevice.Address     = ipAddress.Split('^')[0];
						newLanDevice.MachineName = ipAddress.Split('^')[1];
						newLanDevice.Port        = int.Parse(ipAddress.Split('^')[2]);
						newLanDevice.IsCPC       = true;
					}
					else
					{
						newLanDevice.Address = ipAddress; 
						newLanDevice.Comment = "Update Server CPConnect";
						newLanDevice.IsOldCPC = true;
					}

					// An empty address part, as in "^Y^4096", makes the result null.
					if (newLanDevice.Address != string.Empty)
					{
						UpdateStatusMessage("Received " + newLanDevice.Address + " from:" +device.Address);
						return newLanDevice;
					}
				}
				
				return null;
			}
			catch (Exception e)
			{
				UpdateStatusMessage("Error:" + e.Message);			
				return null;
			}
		}
		
		/// <summary>
		/// Status messages from pingers are not passed on to UpdateStatus.
		/// </summary>
		private void UpdatePingStatusMessage(Pinger pinger, string message)
		{
		}

		private void UpdateStatusMessage(string message)
		{
			UpdateStatus?.Invoke(message);
		}
		
	}
}
