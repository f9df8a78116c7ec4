/*
 * Mirrors one row of an item sales table, laid out in the column list below, with one property per
 * column. The monthly figures (Regamt, Proamt, Regqty, Proqty, Cost) stay as raw text here;
 * ItemslsPlus parses the quantity strings into arrays. Strings default to empty and Lastsolddt to
 * DateTime.MinValue, so an unfilled row holds no null strings.
 */
using System;

namespace LanvaTix.Models
{
    public class Itemsls
    {
        //    SKUNUM         CHAR(13),
        //    DESCRIP        CHAR(30),
        //    STATSCD        CHAR(1),
        //    SALESYR        NUMERIC(4),
        //    REGAMT         CHAR(156),
        //    PROAMT         CHAR(156),
        //    LEVEL1         CHAR(4),
        //    LEVEL2         CHAR(4) DEFAULT '',
        //    LEVEL3         CHAR(6) DEFAULT '',
        //    LEVEL4         CHAR(6) DEFAULT '',
        //    LEVEL5         CHAR(6),
        //    COST           CHAR(70),
        //    RLOC           CHAR(6) DEFAULT '',
        //    REGQTY         CHAR(52),
        //    PROQTY         CHAR(52),
        //    LASTSOLDDT     DATE,
        //    LASTRETAIL     Numeric(10,0)
        //    LASTPROMO      Numeric(10,0)
        //    PROCLRFL       CHAR(1) DEFAULT '',

        private string _skunum = "";
        private string _description = "";
        private string _statscd = "";
        /// <summary>
        /// Salesyr is the year the monthly figures belong to; ItemslsPlus builds each month's date
        /// from it, so a zero or out-of-range year makes those dates throw.
        /// </summary>
        private int _salesyr;
        private string _regamt = "";
        private string _proamt = "";
        private string _level1 = "";
        private string _level2 = "";
        private string _level3 = "";
        private string _level4 = "";
        private string _level5 = "";
        private string _cost = "";
        private string _location = "";
        /// <summary>
        /// Regqty and Proqty hold semicolon-separated integers, one per month in order, as
        /// ItemslsPlus splits them; a missing or non-numeric entry makes that parsing throw.
        /// </summary>
        private string _regqty = "";
        private string _proqty = "";
        /// <summary>
        /// Last retail and promo amounts are decimals, matching their numeric columns, while the
        /// other money columns stay as text.
        /// </summary>
        private decimal _lastretail;
        private decimal _lastpromo;
        private DateTime _lastsolddt = DateTime.MinValue;
        private string _proclrfl = "";

        public Itemsls()
        { }
        #region Properties
        public string SKUNum { get => _skunum; set => _skunum = value; }
        public string Description { get => _description; set => _description = value; }
        public string Statscd { get => _statscd; set => _statscd = value; }
        public int Salesyr { get => _salesyr; set => _salesyr = value; }
        public string Regamt { get => _regamt; set => _regamt = value; }
        public string Proamt { get => _proamt; set => _proamt = value; }
        public string Level1 { get => _level1; set => _level1 = value; }
        public string Level2 { get => _level2; set => _level2 = value; }
        public string Level3 { get => _level3; set => _level3 = value; }
        public string Level4 { get => _level4; set => _level4 = value; }
        public string Level5 { get => _level5; set => _level5 = value; }
        public string Cost { get => _cost; set => _cost = value; }
        public string Location { get => _location; set => _location = value; }
        public string Regqty { get => _regqty; set => _regqty = value; }
        public string Proqty { get => _proqty; set => _proqty = value; }
        public decimal Lastretail { get => _lastretail; set => _lastretail = value; }
        public decimal Lastpromo { get => _lastpromo; set => _lastpromo = value; }
        public DateTime Lastsolddt { get => _lastsolddt; set => _lastsolddt = value; }
        public string Proclrfl { get => _proclrfl; set => _proclrfl = value; }
        #endregion
    }
}
