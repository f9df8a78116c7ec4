/*
 * Extends a stored count line with a second, editable copy of its on-hand, min, max, location,
 * exception and status values, so a user can change them on screen and then commit or roll them
 * back. Each edit is compared against the base values through the WasChanged properties, and a
 * difference is shown through the Pink or White change colour. A line counts as scanned unless
 * EditedException holds the text "Item Not Counted.", and an edit that leaves any difference marks
 * the line scanned. AcceptEdits commits the edits and keeps one level of undo for UnAcceptEdits,
 * and ResetEdits discards them.
 */
using SQLite;

using Xamarin.Essentials;
using Xamarin.Forms;


namespace LanvaTix.Models
{
    public class CountDetailPlus : CountDetail

    {
        /// <summary>
        /// SQLite assigns this key on insert because of AutoIncrement.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        private double editedOnHand;
        public double EditedOnHand
        {
            get { return editedOnHand; }
            // Unlike the other edited setters, this one sends its notifications even when the
            // value does not change.
            set { editedOnHand = value;
                // OR-ing with the current state means an edit can flip a line from not scanned to
                // scanned but never back. Example: with Scanned false, EditedOnHand 3 against
                // NewOnHand 5 makes ThereWereChanges true, so Scanned is set true and the
                // exception text is cleared.
                Scanned |= ThereWereChanges;
                OnPropertyChanged("EditedOnHand");
                OnPropertyChanged("ThereWereChanges");OnPropertyChanged("ThereWereChangesColor");
            }
        }
        private int editedMin;
        public int EditedMin
        {
            get { return editedMin; }
            set { if (editedMin != value) { editedMin = value;
                    Scanned |= ThereWereChanges;
                    OnPropertyChanged("EditedMin");
                    OnPropertyChanged("ThereWereChanges");OnPropertyChanged("ThereWereChangesColor");
                } }
        }
        private int editedMax;
        public int EditedMax
        {
            get { return editedMax; }
            set { if (editedMax != value) { editedMax = value;
                    Scanned |= ThereWereChanges;
                    OnPropertyChanged("EditedMax");
                    OnPropertyChanged("ThereWereChanges");OnPropertyChanged("ThereWereChangesColor");
                } }
        }
        private string editedRLoc;
        public string EditedRLoc
        {
            get { return editedRLoc; }
            set { if (editedRLoc != value) { editedRLoc = value;
                    Scanned |= ThereWereChanges;
                    OnPropertyChanged("EditedRLoc");
                    OnPropertyChanged("ThereWereChanges");OnPropertyChanged("ThereWereChangesColor");
                } }
        }
        private string editedSeason;
        public string EditedSeason
        {
            get { return editedSeason; }
            set { if (editedSeason != value) { editedSeason = value;
                    Scanned |= ThereWereChanges;
                    OnPropertyChanged("EditedSeason");
                    OnPropertyChanged("ThereWereChanges");OnPropertyChanged("ThereWereChangesColor");
                } }
        }

        /// <summary>
        /// Holds either "Item Not Counted.", "Item Added to the Count" or some other text; Scanned
        /// and ScannedString read their state from it.
        /// </summary>
        public string EditedException { get; set; }

        public string EditedStatusTy { get; set; }

        public string Description2 { get; set; }
        public double RetailPrice { get; set; }

        /// <summary>
        /// Reads StatusTy "U" as true and anything else as false; writing stores "U" or "C" and
        /// notifies only on an actual change.
        /// </summary>
        public bool IsUpdated
        {
            get { return StatusTy == "U"; }
            set
            {
                var newst = value ? "U" : "C";
                if (newst != StatusTy)
                {
                    StatusTy = newst;
                    OnPropertyChanged("IsUpdated");
                }
            }
        }
        /// <summary>
        /// Same mapping applied to the edited copy, which StatusTyWasChanged compares with
        /// StatusTy.
        /// </summary>
        public bool EditedIsUpdated
        {
            get { return EditedStatusTy == "U"; }
            set
            {
                var newst = value ? "U" : "C";
                if (newst != EditedStatusTy)
                {
                    EditedStatusTy = newst;
                    OnPropertyChanged("EditedIsUpdated");
                }
            }
        }
        /// <summary>
        /// Derived entirely from EditedException, so there is no separate flag to keep in step with
        /// it.
        /// </summary>
        public bool Scanned
        {
            get { return EditedException != "Item Not Counted."; }
            set
            {
                var toggled = false;
                if (value)
                {
                    if (EditedException == "Item Not Counted.")
                    {
                        toggled = true;
                        // Moving from not counted to counted stamps the update time with the
                        // current clock; moving the other way leaves the time alone.
                        UpdateDateTime = System.DateTime.Now;

                        EditedException = "";
                    }
                }
                else
                {
                    if (EditedException != "Item Not Counted.")
                    {
                        toggled = true;
                        EditedException = "Item Not Counted.";
                    }
                }
                // Notifications fire only on a real toggle, so repeated sets to the same state
                // send nothing.
                if (toggled)
                {
                    OnPropertyChanged("Scanned");
                    OnPropertyChanged("ScannedString");
                    OnPropertyChanged("ThereWereChanges");
                    OnPropertyChanged("ThereWereChangesColor");
                }
            }
        }
        /// <summary>
        /// Three-way view of EditedException: "Item Not Counted." reads as NoScan, "Item Added to
        /// the Count" as Added, and anything else as Scanned.
        /// </summary>
        public string ScannedString
        {
            get
            {
                if (EditedException == "Item Not Counted.")
                    return "NoScan";
                if (EditedException == "Item Added to the Count")
                    return "Added";
                return "Scanned";
            }
            set
            {
                // Matching ignores case, and text matching none of the three options is treated
                // like Scanned and clears the exception.
                if (value.Equals("NoScan", System.StringComparison.OrdinalIgnoreCase))
                    EditedException = "Item Not Counted.";
                else if (value.Equals("Added", System.StringComparison.OrdinalIgnoreCase))
                    EditedException = "Item Added to the Count";
                else if (value.Equals("Scanned", System.StringComparison.OrdinalIgnoreCase))
                    EditedException = "";
                else
                    EditedException = "";
                OnPropertyChanged("ScannedString");
            }
        }
        public string ItemNumberAndQtys
        {
            get { return ItemNumber + " Qty in System:" + CurrOnHand.ToString() + 
                    " Qty Counted:" + EditedOnHand.ToString(); }
        }
        public string ItemNumberQtyAndScanned
        {
            get { return ItemNumber + " Original Qty: " + CurrOnHand.ToString() + " " + ScannedString; }
        }

        public string Label
        {
            get { return ItemNumber + " " + Description; }
        }

        /// <summary>
        /// The 0.01 tolerance absorbs floating-point noise: 5.0 against 5.005 is not a change, but
        /// 5.0 against 5.02 is.
        /// </summary>
        public bool OnHandWasChanged => System.Math.Abs(EditedOnHand - NewOnHand) > 0.01;

        public bool MinWasChanged => !(EditedMin == NewMin);

        public bool MaxWasChanged => !(EditedMax == NewMax);

        public bool RLocWasChanged => EditedRLoc != NewRLoc;

        public bool ExceptionWasChanged => EditedException != ExceptMsg;

        public bool StatusTyWasChanged => EditedStatusTy != StatusTy;

        /// <summary>
        /// Copies the edited values into NewOnHand, NewMin, NewMax, NewRLoc, ExceptMsg and
        /// StatusTy, after saving those six values so UnAcceptEdits can restore them. A second call
        /// overwrites the saved copy, so only one level of undo exists.
        /// </summary>
        public void AcceptEdits()
        {
            tempHasValues = true;
            tempOnHand = NewOnHand;
            tempMin = NewMin;
            tempMax = NewMax;
            tempRLoc = NewRLoc;
            tempException = ExceptMsg;
            tempStatusTy = StatusTy;
            NewOnHand = EditedOnHand;
            NewMin = EditedMin;
            NewMax = EditedMax;
            NewRLoc = EditedRLoc;
            ExceptMsg = EditedException;
            StatusTy = EditedStatusTy;
            OnPropertyChanged("ThereWereChangesColor");
            OnPropertyChanged("ThereWereChanges");
        }
        /// <summary>
        /// Restores the values saved by the last AcceptEdits only once; tempHasValues is cleared,
        /// so a repeated call changes nothing but still sends the notifications. The edited copies
        /// are left untouched.
        /// </summary>
        public void UnAcceptEdits()
        {
            if (tempHasValues)
            {
                tempHasValues = false;
                NewOnHand = tempOnHand;
                NewMin = tempMin;
                NewMax = tempMax;
                NewRLoc = tempRLoc;
                ExceptMsg = tempException;
                StatusTy = tempStatusTy;
            }
            OnPropertyChanged("ThereWereChangesColor");
            OnPropertyChanged("ThereWereChanges");
        }
        /// <summary>
        /// Discards the edits by copying the base values back. EditedException is assigned after
        /// the four value properties, because their setters can flip Scanned and rewrite
        /// EditedException while other fields still differ; the later assignment leaves it equal to
        /// ExceptMsg.
        /// </summary>
        public void ResetEdits()
        {
            EditedOnHand = NewOnHand;
            EditedMin = NewMin;
            EditedMax = NewMax;
            EditedRLoc = NewRLoc;
            EditedException = ExceptMsg;
            EditedStatusTy = StatusTy;
            OnPropertyChanged("ThereWereChangesColor");
            OnPropertyChanged("ThereWereChanges");
        }

        /// <summary>
        /// The non-short-circuit | evaluates every check, and any single difference makes the line
        /// show as Pink.
        /// </summary>
        public bool ThereWereChanges => OnHandWasChanged | MinWasChanged | MaxWasChanged | 
            RLocWasChanged | ExceptionWasChanged | StatusTyWasChanged;

        public string ThereWereChangesColor => ThereWereChanges ? "Pink" : "White";

        /// <summary>
        /// Stored as a date plus whole seconds since midnight. Example: 14:30:15 gives Createtm
        /// 52215 (14*3600 + 30*60 + 15), and reading it back adds those seconds to the date;
        /// Convert.ToInt32 rounds any fractional second.
        /// </summary>
        public System.DateTime CreateDateTime
        {
            get
            {
                return Createdt.Date.AddSeconds(Createtm);
            }
            set
            {
                Createdt = value.Date;
                Createtm = System.Convert.ToInt32(value.TimeOfDay.TotalSeconds);
            }
        }
        /// <summary>
        /// Same split as CreateDateTime, but this setter also notifies, which happens when the
        /// Scanned setter stamps the time.
        /// </summary>
        public System.DateTime UpdateDateTime
        {
            get
            {
                return Updatedt.Date.AddSeconds(Updatetm);
            }
            set
            {
                Updatedt = value.Date;
                Updatetm = System.Convert.ToInt32(value.TimeOfDay.TotalSeconds);
                OnPropertyChanged("UpdateDateTime");
            }
        }

        public bool BlindScan;
        public bool NotYetInCount;
        public System.Collections.Generic.List<string> BarcodeStrings;

        private double tempOnHand;
        private int tempMin;
        private int tempMax;
        private string tempRLoc;
        private string tempException;
        private bool tempHasValues;
        private string tempStatusTy;

        private System.DateTime _createDateTime;
    }
}
