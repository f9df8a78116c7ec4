/*
 * Holds one inventory item's stock, supplier, pricing and date fields as a plain data object for
 * serialization and SQLite storage, with no logic beyond get and set. Strings start empty, numbers
 * zero and dates DateTime.MinValue, so a new instance reads as blank rather than null.
 */
using System;
using Xamarin.Forms;

using System.Security.Cryptography;


namespace LanvaTix.Models
{
    [Serializable]
    public class InventoryItem
    {

        /// <summary>
        /// Each new instance gets its own Guid until storage overwrites it through InventoryItemId.
        /// </summary>
        private Guid _inventoryid = Guid.NewGuid();
        private string _skuNum = "";
        private string _descrip = "";
        /// <summary>
        /// On-hand quantity is a double, while the on-order, special and promo quantities are
        /// decimal, so comparing them needs a conversion.
        /// </summary>
        private double _qtyonhand = 0;
        /// <summary>
        /// Shelf minimum and maximum are whole numbers, and nothing here checks that the minimum
        /// stays at or below the maximum.
        /// </summary>
        private int _shelfmin = 0;
        private int _shelfmax = 0;
        /// <summary>
        /// The counted, received, ordered and sold moments are each kept as a DateTime plus a
        /// separate int time field. The two are stored independently and are not combined anywhere
        /// here.
        /// </summary>
        private DateTime _lastcntdt = DateTime.MinValue;
        private int _lastcnttm = 0;
        private string _retlocation = "";
        private DateTime _lastrcvdt = DateTime.MinValue;
        private int _lastrcvtm = 0;
        private decimal _qtyonorder = 0;
        private decimal _qtyonspec = 0;
        private decimal _qtyonpromo = 0;
        private DateTime _lastorddt = DateTime.MinValue;
        private int _lastordtm = 0;
        private string _invtype = "";
        private decimal _invvalue = 0;
        private string _mainsupp = "";
        private string _alt1supp = "";
        private string _alt2supp = "";
        private string _seasoncd = "";
        private DateTime _lastslddt = DateTime.MinValue;
        private int _lastsldtm = 0;
        private string _descrip2 = "";
        private string _keywords = "";
        private string _storeid = "";
        /// <summary>
        /// Remote cost is kept as text, while remote average cost, conversion, price and reserved
        /// quantity are decimal.
        /// </summary>
        private string _remotecost = "";
        private decimal _remoteavgcost = 0;
        private string _remoteunit = "";
        private decimal _remoteconv = 0;
        private decimal _remoteprice = 0;
        private string _itemtype = "";
        private string _statscd = "";
        private decimal _remoteresrvd = 0;
        private DateTime _createdt = DateTime.MinValue;


        public InventoryItem()
        {
        }




        public Guid InventoryItemId
        {
            get { return _inventoryid; }
            set { _inventoryid = value; }
        }


        /// <summary>
        /// SQLite builds an index on this column, so lookups by item number avoid a full table
        /// scan.
        /// </summary>
        [SQLite.Indexed()]
        public string ItemNumber
        {
            get { return _skuNum; }
            set { _skuNum = value; }
        }

        public string Description1
        {
            get { return _descrip; }
            set { _descrip = value; }
        }



        /// <summary>
        /// Passes straight through to _qtyonhand with no rounding or range check, so negative or
        /// fractional counts are stored as given.
        /// </summary>
        public double QuantityOnHand
        {
            get
            {
                return _qtyonhand;
            }
            set
            {
                _qtyonhand = value;
            }
        }

        public int Minimum
        {
            get { return _shelfmin; }
            set { _shelfmin = value; }
        }

        public int Maximum
        {
            get { return _shelfmax; }
            set { _shelfmax = value; }
        }

        /// <summary>
        /// An unassigned date reads as DateTime.MinValue.
        /// </summary>
        public DateTime Lastcntdt
        {
            get { return _lastcntdt; }
            set { _lastcntdt = value; }
        }

        public int Lastcnttm
        {
            get { return _lastcnttm; }
            set { _lastcnttm = value; }
        }

        public string RetailLocationCode
        {
            get { return _retlocation; }
            set { _retlocation = value; }
        }

        public DateTime Lastrcvdt
        {
            get { return _lastrcvdt; }
            set { _lastrcvdt = value; }
        }

        public int Lastrcvtm
        {
            get { return _lastrcvtm; }
            set { _lastrcvtm = value; }
        }

        public decimal Qtyonorder
        {
            get { return _qtyonorder; }
            set { _qtyonorder = value; }
        }

        public decimal Qtyonspec
        {
            get { return _qtyonspec; }
            set { _qtyonspec = value; }
        }

        public decimal Qtyonpromo
        {
            get { return _qtyonpromo; }
            set { _qtyonpromo = value; }
        }

        public DateTime Lastorddt
        {
            get { return _lastorddt; }
            set { _lastorddt = value; }
        }

        public int Lastordtm
        {
            get { return _lastordtm; }
            set { _lastordtm = value; }
        }

        public string Invtype
        {
            get { return _invtype; }
            set { _invtype = value; }
        }

        /// <summary>
        /// The inventory value is stored as given, not computed from quantity and cost.
        /// </summary>
        public decimal Invvalue
        {
            get { return _invvalue; }
            set { _invvalue = value; }
        }

        /// <summary>
        /// The main and two alternate supplier codes are independent strings, and nothing here
        /// prevents the same code appearing more than once.
        /// </summary>
        public string Mainsupp
        {
            get { return _mainsupp; }
            set { _mainsupp = value; }
        }

        public string Alt1supp
        {
            get { return _alt1supp; }
            set { _alt1supp = value; }
        }

        public string Alt2supp
        {
            get { return _alt2supp; }
            set { _alt2supp = value; }
        }

        public string SeasonCode
        {
            get { return _seasoncd; }
            set { _seasoncd = value; }
        }

        public DateTime Lastslddt
        {
            get { return _lastslddt; }
            set { _lastslddt = value; }
        }

        public int Lastsldtm
        {
            get { return _lastsldtm; }
            set { _lastsldtm = value; }
        }

        public string Description2
        {
            get { return _descrip2; }
            set { _descrip2 = value; }
        }

        public string Keywords
        {
            get { return _keywords; }
            set { _keywords = value; }
        }

        public string Storeid
        {
            get { return _storeid; }
            set { _storeid = value; }
        }

        /// <summary>
        /// A text field, so a value that isn't a number is kept as is.
        /// </summary>
        public string Remotecost
        {
            get { return _remotecost; }
            set { _remotecost = value; }
        }

        public decimal Remoteavgcost
        {
            get { return _remoteavgcost; }
            set { _remoteavgcost = value; }
        }

        public string Remoteunit
        {
            get { return _remoteunit; }
            set { _remoteunit = value; }
        }

        /// <summary>
        /// The conversion factor defaults to 0, so a caller dividing by it must check for that
        /// first.
        /// </summary>
        public decimal Remoteconv
        {
            get { return _remoteconv; }
            set { _remoteconv = value; }
        }

        public decimal Remoteprice
        {
            get { return _remoteprice; }
            set { _remoteprice = value; }
        }

        public decimal Remoteresrvd
        {
            get { return _remoteresrvd; }
            set { _remoteresrvd = value; }
        }

        public string Itemtype
        {
            get { return _itemtype; }
            set { _itemtype = value; }
        }

        public string Statscd
        {
            get { return _statscd; }
            set { _statscd = value; }
        }



        /// <summary>
        /// The created date also stays DateTime.MinValue until assigned.
        /// </summary>
        public DateTime Createdt
        {
            get { return _createdt; }
            set { _createdt = value; }
        }











    }



}
