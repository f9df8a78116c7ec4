/*
 * Represents one line of an inventory count: the item's current on-hand, min, max and retail
 * location next to the newly counted values, plus create and update stamps, a status code and an
 * exception message. Only the status raises change notices: setting StatusTy to a different code
 * raises PropertyChanged for the derived Status text, which a bound view uses to refresh; the
 * other setters assign without notice. CountId and ItemNumber are indexed for sqlite-net lookups.
 */
using System;
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace LanvaTix.Models
{
    public class CountDetail : INotifyPropertyChanged
    { 
        /// <summary>
        /// Every string field starts empty and the dates start at DateTime.MinValue, so a freshly
        /// constructed row has no null strings until a caller assigns one.
        /// </summary>
        private string _countId = "";
        private int _seqno = 0;
        private string _descrip = "";
        private double _curronhand = 0;
        private int _currmin = 0;
        private int _currmax = 0;
        private string _currrloc = "";
        private double _newonhand = 0;
        private int _newmin = 0;
        private int _newmax = 0;
        private string _newrloc = "";
        private DateTime _createdt = DateTime.MinValue;
        /// <summary>
        /// Create and update times are kept as separate integers beside the DateTime fields; their
        /// encoding is not set by this class.
        /// </summary>
        private int _createtm = 0;
        private DateTime _updatedt = DateTime.MinValue;
        private int _updatetm = 0;
        private string _exceptmsg = "";
        private string _skuNum = "";
        private string _statusty = "";
        private bool _seriousfl = false;
        private string _invtype = "";

        #region properties
        [Indexed]
        public string CountId { 
            get => _countId; 
            set{ 
                _countId = value; 
            } 
        }
        public int Seqno { get => _seqno; set => _seqno = value; }
        public string Description { 
            get => _descrip; 
            set { 
                _descrip = value; 
            } 
        }
        public double CurrOnHand { get => _curronhand; set => _curronhand = value; }
        public int CurrMin { get => _currmin; set => _currmin = value; }
        public int CurrMax { get => _currmax; set => _currmax = value; }
        public string CurrRLoc { get => _currrloc; set => _currrloc = value; }
        public double NewOnHand { get => _newonhand; set => _newonhand = value; }
        public int NewMin { get => _newmin; set => _newmin = value; }
        public int NewMax { get => _newmax; set => _newmax = value; }
        public string NewRLoc { get => _newrloc; set => _newrloc = value; }
        public DateTime Createdt { get => _createdt; set => _createdt = value; }
        public int Createtm { get => _createtm; set => _createtm = value; }
        public DateTime Updatedt { get => _updatedt; set => _updatedt = value; }
        public int Updatetm { get => _updatetm; set => _updatetm = value; }
        public string ExceptMsg { get => _exceptmsg; set => _exceptmsg = value; }
        [Indexed]
        public string ItemNumber { 
            get => _skuNum; 
            set => _skuNum = value; 
        }
        /// <summary>
        /// Maps the one-letter StatusTy code to display text, e.g. "F" gives "Finalized"; an empty
        /// or unknown code gives "???". Being computed, it has no setter and relies on StatusTy to
        /// announce its changes.
        /// </summary>
        public string Status { get {
                string status = "???";
                switch (_statusty)
                {
                    case "C": status = "Created";break;
                    case "U": status = "Updated";break;
                    case "F": status = "Finalized";break;
                }
                return status;
             } }
        public string StatusTy { 
            get => _statusty; 
            set {
                // The comparison skips the notice when the same code is assigned again, so
                // re-saving an unchanged row causes no view refresh.
                if (_statusty != value) { 
                    _statusty = value;
                    OnPropertyChanged(nameof(Status));
                }
            } 
        }
        public bool SeriousFl { get => _seriousfl; set => _seriousfl = value; }
        public string InvType { 
            get => _invtype; 
            set => _invtype = value; 
        }
        #endregion
        public CountDetail()
        {
        }
        // This code handles property changed functionality
        // for observable properties in this model class
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
             PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
