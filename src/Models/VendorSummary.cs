/*
 * Serializable SQLite row for a vendor, keyed by an auto-incremented _id column, with text guid,
 * id and name.
 */
using System;
using SQLite;

namespace LanvaTix.Models
{
    [Serializable]
    public class VendorSummary
    {
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int SQLVendorID { get; set; }
        public string VendorGuid { get; set; }
        public string VendorID { get; set; }
        public string VendorName { get; set; }
        public VendorSummary() { }

        /// <summary>
        /// The key is left at zero so the database assigns it on insert.
        /// </summary>
        public VendorSummary(string guid, string id, string name)
        {
            this.VendorGuid = guid;
            this.VendorID = id;
            this.VendorName = name;
        }


        /// <summary>
        /// Name "Supply" and id "V12" give "Supply, V12".
        /// </summary>
        public override string ToString()
        {
            return VendorName + ", " + VendorID;
        }
    }
}
