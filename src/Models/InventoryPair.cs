/*
 * Pairs an original inventory item with an editable deep clone, and reports which tracked fields
 * differ so a UI can enable saving. Setting OriginalItem, directly or through the two-argument
 * constructor, rebuilds the clone. The Current* properties write into the clone and raise change
 * notifications for themselves and for EnableSaveButton. The *WasChanged checks compare the two
 * items, with tolerances for quantity, price and min/max. EnableSaveButton combines them with the
 * Saving flag.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LanvaTix.Data;

namespace LanvaTix.Models
{
    public class InventoryPair : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters can call this without
        /// an argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Lets code outside the class raise the same event, for example after editing
        /// CurrentItem's fields directly, since that raises nothing.
        /// </summary>
        public virtual void OnPropertyChangedPublic([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string AdjustmentReasonDescription;
        /// <summary>
        /// A quantity counts as changed only when it moves by at least this amount: 10 to 10.5
        /// counts, while 10 to 10.004 does not.
        /// </summary>
        public double QtyChangeThreshhold = 0.01;
        public double MinMaxChangeThreshhold = 0.01;
        /// <summary>
        /// Uses two separate empty items, so the comparison properties can be read before any real
        /// item is assigned.
        /// </summary>
        public InventoryPair()
        {
            _original = new InventoryItemPlus();
            _current = new InventoryItemPlus();
        }

        /// <summary>
        /// Both arguments are required. Going through the OriginalItem setter also builds the
        /// editable clone.
        /// </summary>
        public InventoryPair(InventoryItemPlus invItem, string employee)
        {
            if (invItem == null)
                throw new ArgumentNullException("invItem");
            if (String.IsNullOrEmpty(employee))
                throw new ArgumentException("'employee' cannot be null or empty.", "employee");
            OriginalItem = invItem;
            this.Employee = employee;
        }
        private InventoryItemPlus _original;
        public InventoryItemPlus OriginalItem
        {
            get
            {
                return _original;
            }
            set
            {
                // Raises no notification. The clone keeps edits to CurrentItem from reaching the
                // original. With null, both items become null, and every comparison property then
                // dereferences null.
                _original = value;
                if (value != null)
                    _current = LanvaTix.Data.DataFormatHelper.DeepClone(_original);
                else
                    _current = null;
            }
        }

        private InventoryItemPlus _current;
        public InventoryItemPlus CurrentItem
        {
            get
            {
                return _current;
            }
            set
            {
                _current = value;
                // Notifies only CurrentItem, although EnableSaveButton may also change when the
                // whole item is replaced.
                OnPropertyChanged();
            }
        }

        public void Reset()
        {
            // The current item is rebuilt as a deep clone of the original, so later edits never
            // touch the original; no property-changed event is raised.
            _current = _original != null ? LanvaTix.Data.DataFormatHelper.DeepClone(_original) : null;
        }

        private bool saving;

        public bool ChangesHaveBeenMade
        {
            get
            {
                // The non-short-circuit | evaluates every check, so each check needs both items to
                // be non-null.
                return LastCountedWasChanged | QuantityWasChanged | MinWasChanged | MaxWasChanged | SeasonWasChanged | RetailLocationWasChanged | PriceWasChanged | DiscontinuedWasChanged | LinkedLabelWasChanged;
            }
        }

        /// <summary>
        /// Positive when stock rises: an original of 8 and a current of 12 give 4.
        /// </summary>
        public double QuantityAdjustmentAmount { get { return CurrentItem.QuantityOnHand - OriginalItem.QuantityOnHand; } }
        /// <summary>
        /// An exact comparison, so it depends on the whole-second precision of the stored time.
        /// </summary>
        public bool LastCountedWasChanged { get { return CurrentItem.LastCountedDateTime != OriginalItem.LastCountedDateTime; } }
        public bool QuantityWasChanged { get { return Math.Abs(QuantityAdjustmentAmount) >= QtyChangeThreshhold; } }
        /// <summary>
        /// Uses a fixed tolerance of 0.001 rather than a configurable field.
        /// </summary>
        public bool PriceWasChanged { get { return Math.Abs(CurrentItem.Price - OriginalItem.Price) >= 0.001; } }
        /// <summary>
        /// Minimum and Maximum are whole numbers, so any change of 1 or more passes the 0.01
        /// threshold.
        /// </summary>
        public bool MinWasChanged { get { return Math.Abs(_original.Minimum - _current.Minimum) >= MinMaxChangeThreshhold; } }
        public bool MaxWasChanged { get { return Math.Abs(_original.Maximum - _current.Maximum) >= MinMaxChangeThreshhold; } }
        public bool DiscontinuedWasChanged { get { return !(_original.DiscontinuedInStore == _current.DiscontinuedInStore); } }
        /// <summary>
        /// A plain string comparison, so a null code against "" counts as a change.
        /// </summary>
        public bool SeasonWasChanged { get { return OriginalItem.SeasonCode != CurrentItem.SeasonCode; } }
        public bool RetailLocationWasChanged { get { return OriginalItem.RetailLocationCode != CurrentItem.RetailLocationCode; } }
        public bool LinkedLabelWasChanged { get { return OriginalItem.ELabelBarcode != CurrentItem.ELabelBarcode; } }

        public double CurrentSellingPrice
        {
            get { return _current.Price; }
            set
            {
                // The exact comparison means a setter can raise notifications while the change
                // check still reports nothing. Setting 10.0001 over 10 notifies, but
                // PriceWasChanged stays false, so the save button stays off.
                if (_current.Price != value)
                {
                    _current.Price = value;
                    OnPropertyChanged();
                    // EnableSaveButton depends on this value, so bound controls are told to read
                    // it again.
                    OnPropertyChanged("EnableSaveButton");
                }
            }
        }
        public double CurrentQuantityOnHand
        {
            get { return _current.QuantityOnHand; }
            set
            {
                if (_current.QuantityOnHand != value)
                {
                    _current.QuantityOnHand = value;
                    OnPropertyChanged();
                    OnPropertyChanged("EnableSaveButton");
                }
            }
        }
        public int CurrentMinimum
        {
            get { return _current.Minimum; }
            set
            {
                if (_current.Minimum != value)
                {
                    _current.Minimum = value;
                    OnPropertyChanged();
                    OnPropertyChanged("EnableSaveButton");
                }
            }
        }
        public int CurrentMaximum
        {
            get { return _current.Maximum; }
            set
            {
                if (_current.Maximum != value)
                {
                    _current.Maximum = value;
                    OnPropertyChanged();
                    OnPropertyChanged("EnableSaveButton");
                }
            }
        }
        public string CurrentRetailLocationCode
        {
            get { return _current.RetailLocationCode; }
            set
            {
                if (_current.RetailLocationCode != value)
                {
                    _current.RetailLocationCode = value;
                    OnPropertyChanged();
                    OnPropertyChanged("EnableSaveButton");
                }
            }
        }
        public string CurrentSeasonCode
        {
            get { return _current.SeasonCode; }
            set
            {
                if (_current.SeasonCode != value)
                {
                    _current.SeasonCode = value;
                    OnPropertyChanged();
                    OnPropertyChanged("EnableSaveButton");
                }
            }
        }
        public bool DiscontinuedInStore
        {
            get { return _current.DiscontinuedInStore; }
            set
            {
                if (_current.DiscontinuedInStore != value)
                {
                    _current.DiscontinuedInStore = value;
                    OnPropertyChanged();
                    OnPropertyChanged("EnableSaveButton");
                }
            }
        }
        public DateTime CurrentLastCountedDateTime
        {
            get { return _current.LastCountedDateTime; }
            set
            {
                if (_current.LastCountedDateTime != value)
                {
                    _current.LastCountedDateTime = value;
                    OnPropertyChanged();
                    OnPropertyChanged("EnableSaveButton");
                }
            }
        }

        /// <summary>
        /// Turning this on disables saving through EnableSaveButton even when changes exist. Its
        /// notification lets bound controls update while a save runs.
        /// </summary>
        public bool Saving
        {
            get { return saving; }
            set
            {
                if (value != saving)
                {
                    saving = value;
                    OnPropertyChanged();
                    OnPropertyChanged("EnableSaveButton");
                }

            }
        }
        /// <summary>
        /// The non-short-circuit &amp; evaluates ChangesHaveBeenMade even while saving.
        /// </summary>
        public bool EnableSaveButton { get { return !saving & ChangesHaveBeenMade; } }

        private string _reasonCode = "";
        /// <summary>
        /// Starts as "" and raises no notification when set.
        /// </summary>
        public string ReasonCode { get { return _reasonCode; } set { _reasonCode = value; } }


        public string Employee { get; set; }
    }

}
