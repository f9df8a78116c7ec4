/*
 * Holds one item row for a SQLite table and tracks whether Scanned, ScanOrder and Qty differ from
 * two snapshots, one for local storage and one for the server. ResetLocalFlags and
 * ResetServerFlags take those snapshots from the current values, and the NeedsUpdate properties
 * compare against them. SavedStatusColor and the label strings turn this into display values,
 * refreshed through property-change notifications raised by the Scanned and Qty setters.
 */
using System;

namespace LanvaTix.Models
{
    using System.Collections.Generic;

    using LanvaTix.ViewModels;

    using SQLite;

    public class PalmItem : ViewModelBaseNotify
    {
        public PalmItem() { }

        public override string ToString() { return string.Format("{0} {1} ScanOrder {2}", this.Label, this.Scanned, this.ScanOrder); }
        
        /// <summary>
        /// Item A1, description Widget, OrderQty 5, Qty 3 and promo P give "A1 Widget Inv:5 Rcv:3
        /// Promo:P".
        /// </summary>
        public string Label { get { return string.Format("{0} {1} Inv:{2} Rcv:{3} Promo:{4}", this.ItemNumber, this.Description1, this.OrderQty, this.Qty,this.PromoID); } }
        public string ShortLabel { get { return string.Format("{0} {1} I:{2} C:{3} Sc:{4}-{5}", this.ItemNumber, this.PromoID, this.OrderQty, this.Qty,this.Scanned,this.ScanOrder); } }

        [PrimaryKey][AutoIncrement]public int PalmItemLocalID { get; set; }
        public int PalmID { get; set; }

        public string PONo { get; set; }

        [Indexed]public string ItemNumber { get; set; }

        public string SavedStatusColor
        {
            get
            {
                // Server differences win over local ones: with Qty 3, QtyServer 2 and QtyLocal 3
                // the color is Orange; only a local difference gives Yellow.
                if (ServerNeedsUpdate) return "Orange";
                if (LocalNeedsUpdate) return "Yellow";
                return "White";
            }
        }

        public string Description1 { get; set; }
        public string Description2 { get; set; }


        // Set this after any significanct update occurs to a datavase
        public bool Updated { get; set; }

        /// <summary>
        /// Call after saving locally, so LocalNeedsUpdate stays false until one of the three
        /// tracked values changes again.
        /// </summary>
        public void ResetLocalFlags()
        {
            ScannedLocal = Scanned;
            ScanOrderLocal = ScanOrder;
            QtyLocal = Qty;
        }
        /// <summary>
        /// The server counterpart of ResetLocalFlags, clearing ServerNeedsUpdate in the same way.
        /// </summary>
        public void ResetServerFlags()
        {
            ScannedServer = Scanned;
            ScanOrderServer = ScanOrder;
            QtyServer = Qty;
        }


        public bool ServerNeedsUpdate { get { return ServerNeedsUpdateScan || ServerNeedsUpdateScanOrder || ServerNeedsUpdateQty; } }
        public bool LocalNeedsUpdate  { get { return LocalNeedsUpdateScan  || LocalNeedsUpdateScanOrder  || LocalNeedsUpdateQty; } }

        public bool             ServerNeedsUpdateScan { get { return Scanned != ScannedServer; } }
        public bool             ScannedServer;

        public bool             LocalNeedsUpdateScan { get { return Scanned != ScannedLocal; } }
        public bool             ScannedLocal;


        public int              ScanOrderServer { get; set; }
        public bool             ServerNeedsUpdateScanOrder { get { return ScanOrder != ScanOrderServer; } }

        public int              ScanOrderLocal { get; set; }
        public bool             LocalNeedsUpdateScanOrder { get { return ScanOrder != ScanOrderLocal; } }


        public double           QtyServer;
        public bool             ServerNeedsUpdateQty { get { return Qty != QtyServer; } } 

        public double           QtyLocal;
        public bool             LocalNeedsUpdateQty { get { return Qty != QtyLocal; } } 


        private bool scanned;
        public bool Scanned
        {
            get
            {
                return scanned;
            }
            set
            {
                // Setting the same value raises nothing; a change notifies ScannedString and
                // SavedStatusColor, which are derived from it.
                if (scanned != value)
                {
                    scanned = value;
                    OnPropertyChanged("ScannedString");
                    OnPropertyChanged("SavedStatusColor");
                }
            }
        }
        public string ScannedString { get { if (Scanned == false) return "Not Scanned"; return "Scanned"; } }
        public bool UnScanned { get { return !Scanned; } }

        public string Status { get; set; }
        public string Flags { get; set; }


        public int ScanOrder { get; set; }

        private double _qty;
        public  double Qty
        {
            get { return _qty;}
            set
            {
                // Updated is recomputed on every set, even an unchanged one: with SavedQty 4,
                // setting 4 gives false and setting 5 gives true.
                Updated = (value != SavedQty);

                if (_qty != value)
                {
                    _qty = value;
                    OnPropertyChanged("Qty");
                    OnPropertyChanged("ShortLabel");
                }
                OnPropertyChanged("SavedStatusColor");
            }
        }


        public double OrderQty { get; set; }

        public DateTime DateStamp { get; set; } = DateTime.Now;

        // This is a flag only for internal use so we know when an item has had its value changed
        public double SavedQty { get; set; }

        /// <summary>
        /// [Ignore] keeps these lists out of the SQLite table, so they are not stored with the row.
        /// </summary>
        [Ignore] public List<string> BarcodeStrings { get; set; }

        [Ignore] public List<string> SpecialOrderStrings { get; set; }

        public string PromoID { get; set; }
        public bool BlindScan;

        public double Price { get; set; }

    }
}
