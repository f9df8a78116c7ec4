/*
 * Records one mobile scanning session for a group in a sqlite-net table, with an auto-numbered ID
 * and an indexed GroupID for lookups.
 */
using SQLite;
using System;

namespace LanvaTix.Models
{
    public class PalmSession
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        [Indexed]
        public string GroupID { get; set; }
        public string VendorGuid { get; set; }
        public int PalmID { get; set; }
        public DateTime TimeStamp { get; set; }
        public int ItemsScanned { get; set; }
        public int ItemsCount { get; set; }
        public string EmployeeName { get; set; }
        /// <summary>
        /// Read-only display text, e.g. count 40 and scanned 12 give "Items:40 Scanned:12".
        /// </summary>
        public string ItemsLabel { get { return String.Format("Items:{0} Scanned:{1}", ItemsCount, ItemsScanned); } }
        public string Label { get { 
                return String.Format("Group ID:{0} Mobile Session:{1}", GroupID, PalmID); } }
    }
}
