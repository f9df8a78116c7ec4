/*
 * Carries one month of an item's regular and promotional sales quantities for a bar chart.
 * BarColumn picks which figure ("RegTotal", "PromoTotal", or anything else for the sum) feeds both
 * BarValue and MaxValue, and ScaledValue divides one by the other to size the bar. The Max fields
 * must be filled in by the caller with the maximum across the months being charted.
 */
using Xamarin.Forms;
using System;

namespace LanvaTix.Models
{
    public class ItemSalesMonth
    {
        /**
         * Used for control bar graphs
         */
        public int MaxReg = 0; 
        public int MaxPromo = 0;
        public int MaxTotal = 0;
        public string Label { get { return StartDate.ToString("yy MMM"); } }
        public DateTime StartDate 
        { 
            get { 
                // Year and Month must form a valid date (month 1 to 12) before StartDate or Label
                // is read, or the DateTime constructor throws.
                return new DateTime(Year, Month, 1); 
            } 
        }
        public int Year { get; set; }
        public int Month { get; set; }
        public int RegTotal { get; set; }
        public int PromoTotal { get; set; }
        public int Total { get { return RegTotal + PromoTotal; } }
        /// <summary>
        /// The value (bar size) to get a fraction of bar width
        /// </summary>
        public int BarValue {
            get {
                int value = Total;
                switch( BarColumn)
                {
                    case "RegTotal": value = RegTotal; break;
                    case "PromoTotal": value = PromoTotal; break;
                }
                return value;
            } 
        }
        public int ProgressBarWidth = 200;
        public int ProgressBarHeight = 20;
        public string BarColumn = "Total";
        public int MaxValue { 
            get {
                int value = MaxTotal;
                switch( BarColumn)
                {
                    case "RegTotal": value = MaxReg; break;
                    case "PromoTotal": value = MaxPromo; break;
                }
                return value;
            } 
        }
        /**
         * Scaled to a fraction of the maximum value.
         */
        public double ScaledValue
        {
            get
            {
                // Guards against division by zero when every month is empty; e.g. PromoTotal 5
                // with MaxPromo 20 and BarColumn "PromoTotal" gives 0.25.
                if (MaxValue == 0)
                    return 0;
                return (double)BarValue / MaxValue;
            }
        }
        /**
         * Image to display on a progress bar
         * */
        public Image ProgressbarImage { get { return null; } }
    }
}
