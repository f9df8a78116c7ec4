/*
 * Backs a feedback settings page of audio, vibration, shake and speech options. Most on/off flags
 * read and write straight through SettingManager by key, and some go through DataSource
 * properties. The audio and vibration lists are cached, filtered views of the setting list. Their
 * WasChanged flags feed ModifiedSettings, which drives ThereAreChanges and decides whether Save
 * commits. Picking a sound or pattern plays it through SoundChanged or VibChanged, which then
 * re-raise the change flags.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Honeywell.AIDC.CrossPlatform;
using LanvaTix.Models;
using LanvaTix.Views;
using Plugin.CurrentActivity;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Platform = Plugin.CurrentActivity.CrossCurrentActivity;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;
using System;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Reflection;

namespace LanvaTix.ViewModels
{
    public class ViewModelFeedbackSettings : ViewModelBaseWithData
    {
        /// <summary>
        /// The setting manager is taken from DataSource once, and every key-based property here
        /// uses it.
        /// </summary>
        public ViewModelFeedbackSettings(Data.DataLayer repo, INavigation mainPageNav)
            : base(repo, mainPageNav)
        {
            //Load feedback options
            settingMan = DataSource.SettingMan;
        }

        //Populate Locales list (settings) so that sounds sample will have correct language
        protected virtual async void OnAppearing()
        {
            try
            {
                // The method is async void, so the rethrown exception goes to the synchronization
                // context, not to any caller.
                await DataSource.PopulateLocales();
            }
            catch (Exception)
            {
                throw;
            }
        }


        SettingManager settingMan;
        /// <summary>
        /// A lazily built cache, filled on the first read of Settings.
        /// </summary>
        ObservableCollection<Setting> settings;
        public ObservableCollection<Setting> Settings
        {
            get
            {
                if (settings == null)
                {
                    // Keeps FeedBack settings whose name starts with FBAudio and drops the
                    // FBAudio:Enable switch, compared case-insensitively. The & operator evaluates
                    // all three tests for every setting.
                    settings = new ObservableCollection<Setting>(settingMan.SettingsList.Where(w => (w.Category == "FeedBack")
                    & (w.Name.StartsWith("FBAudio")) & (!w.Name.Equals("FBAudio:Enable", System.StringComparison.OrdinalIgnoreCase))));

                    //Initialize the changed switch or height will not work properly
                    foreach (Setting set in settings)
                    {
                        // Flags are cleared only when the cache is first built, so
                        // ModifiedSettings counts just the edits made afterwards.
                        set.WasChanged = false;

                    }
                }
                return settings;
            }
            set
            {
                // Replacing the cache raises no notification and does not reset WasChanged.
                settings = value;
            }
        }


        ObservableCollection<Setting> vibSettings;
        public ObservableCollection<Setting> VibSettings
        {
            get
            {
                if (vibSettings == null)
                {
                    // Here the FBVib:Enable exclusion uses the default ordinal, case-sensitive
                    // comparison, unlike the audio list.
                    vibSettings = new ObservableCollection<Setting>(settingMan.SettingsList.Where(w => (w.Category == "FeedBack")
                    & (w.Name.StartsWith("FBVib")) & (!w.Name.Equals("FBVib:Enable"))));

                    //Initialize the changed switch or height will not work properly
                    foreach (Setting set in vibSettings)
                    {
                        set.WasChanged = false;

                    }
                }
                return vibSettings;
            }
            set
            {
                vibSettings = value;
            }
        }


        Setting selectedSetting;
        public Setting SelectedSetting
        {
            get
            {
                return selectedSetting;
            }
            set
            {
                // Reference comparison, so notification fires only when a different Setting object
                // is chosen.
                if (value != selectedSetting)
                {
                    selectedSetting = value;
                    //Raise the PropertyChahgedEvent so UI updates
                    OnPropertyChanged("SelectedSetting");
                }
            }
        }

        public bool AudioIsEnabled
        {
            get
            {
                // Read from the setting manager on every access, with no local copy.
                return settingMan.ReadBoolean("FBAudio:Enable");
            }
            set
            {
                // Stored as the text "True" or "False" from bool.ToString.
                settingMan.UpdateSetting("FBAudio:Enable", value.ToString());
                OnPropertyChanged("AudioIsEnabled");
            }
        }

        public bool VibrationIsEnabled
        {
            get
            {
                return settingMan.ReadBoolean("FBVib:Enable");
            }
            set
            {
                settingMan.UpdateSetting("FBVib:Enable", value.ToString());
                OnPropertyChanged("VibrationIsEnabled");
            }
        }

        public bool ShakeIsEnabled
        {
            get
            {
                return settingMan.ReadBoolean("FBShake:Enable");
            }
            set
            {
                settingMan.UpdateSetting("FBShake:Enable", value.ToString());
                OnPropertyChanged("ShakeIsEnabled");
            }
        }

        Setting selectedVibSetting;
        public Setting SelectedVibSetting
        {
            get
            {
                return selectedVibSetting;
            }
            set
            {
                if (value != selectedVibSetting)
                {
                    selectedVibSetting = value;
                    //Raise the PropertyChahgedEvent so UI updates
                    OnPropertyChanged("SelectedVibSetting");
                }
            }
        }


        public async Task<bool> SoundChanged()
        {
            // SelectedSetting must be set first, because its DefaultValue names the sound to play.
            await PlaySoundfile(SelectedSetting.DefaultValue);
            // Both flags are raised so bound controls re-read ModifiedSettings after the
            // selection.
            OnPropertyChanged("ThereAreNoChanges");
            OnPropertyChanged("ThereAreChanges");
            return true;
        }

        public async Task<bool> VibChanged()
        {
            // SelectedVibSetting must be set first, because its DefaultValue names the pattern.
            await Vibrate(SelectedVibSetting.DefaultValue);
            OnPropertyChanged("ThereAreNoChanges");
            OnPropertyChanged("ThereAreChanges");
            return true;
        }

        public List<string> AudioFilenames
        {
            get
            {
                // Resource names come from the assembly that holds App.
                var assembly = typeof(App).GetTypeInfo().Assembly;
                string prefix = "LanvaTix.Droid.Resources.raw.";
                // "Silent" is always the first entry.
                List<string> filenames = new List<string> { "Silent" };
                // The prefix is removed wherever it appears. For example,
                // "LanvaTix.Droid.Resources.raw.beep.mp3" becomes "beep.mp3", and names without
                // the prefix pass through unchanged.
                var names = assembly.GetManifestResourceNames().Select(s => s.Replace(prefix, "")).ToList();
                filenames.AddRange(names);
                return filenames;
            }
        }

        public List<string> VibPatterns
        {
            get
            {
                // A new list is built on each read. Comma-joined names give multi-step patterns,
                // and "None" is last.
                List<string> sVibPatterns = new List<string>
                {
                    "VeryShort",
                    "Short",
                    "Medium",
                    "Long",
                    "VeryLong",
                    "Short,Short",
                    "Short,Short,Short",
                    "Short,Medium",
                    "Short,Long",
                    "Medium,Short",
                    "Medium,Medium",
                    "Medium,Long",
                    "Long,Short",
                    "Long,Medium",
                    "Long,Long",
                    "None"
                };
                return sVibPatterns;
            }
        }

        public bool ShakeSKUIsEnabled
        {
            // This flag is stored on DataSource rather than through the setting manager.
            get { return DataSource.ShakeSKUEnable; }
            set { DataSource.ShakeSKUEnable = value; }
        }

        public bool ShakeDescIsEnabled
        {
            get
            {
                return settingMan.ReadBoolean("ShakeDesc:Enable");
            }
            set
            {
                // Unlike AudioIsEnabled, these shake setters raise no change notification.
                settingMan.UpdateSetting("ShakeDesc:Enable", value.ToString());
            }
        }

        public bool ShakeOriginalQtyIsEnabled
        {
            get
            {
                return settingMan.ReadBoolean("ShakeOrgQty:Enable");
            }
            set
            {
                settingMan.UpdateSetting("ShakeOrgQty:Enable", value.ToString());
            }
        }
        public bool ShakeEditedQtyIsEnabled
        {
            get
            {
                return settingMan.ReadBoolean("ShakeEditedQty:Enable");
            }
            set
            {
                settingMan.UpdateSetting("ShakeEditedQty:Enable", value.ToString());
            }
        }
        public bool ShakeVarianceQtyIsEnabled
        {
            get
            {
                return settingMan.ReadBoolean("ShakeVarianceQty:Enable");
            }
            set
            {
                settingMan.UpdateSetting("ShakeVarianceQty:Enable", value.ToString());
            }
        }
        public bool SpeechIsEnabled
        {
            get
            {
                return DataSource.SpeechIsEnabled;
            }
            set
            {
                // Speech flags here are delegated to DataSource; only SpeechIsEnabled raises a
                // notification.
                DataSource.SpeechIsEnabled = value;
                OnPropertyChanged("SpeechIsEnabled");
            }
        }
        public bool SpeechFirstScanEnable
        {
            get
            {
                return DataSource.SpeechFirstScanEnable;
            }
            set
            {
                DataSource.SpeechFirstScanEnable = value;
            }
        }
        public bool SpeechEditEnable
        {
            get
            {
                return DataSource.SpeechEditEnable;
            }
            set
            {
                DataSource.SpeechEditEnable = value;
            }
        }
        public bool SpeechSKUEnable
        {
            get
            {
                return DataSource.SpeechSKUEnable;
            }
            set
            {
                DataSource.SpeechSKUEnable = value;
            }
        }

        public bool SpeechDescEnable
        {
            get
            {
                return DataSource.SpeechDescEnable;
            }
            set
            {
                DataSource.SpeechDescEnable = value;
            }
        }
        public bool SpeechOrgQtyEnable
        {
            get
            {
                // The quantity speech flags go through the setting manager by key.
                return settingMan.ReadBoolean("SpeechOrgQty:Enable");
            }
            set
            {
                settingMan.UpdateSetting("SpeechOrgQty:Enable", value.ToString());
            }
        }
        public bool SpeechEditedQtyEnable
        {
            get
            {
                return settingMan.ReadBoolean("SpeechEditedQty:Enable");
            }
            set
            {
                settingMan.UpdateSetting("SpeechEditedQty:Enable", value.ToString());
            }
        }
        public bool SpeechVarianceQtyEnable
        {
            get
            {
                return settingMan.ReadBoolean("SpeechVarianceQty:Enable");
            }
            set
            {
                settingMan.UpdateSetting("SpeechVarianceQty:Enable", value.ToString());
            }
        }

        /// <summary>
        /// The cached audio Settings and VibSettings lists are checked.
        /// </summary>
        public bool ThereAreNoChanges
        {
            // Each read rebuilds ModifiedSettings and counts it with LINQ.
            get { return ModifiedSettings.Count() == 0; }
        }

        public bool ThereAreChanges
        {
            get { return ModifiedSettings.Count() > 0; }
        }

        /// <summary>
        /// Until Settings or VibSettings has been read once, this is empty and Save does nothing.
        /// </summary>
        public ObservableCollection<Setting> ModifiedSettings
        {
            get
            {
                // Audio edits come first, then vibration edits. A list not yet built contributes
                // nothing.
                List<Setting> modified = new List<Setting>();
                if (settings != null)
                    modified.AddRange(settings.Where(c => c.WasChanged == true));
                if (vibSettings != null)
                    modified.AddRange(vibSettings.Where(c => c.WasChanged == true));
                return new ObservableCollection<Setting>(modified);
            }
        }

        /// <summary>
        /// Returns true after saving when changes exist and false when there are none. On an
        /// exception it falls through to return ThereAreNoChanges, read again after the failed
        /// attempt.
        /// </summary>
        public bool Save()
        {
            try
            {
                if (ThereAreChanges)
                {
                    settingMan.SaveSettings();
                    OnPropertyChanged("ThereAreChanges");
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                // The full exception text goes to DataStatus; nothing is rethrown.
                DataStatus = "AudioSave:" + ex.ToString();
            }
            return ThereAreNoChanges;
        }
    }
}
