/*
 * Holds one row of buying data for an item, with store, department class, quantity, sales and
 * pricing figures, stored in a SQLite table through the sqlite-net attributes and passed around as
 * a plain property bag.
 */
using SQLite;
using System;

namespace LanvaTix.Models
{
    [Serializable]
    public class BuyGuideLine
    {
        public string StoreNumber { get; set; }
        public string DeptClass { get; set; }
        /// <summary>
        /// ItemNumber is the table key, so each item number maps to one row; the store number is
        /// not part of the key.
        /// </summary>
        [PrimaryKey]
        public string ItemNumber { get; set; }
        public double OrderQty { get; set; }
        public double BOH { get; set; }
        public double LastMarket { get; set; }
        public double TwelveMPurch { get; set; }
        public double SalesTY { get; set; }
        public double SalesLY { get; set; }
        public double QOH { get; set; }
        public double QOOrd { get; set; }
        public double SC { get; set; }
        public double MktPercent { get; set; }
        public string Terms { get; set; }
        public double MktAcct { get; set; }
        public double Retail { get; set; }
        public double GM { get; set; }
        public string Description { get; set; }
        public int DealNo { get; set; }
        public string DeadLineDate { get; set; }
        public string ApproxDelivery { get; set; }
        public string Per { get; set; }
        public int ShelfPack { get; set; }
        public string VelocityCode { get; set; }
        public string CatFlags { get; set; }
    }
}
