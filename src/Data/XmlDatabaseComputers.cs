/*
 * Keeps a list of Computer records in memory and saves it as XML in RecentServers.xml, a path
 * relative to the process working directory. The list is loaded lazily on the first call to
 * RecentServers(), and every lookup and change goes through that call, so callers need no setup
 * step. Adds and removes take dbLock, change the shared list and rewrite the whole file before
 * they return; lookups read the list without locking.
 */
using LanvaTix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;


namespace LanvaTix.Data
{
    internal class XmlDatabaseComputers
    {
        /// <summary>
        /// Null until Load runs; after that it is never null, because Load assigns either the
        /// deserialized list or an empty one.
        /// </summary>
        List<Computer> recentServers = null;
        private string recentServersFilename = "RecentServers.xml";
        public List<Computer> RecentServers()
        {
            if (recentServers == null)
            {
                Load();
            }

            return recentServers;
        }

        public bool IPisInList(string IP)
        {
            // Matches IP exactly and case-sensitively, unlike the machine-name and register-ID
            // lookups.
            return RecentServers().Any(a => a.IPAddress.Equals(IP));
        }

        public Computer ComputerByMachineName(string name)
        {
            return RecentServers().FirstOrDefault(f => f.MachineName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public Computer ComputerByRegisterID(string regID)
        {
            return RecentServers().FirstOrDefault(f => f.RegisterID.Equals(regID, StringComparison.OrdinalIgnoreCase));
        }

        private Object dbLock = new Object();
        public bool AddComputer(Computer comp)
        {
            lock (dbLock)
            {
                // Machine names act as the unique key and are compared ignoring case, so adding
                // "PC1" when "pc1" is stored returns false and writes nothing. This lookup also
                // triggers the lazy load, so recentServers is set before the Add.
                if (ComputerByMachineName(comp.MachineName) == null)
                {
                    recentServers.Add(comp);
                    this.Save();
                    return true;
                }
                return false;
            }

        }

        public bool RemoveComputer(string machineName)
        {
            lock (dbLock)
            {
                Computer computer = ComputerByMachineName(machineName);
                if (computer != null)
                {
                    recentServers.Remove(computer);
                    this.Save();
                    return true;
                }
                else
                {
                    return false;
                }
            }

        }

        void Save()
        {
            lock (dbLock)
            {
                // FileMode.Create truncates an existing file, so each save replaces the whole
                // stored list.
                using (var fileStream = new System.IO.FileStream(recentServersFilename, System.IO.FileMode.Create))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(List<Computer>));
                    ser.Serialize(fileStream, recentServers);
                }
            }
        }

        void Load()
        {
            lock (dbLock)
            {
                // A missing file gives an empty list, and the first successful AddComputer then
                // creates the file.
                if (System.IO.File.Exists(recentServersFilename))
                {
                    using (var fileStream = new System.IO.FileStream(recentServersFilename, System.IO.FileMode.Open))
                    using (XmlReader reader = XmlReader.Create(fileStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(List<Computer>));
                        recentServers = (List<Computer>)ser.Deserialize(reader);
                    }
                }
                else
                {
                    recentServers = new List<Computer>();
                }
            }
        }
    }
}
