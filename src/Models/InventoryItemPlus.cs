/*
 * Extends the stored inventory item with display labels, promotion pricing, combined date-time
 * views and change flags. The SQLite attributes set the table's primary key and index and leave
 * some members out of the table. XmlIgnore leaves members out of XML serialization. Each
 * Last*DateTime property splits a DateTime into a date field and a whole-second time-of-day field,
 * and joins them again on read. CostsSemiColon packs the three cost fields into one
 * semicolon-separated string and parses them back.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LanvaTix.Models
{
    [System.Serializable]
    public class InventoryItemPlus : InventoryItem
    {

        /// <summary>
        /// Example: ItemNumber "A1" and Description1 "Pen" give "A1: Pen". The longer labels append
        /// Price, quantity and min/max using current-culture number formatting.
        /// </summary>
        public string Label { get { return this.ItemNumber + ": " + this.Description1; } }
        public string LabelWithPrice { get { return this.Label + ": " + this.Price.ToString(); } }
        public string LabelWithPriceAndQty { get { return this.LabelWithPrice + " Q:" + this.QuantityOnHand.ToString() + " M/M:" + this.Minimum.ToString() + "/" + this.Maximum.ToString(); } }

        /// <summary>
        /// Reads and writes the inherited InventoryItemId, so the two names always hold the same
        /// Guid.
        /// </summary>
        public Guid InventoryItemPlusId
        {
            get { return InventoryItemId; }
            set { this.InventoryItemId = value; }
        }

        [Indexed]
        public string GroupID { get; set; }
        /// <summary>
        /// The SQLite row key is this auto-incremented integer, separate from the Guid identifier.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        public string ExternalId { get; set; }

        public string CategoryId { get; set; }
        public bool Inventoried { get; set; }
        public double CountedQuantity { get; set; }
        public DateTime LastCountedDateTime
        {
            get
            {
                // The time is kept as whole seconds after midnight, so fractions are dropped:
                // 14:30:15.7 is stored as 52215 and reads back as 14:30:15.
                return this.Lastcntdt.Date.AddSeconds(Lastcnttm);
            }
            set
            {
                this.Lastcntdt = value.Date;
                this.Lastcnttm = (int)value.TimeOfDay.TotalSeconds;
            }
        }

        /// <summary>
        /// Published status comes only from ExternalId, so null and "" both count as not published.
        /// </summary>
        public bool HasBeenPublished { get { return ExternalId != null && ExternalId != String.Empty; } }
        public bool Publish { get { return _publish; } set { _publish = value; } }
        private bool _hasBeenPublished;
        private bool _publish;

        public bool HasBeenUpdated { get { return _hasBeenUpdated; } set { _hasBeenUpdated = value; } }
        private bool _hasBeenUpdated;

        public bool HasBeenSelected { get { return _hasBeenSelected; } set { _hasBeenSelected = value; } }
        private bool _hasBeenSelected;

        public DateTime LastReceivedDateTime
        {
            get
            {
                return this.Lastrcvdt.Date.AddSeconds(Lastrcvtm);
            }
            set
            {
                this.Lastrcvdt = value.Date;
                this.Lastrcvtm = (int)value.TimeOfDay.TotalSeconds;
            }
        }

        public DateTime LastOrderedDateTime
        {
            get
            {
                return this.Lastorddt.Date.AddSeconds(Lastordtm);
            }
            set
            {
                this.Lastorddt = value.Date;
                this.Lastordtm = (int)value.TimeOfDay.TotalSeconds;
            }
        }

        public DateTime LastSoldDateTime
        {
            get
            {
                return this.Lastslddt.Date.AddSeconds(Lastsldtm);
            }
            set
            {
                this.Lastslddt = value.Date;
                this.Lastsldtm = (int)value.TimeOfDay.TotalSeconds;
            }
        }

        public DateTime CreateDateTime
        {
            get
            {
                // Only the date is stored, so any time of day written here is lost.
                return this.Createdt.Date;
            }
            set
            {
                this.Createdt = value.Date;
            }
        }
        public DateTime LastEditTime { get { return _lastEditTime; } }
        private DateTime _lastEditTime = DateTime.MinValue;

        public string XrefChar { get; set; }

        public double Price { get; set; }
        /// <summary>
        /// The "#.00" format drops the leading zero: 5 gives "5.00", 0.5 gives ".50" and 0 gives
        /// ".00", with the current culture's decimal separator.
        /// </summary>
        public string PriceFormatted { get { return this.Price.ToString("#.00"); } }
        public string PromoDesc { get; set; }
        public double PromoPrice { get; set; }
        /// <summary>
        /// A promotion counts only when it is positive and below the regular price. With Price 10,
        /// PromoPrice 8 makes BestPrice 8, while PromoPrice 12 or 0 leaves BestPrice at 10.
        /// </summary>
        public bool PromoInEffect { get { return PromoPrice > 0 && PromoPrice < Price; } }
        public bool PromoNotInEffect { get { return !PromoInEffect; } }
        public double BestPrice { get { if (PromoInEffect) return PromoPrice; else return Price; } }

        public string CostsSemiColon
        {
            get
            {
                // Invariant culture keeps "." as the decimal separator, for example "1.5;2;3",
                // whatever the device locale.
                return this.Cost1.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" + this.Cost2.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" + this.Cost3.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                // Exactly three parts are required, so "1.5;2" sets all three costs to 0. A part
                // that is not a number makes Double.Parse throw, and costs parsed before it keep
                // their new values.
                string[] costs = value.Split(';');
                List<string> costList = new List<string>(costs);
                if (costList.Count == 3)
                {
                    this.Cost1 = Double.Parse(costList[0], System.Globalization.CultureInfo.InvariantCulture);
                    this.Cost2 = Double.Parse(costList[1], System.Globalization.CultureInfo.InvariantCulture);
                    this.Cost3 = Double.Parse(costList[2], System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    this.Cost1 = 0;
                    this.Cost2 = 0;
                    this.Cost3 = 0;
                }
            }
        }

        public double Cost1 { get; set; }
        public double Cost2 { get; set; }
        public double Cost3 { get; set; }
        public double AverageCost { get; set; }
        public double Weight { get; set; }
        public string Unit { get; set; }
        public string Classification { get; set; }
        public string VendorCode { get; set; }
        public bool DiscontinuedInStore { get; set; }
        public bool DiscontinuedByVendor { get; set; }
        public byte[] ImageBytes { get; set; }
        public double PackQty { get; set; }
        /// <summary>
        /// Left out of the SQLite table, but still included in XML serialization.
        /// </summary>
        [Ignore]
        public List<Barcode> Barcodes { get; set; }

        public string ELabelBarcode { get; set; } = "";
        /// <summary>
        /// The null-conditional check treats a null barcode the same as "", so neither counts as
        /// linked.
        /// </summary>
        public bool ElabelLinked { get { return ELabelBarcode?.Length > 0; } }
        public bool ElabelNotLinked { get { return !ElabelLinked; } }

        public string EcoFeeName { get; set; }
        public double EcoFeeAmount { get; set; }
        /// <summary>
        /// Left out of both XML serialization and the SQLite table.
        /// </summary>
        [XmlIgnore]
        [Ignore]
        public ICollection<InventoryImage> InventoryImages { get; set; }

        [XmlIgnore]
        [Ignore]
        public bool ThereAreUnsavedChanges { get; set; }
        
        public DateTime ChosenForPublishDate { get; set; } = new DateTime(2001, 1, 1);

    }
}
