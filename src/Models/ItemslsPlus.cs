/*
 * Extends an Itemsls row with parsed and derived sales history for display. The copy constructor
 * takes every column from a plain Itemsls; the quantity arrays are then parsed from the Regqty and
 * Proqty strings on first read and cached, the totals are built from those caches, and
 * SalesByMonth turns the first twelve entries into ItemSalesMonth rows for months already started.
 * The caches are filled once, so Regqty and Proqty must be set before the first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvaTix.Models
{
    /// <summary>
    /// This is an extended Itemsls object that adds properties that
    /// make it more useful when displaying history information.
    /// </summary>
    public class ItemslsPlus: Itemsls
    {
        DateTime _lastsoldDateTime;
        int[] _regQuantities;
        int[] _proQuantities;
        int[] _totalQuantities;

        public ItemslsPlus() { }
        public ItemslsPlus(Itemsls item)
        {
            // Copy constructor
            Cost = item.Cost;
            Description = item.Description;
            Lastpromo = item.Lastpromo;
            Lastretail = item.Lastretail;
            Lastsolddt = item.Lastsolddt;
            Level1 = item.Level1;
            Level2 = item.Level2;
            Level3 = item.Level3;
            Level4 = item.Level4;
            Level5 = item.Level5;
            Location = item.Location;
            Proamt = item.Proamt;
            Proclrfl = item.Proclrfl;
            Proqty = item.Proqty;
            Regamt = item.Regamt;
            Regqty = item.Regqty;
            SKUNum = item.SKUNum;
            Salesyr = item.Salesyr;
            Statscd = item.Statscd;
        }

        /// <summary>
        /// Strips the time of day on both read and write, so a value stored through this property
        /// always carries midnight.
        /// </summary>
        public DateTime LastsoldDateTime { get => Lastsolddt.Date; set => Lastsolddt = value.Date; }
        /// <summary>
        /// Parse the regqty string field to return quantities for each month
        /// </summary>
        public int[] RegQuantities { get 
            {
                if(_regQuantities == null)
                {
                    // Holds up to 13 entries; e.g. "4;0;7" fills slots 0 to 2 and leaves the rest
                    // zero, while a fourteenth value overruns the array and an empty or
                    // non-numeric piece makes int.Parse throw.
                    _regQuantities = new int[13];
                    int i = 0;
                    foreach(string num in Regqty.Split(";"))
                    {
                        _regQuantities[i] = int.Parse(num);
                        i++;
                    }
                }
                return _regQuantities;
            } }
        /// <summary>
        /// Parse the proqty string field to return quantities for each month
        /// </summary>
        public int[] ProQuantities
        {
            get
            {
                if (_proQuantities == null)
                {
                    _proQuantities = new int[13];
                    int i = 0;
                    foreach (string num in Proqty.Split(";"))
                    {
                        _proQuantities[i] = int.Parse(num);
                        i++;
                    }
                }
                return _proQuantities;
            }
        }
        public int[] TotalQuantities { 
            get{
                if( _totalQuantities == null)
                {
                    _totalQuantities = new int[13];
                    // Only indices 0 to 11 are summed, so the thirteenth slot of the total stays
                    // zero whatever the parsed arrays hold there.
                    for(int i = 0; i <= 11; i++)
                    {
                        _totalQuantities[i] = RegQuantities[i] + ProQuantities[i];
                    }
                }
                return _totalQuantities;
            } 
        }
        /// <summary>
        /// Sums all 13 total slots, which equals the twelve-month sum because the last slot is left
        /// zero.
        /// </summary>
        public int YearTotalQty { get { return TotalQuantities.Sum(); } }
        /// <summary>
        /// Create a list of ItemSalesMonth objects with month & quantity data
        /// ignoring future dates.
        /// </summary>
        public List<ItemSalesMonth> SalesByMonth {
            get {
                List<ItemSalesMonth> salesByMonth = new List<ItemSalesMonth>(); 
                for (int m = 1; m <= 12; m++)
                {
                    ItemSalesMonth monthData = new ItemSalesMonth();
                    monthData.Year = this.Salesyr;
                    monthData.Month = m;
                    monthData.RegTotal = this.RegQuantities[m-1];
                    monthData.PromoTotal = this.ProQuantities[m-1];
                    // A month is kept once its first day is before now, so the current month
                    // counts; each read rebuilds the list and leaves the Max fields that
                    // ItemSalesMonth needs for scaling at zero.
                    if (monthData.StartDate < DateTime.Now)
                    {
                        // Only past dated (current month includes
                        // previous days).
                        salesByMonth.Add(monthData);
                    }
                }
                return salesByMonth;
            }
        }
    }
}
