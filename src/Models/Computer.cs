/*
 * Records a networked computer's name, register, IP address, last contact time and point-of-sale
 * state, and splits its dotted address into parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace LanvaTix.Models
{
    [Serializable]
    class Computer
    {
        public string MachineName { get; set; }
        public string RegisterID { get; set; }
        public string IPAddress { get; set; }
        public DateTime LastCommTime { get; set; }
        public bool POSOpen { get; set; }
        public int TransNumber { get; set; }

        /// <summary>
        /// Returns the first three parts joined with dots, so "a.b.c.d" gives "a.b.c"; an address
        /// that does not split into four parts gives an empty string.
        /// </summary>
        public string SubNet()
        {
            var parts = IPParts();
            if (parts.Count == 4)
            {
                return parts[0] + "." + parts[1] + "." + parts[2];
            }
            return "";
        }
        /// <summary>
        /// Returns only the last part, "d" for "a.b.c.d", or an empty string when the address does
        /// not split into four parts.
        /// </summary>
        public string IPEnding()
        {
            var parts = IPParts();
            if (parts.Count == 4)
            {
                return parts[3];
            }
            return "";
        }
        /// <summary>
        /// A null or empty address, or any address that does not split into exactly four
        /// dot-separated pieces, yields an empty list; the pieces are not checked to be numbers.
        /// </summary>
        public List<string> IPParts()
        {
            if (IPAddress?.Length > 0)
            {
                var p = IPAddress.Split('.').ToList();
                if (p.Count == 4)
                {
                    return p;
                }
            }
            return new List<string>();
        }
    }
}
