/*
 * View model for a manual entry screen. It holds typed search text, a countdown value and a
 * keyboard setting that is kept as a string on the shared data layer. Entries are handed to that
 * data layer as scan events labelled with this view model's name. The keyboard setting is turned
 * into a Keyboard and back by Xamarin.Forms' KeyboardTypeConverter.
 */
using System;
using System.Timers;
using System.Windows.Input;
using Honeywell.AIDC.CrossPlatform;


using Xamarin.Forms;

using LanvaTix.Data;
using LanvaTix.Models;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;

namespace LanvaTix.ViewModels
{
    public class ViewModelManualEntry : ViewModelBaseWithData
    {
        private string viewModelName = "";
        private int _secondsLeft = 30;

        /// <summary>
        /// The constructor's name is what ProcessEntry later attaches to each scan event.
        /// </summary>
        public ViewModelManualEntry(DataLayer repo, string viewModelName, INavigation nav) : base(repo, nav)
        {
            DataSource = repo;
            this.viewModelName = viewModelName;
        }

        public StackOrientation StackLayoutOrientation
        {
            get
            {
                // Tablets lay the stack out horizontally; other devices get a vertical stack.
                if (TabletFormat)
                {
                    return StackOrientation.Horizontal;
                }
                return StackOrientation.Vertical;
            }
        }

        public int SecondsLeft
        {
            get
            {
                return _secondsLeft;
            }

            set
            {
                // Notifies bound views only on an actual change, so setting 30 again while it is
                // already 30 raises nothing.
                if (_secondsLeft != value)
                {
                    _secondsLeft = value;
                    OnPropertyChanged("SecondsLeft");
                }
            }
        }

        public string SearchText { get; set; }

        public String SKUKeyboardType
        {
            get
            {
                return DataSource.SKUKeyboardType;
            }
            set
            {
                DataSource.SKUKeyboardType = value;
            }
        }

        public Keyboard SKUKeyboard
        {
            get
            {
                // "Default" and the empty string both give Keyboard.Default; any other stored
                // name, such as "Numeric", is parsed by the converter.
                if (DataSource.SKUKeyboardType != "Default" && DataSource.SKUKeyboardType != String.Empty)
                {
                    KeyboardTypeConverter kbc = new KeyboardTypeConverter();
                    return (Keyboard)kbc.ConvertFromInvariantString(DataSource.SKUKeyboardType);
                }
                else
                {
                    return Keyboard.Default;
                }
            }

            set
            {
                KeyboardTypeConverter kbc = new KeyboardTypeConverter();
                // Stores the converter's string form, so the getter can rebuild the same keyboard
                // from it.
                DataSource.SKUKeyboardType = kbc.ConvertToInvariantString(value);
            }
        }

        public async void UpdateDataStatus(string text)
        {
            DataSource.LogDataLayerMessage(text);
        }

        public async void ProcessEntry()
        {
            // SearchText goes to the data layer as is.
            DataSource.CreateScanEvent(SearchText, viewModelName);
        }
    }
}
