/*
 * Stores one barcode value linked to an inventory item as a SQLite row, and can return a
 * six-character slice of it. The constructors trim both the item number and the barcode text
 * before storing them.
 */
using System;
using Xamarin.Forms;

using System.Security.Cryptography;


namespace LanvaTix.Models
{
    [Serializable]
    public class Barcode
    {

        private string data;
        private string runtimeStatus;



        /// <summary>
        /// ID is an auto-incremented primary key, and Data and ItemNumber are indexed for lookups.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public Int32 ID { get; set; }

        [SQLite.Indexed]
        public string Data
        {
            get
            {
                return data;
            }
            set
            {
                // Assigns only when the value differs; nothing else happens on assignment.
                if (value != data)
                {
                    data = value;
                }
            }
        }

        [SQLite.Indexed]
        public string ItemNumber { get; set; }

        public Guid InventoryItemPlusID { get; set; }

        public string Catalog { get; set; }

        public string Category { get; set; }

        public string CodeType { get; set; }

        public string RunTimeStatus
        {
            get { return this.runtimeStatus; }
            set { this.runtimeStatus = value; }
        }

        public Barcode()
        {
        }

        public Barcode(InventoryItemPlus item, string newBarcode, string newCodeType)
        {
            // A null item, item number or barcode throws here when Trim is called.
            this.ItemNumber = item.ItemNumber.Trim();
            this.CodeType = newCodeType;
            this.InventoryItemPlusID = item.InventoryItemPlusId;
            this.Data = newBarcode.Trim();
        }

        public Barcode(string itemNumber, string newBarcode, string newCodeType)
        {
            this.ItemNumber = itemNumber.Trim();
            this.CodeType = newCodeType;
            this.Data = newBarcode.Trim();
        }

        public string Last6()
        {
            if (this.Data != null)
            {
                if (this.Data.Length <= 6)
                {
                    return this.Data;
                }
                // Returns the six characters before the last one: "123456789" has length 9, so
                // Substring(2, 6) gives "345678". Values of six or fewer characters come back
                // whole, and null Data gives "".
                return this.Data.Substring(this.Data.Length - 7, 6);
            }
            return "";
        }





    }
}
