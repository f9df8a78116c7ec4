using System;
using System.Xml.Serialization;
namespace LanvaTix.Models
{
    //VENDORAUDIT
    //VIGUIDObinaryYES(0)UNIQUE
    //VENDORviGuid
    //SKUNUMSTRING(13)(0)
    //PRIMARYFLLOGICAL(4)(0)NOnotprime
    //ITEMCDSTRING(1)(0)
    //BUYUNITSTRING(4)(0)
    //BUYCONVINTEGER(4)(0)
    //TAXFLSTRING(1)(0)
    //REBATEPCTFLOAT(10)(0)
    //LASTPODTDATE(4)(0)
    //STOREIDSTRING(10)(0)

    public class VendorItemPlus
    {
        public Guid VendorItemId { get; set; }
        public string ViGuid { get; set; }
        public string VGuid { get; set; }
        public string SKUNum { get; set; }
        public bool PrimaryFl { get; set; }
        public string ItemCd { get; set; }
        public string BuyUnit { get; set; }
        public double BuyConv { get; set; }
        public string TaxFl { get; set; }
        public decimal RebatePct { get; set; }
        /// <summary>
        /// Used to determine if last purchase date is close to current date 
        ///to limit the change that the item is to be ordered based solely on variance from the average.
        /// </summary>
        public DateTime LastPODt { get; set; }
        /// <summary>
        /// This is not used yet, all items are for single store 01
        /// </summary>
        public string StoreId { get; set; }
        public int MinQty { get; set; }
        public int PackQty { get; set; }
        public int OrderMultiple { get; set; }

        /// <summary>
        /// Left out of XML; it mirrors LastPODt with the time of day removed.
        /// </summary>
        [XmlIgnore]
        public DateTime LastPODateTime { get{ return LastPODt.Date; } set => LastPODt = value.Date; }
    }
}
