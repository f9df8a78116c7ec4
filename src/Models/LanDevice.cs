/*
 * Describes one device found on the network: its name, address, port, role flags, ping time and a
 * comment.
 */
using System.Net.NetworkInformation;

namespace LanvaTix.Models
{
    public class LanDevice
    {
        
        public string MachineName { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
       
        public bool IsCPC { get; set; }
        public bool IsOldCPC { get; set; }
        public bool IsServer { get; set; }
        public long PingTime { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Sets the identifying values and the ping time, and leaves the role flags false and
        /// Comment null.
        /// </summary>
        public LanDevice(string machine, string ip, int port, long ping)
        {
            MachineName = machine;
            Address = ip;
            Port = port;
            PingTime = ping;
        }

        public LanDevice()
        {
        }
    }
}
