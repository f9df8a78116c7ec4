/*
 * Holds one inventory count header and derives readable text from its raw codes, dates and
 * counters. The one-letter codes are spelled out by Status and CountType, and the short tags in
 * the description are expanded in Label1 and ExpandedDescription. Dates are stored as a date plus
 * seconds since midnight, which the CreateDateTime, UpdateDateTime and FinalizeDateTime properties
 * combine and split. The separately filled ItemCount and ItemsNotCountedCount drive ItemsCounted,
 * ProgressPercent and Label2.
 */
using System;
using Xamarin.Forms;


namespace LanvaTix.Models
{
    [Serializable]
    public class CountHeaderPlus
    {
        /// <summary>
        /// Private, so code outside this class cannot construct the type with new.
        /// </summary>
        private CountHeaderPlus()
        {
        }

        /// <summary>
        /// Example: CountTy "C", Keyfld "A1" and 40 items give "Cycle A1", then the short date,
        /// then "40 items " with a trailing space.
        /// </summary>
        public override string ToString()
        {
            return CountType + " " + Keyfld + " " + CreateDt.ToShortDateString()
                + " " + Numitems.ToString() + " items ";
        }

        public string Label1
        {
            get 
            {
                // A full count shows only its id. Other counts add the description with its tags
                // spelled out, treating a null description as empty, so "Ty:C Loc:A1" becomes
                // "Type:C Location:A1".
                if (CountTy == "F")
                    return "Full Count " + CountId + ":";
                else
                    return CountId + " " + (Description ?? "").Replace("Ty:", "Type:").Replace("Loc:", "Location:")
                                .Replace("Emp:", "Employee:");
            }
        }
        /// <summary>
        /// items counted on next line
        /// </summary>
        public string Label2
        {
            get
            {
                return string.Format("{0} {1} of {2} items counted.", CreateDt.ToShortDateString(), ItemsCounted, Numitems);
            }
        }

        /// <summary>
        /// Set from outside and not derived from Numitems; these two counters feed ItemsCounted,
        /// ProgressPercent and Label2.
        /// </summary>
        public int ItemCount = 0;
        public int ItemsNotCountedCount = 0;

        private string _countIdString = "";
        public string CountId
        {
            get { return _countIdString; }
            set { _countIdString = value; }
        }

        /// <summary>
        /// Change Ty to Type in header description if necessary
        /// </summary>
        public string ExpandedDescription
        {
            get
            {
                // Reading this property replaces a null Description with "No Description" and
                // stores it, so the getter changes state.
                if (Description == null) Description = "No Description";
                return Description.Replace("Ty:", "Type:").Replace("Loc:", "Location:")
                    .Replace("Emp:", "Employee:");
            }
        }
        private string _descrip = "";
        public string Description
        {
            get { return _descrip; }
            set { _descrip = value; }
        }
        private DateTime _createdt;
        public DateTime CreateDt
        {
            get { return _createdt; }
            set { _createdt = value; }
        }
        private DateTime _updatedt;
        public DateTime UpdateDt
        {
            get { return _updatedt; }
            set { _updatedt = value; }
        }
        private int _createtm;
        public int CreateTm
        {
            get { return _createtm; }
            set { _createtm = value; }
        }
        private int _updatetm;
        public int UpdateTm
        {
            get { return _updatetm; }
            set { _updatetm = value; }
        }
        private DateTime _finalzdt;
        public DateTime FinalzDt
        {
            get { return _finalzdt; }
            set { _finalzdt = value; }
        }
        private int _finalztm;
        public int FinalzTm
        {
            get { return _finalztm; }
            set { _finalztm = value; }
        }
        /// <summary>
        /// Raw one-letter status code shared by Status and StatusType.
        /// </summary>
        private string _statusty = "";
        public string Status
        {
            get
            {
                // Codes C, U and F map to words; any other code, including the empty initial
                // value, shows as "???".
                string res = "???";
                switch (_statusty)
                {
                    case "C":
                        res = "Created";
                        break;
                    case "U":
                        res = "Updated";
                        break;
                    case "F":
                        res = "Finalized";
                        break;
                }
                return res;
            }
        }
        public string StatusType
        {
            get { return _statusty; }
            set { _statusty = value; }
        }
        private int _numitems;
        public int Numitems
        {
            get { return _numitems; }
            set { _numitems = value; }
        }
        private int _numexcps;
        public int NumExceptions
        {
            get { return _numexcps; }
            set { _numexcps = value; }
        }
        public string CountType
        {
            get
            {
                string s = "";
                // Maps the CountTy letters R, I, C, F, S and L to count-type words.
                switch (_countty)
                {
                    case "R":
                        s = "Random";
                        break;
                    case "I":
                        s = "Initial";
                        break;
                    case "C":
                        s = "Cycle";
                        break;
                    case "F":
                        s = "Full";
                        break;
                    case "S":
                        s = "Season";
                        break;
                    case "L":
                        s = "Location";
                        break;
                    default:
                        s = _statusty;
                        break;
                }
                return s;
            }
        }
        private string _countty = "";
        public string CountTy
        {
            get { return _countty; }
            set { _countty = value; }
        }
        private string _keyfld = "";
        public string Keyfld
        {
            get { return _keyfld; }
            set { _keyfld = value; }
        }
        private bool _seriousfl;
        public bool Seriousfl
        {
            get { return _seriousfl; }
            set { _seriousfl = value; }
        }
        private string _palmIdString = "";
        public string PalmId
        {
            get { return _palmIdString; }
            set { _palmIdString = value; }
        }
        private bool _updonhandfl;
        public bool UpdOnHandFl
        {
            get { return _updonhandfl; }
            set { _updonhandfl = value; }
        }
        private bool _updminmaxfl;
        public bool UpdMinMaxFl
        {
            get { return _updminmaxfl; }
            set { _updminmaxfl = value; }
        }
        private bool _updretlocfl;
        public bool UpdRetlocFl
        {
            get { return _updretlocfl; }
            set { _updretlocfl = value; }
        }
        private bool _updseasonfl;
        public bool UpdSeasonFl
        {
            get { return _updseasonfl; }
            set { _updseasonfl = value; }
        }
        private string _newseason = "";
        public string NewSeason
        {
            get { return _newseason; }
            set { _newseason = value; }
        }
        
        private DateTime _createDateTime;
        private DateTime _updateDateTime;

        /// <summary>
        /// Combines the date part of CreateDt with CreateTm seconds, so a CreateTm of 3600 means
        /// one o'clock. The setter splits the time of day into whole seconds, rounded by
        /// Convert.ToInt32.
        /// </summary>
        public DateTime CreateDateTime
        {
            get
            {
                return CreateDt.Date.AddSeconds(CreateTm);
            }
            set
            {
                CreateDt = value.Date;
                CreateTm = Convert.ToInt32(value.TimeOfDay.TotalSeconds);
            }
        }
        /// <summary>
        /// Same date-plus-seconds split as CreateDateTime, applied to UpdateDt and UpdateTm.
        /// </summary>
        public DateTime UpdateDateTime
        {
            get
            {
                return UpdateDt.Date.AddSeconds(UpdateTm);
            }
            set
            {
                UpdateDt = value.Date;
                UpdateTm = Convert.ToInt32(value.TimeOfDay.TotalSeconds);
            }
        }
        /// <summary>
        /// Same date-plus-seconds split, applied to FinalzDt and FinalzTm.
        /// </summary>
        public DateTime FinalizeDateTime
        {
            get
            {
                return FinalzDt.Date.AddSeconds(FinalzTm);
            }
            set
            {
                FinalzDt = value.Date;
                FinalzTm = Convert.ToInt32(value.TimeOfDay.TotalSeconds);
            }
        }
        /// <summary>
        /// Items Counted so we can calculate precent complete.
        /// </summary>
        public int ItemsCounted
        {
            get 
            {
                // Example: an ItemCount of 40 with 3 not counted gives 37; with an ItemCount of 0
                // the result is 0, whatever the other counter holds.
                if (ItemCount == 0)
                    return 0;
                else 
                    return ItemCount - ItemsNotCountedCount;
            }
        }

        public int ProgressPercent
        {
            get
            {
                try
                {
                    // Integer division truncates, so 37 of 40 gives 3700/40 = 92, not 93; the
                    // ItemCount check keeps the divisor above zero.
                    if (ItemCount > 0)
                    {
                        return (ItemsCounted * 100) / ItemCount;
                    }
                }
                catch (Exception )
                {
                }
                return 0;
            }
        }
    }
}
