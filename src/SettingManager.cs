/*
 * Keeps the app's named settings in an observable list, loads them from an XML file at
 * construction, merges in a fixed set of defaults and writes the list back to that file.
 * PopulateSettings reads the file, or on Android an older location. It adds any missing default
 * names when the stored SettingsVersion is below latestSettingsVersion or the list is shorter than
 * the defaults, then applies a few fixed corrections. Lookups match names case-insensitively, and
 * the typed readers throw on missing names or unparsable text. A snapshot of values, retaken when
 * SettingsList is assigned or a full save finishes, lets SaveSettings raise SettingChanged for
 * each differing setting. settingsLock guards list edits and file writes, and since lock is
 * reentrant the nested calls made under it proceed on the same thread.
 */
namespace LanvaTix
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;
	using System.Xml.Serialization;
	using LanvaTix.Models;
	using LanvaTix.ViewModels;
	using Xamarin.Essentials;


	/// <summary>
	/// Derives from ViewModelBase for OnPropertyChanged, which this class raises for SettingsList
	/// and SelectedSetting.
	/// </summary>
	public class SettingManager : ViewModelBase
	{
		#region Varibales
		/// <summary>
		/// Everytime I add a new setting, I should increment this value.
		/// </summary>
		private double latestSettingsVersion = 2.85;
		/// <summary>
		/// Holds copies of each setting's Category, Name and ValueToUse; ChangedSettings compares
		/// the live list against it and ResetChangedSettings rebuilds it.
		/// </summary>
		private List<Setting> settingListCopy = new List<Setting>();
		/// <summary>
		/// Backing field of SettingsList; it starts as an empty collection and the setter refuses
		/// null, so it is never null.
		/// </summary>
		private ObservableCollection<Setting> settingList = new ObservableCollection<Setting>();
		/// <summary>
		/// Only a file name: FullFileName and PreviousAndroidFullFileName combine it with a folder.
		/// </summary>
		public string SettingsFilename = "";
		/// <summary>
		/// Built once by DefaultSettings and reused; callers that put defaults into SettingsList
		/// add copies.
		/// </summary>
		private List<Setting> defaultSettings;
		private List<Setting> defaultFeedbackSettings;
		private Setting setting;
		/// <summary>
		/// Guards SettingsList edits and file writes.
		/// </summary>
		private object settingsLock = new object();
		#endregion


		#region Constructor
		/// <summary>
		/// Rejects null and empty names with ArgumentException, stores the name, then loads at
		/// once, so a constructed manager already holds the merged settings and may already have
		/// written the file.
		/// </summary>
		public SettingManager(string filename)
		{
			if (filename == null)
			{
				throw new ArgumentException("filename=null");
			}
			else
			{
				if (filename == string.Empty)
				{
					throw new ArgumentException("filename is empty");
				}
				else
				{
					if (filename.Length > 0)
					{
						SettingsFilename = filename;
						PopulateSettings(false);
					}
					else
					{
						throw new Exception("Cannot read settings. filename=blank.");
					}
				}

			}
		}
		#endregion

		/// <summary>
		/// With resetToDefault true PopulateSettings skips the file, so the list is rebuilt from
		/// defaults alone and saved over the file, discarding every stored value and every name not
		/// among the defaults.
		/// </summary>
		public void ResetSettingsToDefault() => PopulateSettings(true);

		/// <summary>
		/// Removal is case-insensitive on Category. The re-added entries are copies of the cached
		/// defaults, so later edits to them leave what DefaultSettings returns unchanged. Nothing
		/// is saved here.
		/// </summary>
		public void ResetSettingsToDefault(string category)
		{
			// ToList collects the matches first, because removing from SettingsList while
			// enumerating a query over it would throw.
			foreach (var s in this.SettingsList.Where(w => w.Category.Equals(category, StringComparison.CurrentCultureIgnoreCase)).ToList())
			{
				this.SettingsList.Remove(s);
			}
			foreach (var s in this.DefaultSettings().Where(w => w.Category.Equals(category, StringComparison.CurrentCultureIgnoreCase)))
			{
				this.SettingsList.Add(new Setting(s.Category, s.Name, s.DefaultValue));
			}
		}

		/// <summary>
		/// Runs load, version read, merge, version fix, save, cleanup and corrections in that order
		/// under settingsLock; the property change is raised only after the lock is released.
		/// </summary>
		private void PopulateSettings(bool resetToDefault)
		{
			double tempver = 0;
			lock (settingsLock)
			{
				// Assigning through the property also retakes the change snapshot, so values
				// loaded here are not reported as changed.
				this.SettingsList = new ObservableCollection<Setting>();
				try
				{
					if (resetToDefault == false)
					{
						// The AppData file wins; the MyDocuments path is read only on Android when
						// the AppData file is absent, and saves go to FullFileName, so that older
						// copy is never written.
						if (System.IO.File.Exists(FullFileName()))
						{
							this.SettingsList = new ObservableCollection<Setting>(GetSettingsFromFile(FullFileName()));
						}
						else if (DeviceInfo.Platform == DevicePlatform.Android && System.IO.File.Exists(PreviousAndroidFullFileName()))
						{
							this.SettingsList = new ObservableCollection<Setting>(GetSettingsFromFile(PreviousAndroidFullFileName()));
						}
					}
					// If SettingsVersion is missing, tempver stays 0, which forces the merge
					// below.
					if (SettingExists("SettingsVersion"))
					{
						tempver = ReadDouble("SettingsVersion");
					}
				}
				catch (Exception)
				{
					// An unreadable file or an unparsable SettingsVersion lands here with an empty
					// list; the merge then adds every default and saves it over the file.
					this.SettingsList = new ObservableCollection<Setting>();
				}
				// Example: a stored version of 2.8 is below 2.85, so the merge runs even with no
				// entries missing; a list shorter than the defaults triggers it whatever its
				// version. The single | evaluates both sides.
				if (tempver < latestSettingsVersion | this.SettingsList.Count < DefaultSettings().Count)
				{
					// Counts settings actually added, since AddSettingIfNotExistQuick returns 1
					// per addition and 0 per name already present.
					int i = 0;
					// Only names that are missing get added, and the match is case-insensitive.
					// Existing entries keep their stored values, and copies of the default Setting
					// instances become members of SettingsList, so edits never reach the defaults.
					foreach (var setting in DefaultSettings())
					{
						i = i + AddSettingIfNotExistQuick(new Setting(setting.Category, setting.Name, setting.DefaultValue), false);
					}
					//Update version
					if (ReadDouble("SettingsVersion") != latestSettingsVersion)
					{
						UpdateSetting("SettingsVersion", latestSettingsVersion.ToString(), false);
					}
					// The names just added are not in the snapshot, and this quick save does not
					// retake it, so the next full save reports them as changed.
					if (i > 0)
					{
						SaveSettings(FullFileName(), true);
					}
					//this version had wrong names for some of the settings.
					if (SettingExists("PrintDesc2"))
					{
						DeleteSetting("PrintDesc2", false);
						DeleteSetting("ShowHumanReadBCCount", false);
						DeleteSetting("PrintBarcode", false);
						DeleteSetting("EpsonLeftTab", false);
						DeleteSetting("EpsonTopMargin", false);
						DeleteSetting("UseEpson", false);
						SaveSettings(FullFileName(), true);
					}
				}
				// Runs on every load, not only after a merge; ReadVar throws if the name is
				// absent.
				if (ReadVar("BinIPLItemNumberBarcode") == "2/c0,0/30/10/45/280/135")
				{
					UpdateSetting("BinIPLItemNumberBarcode", "2/c6/30/10/45/280/135");
				}
				// Whenever this setting exists it is set to True on each load; UpdateSetting does
				// nothing if the value is already True.
				if (SettingExists("ShelfLabelAlwaysUseUPC"))
				{
					UpdateSetting("ShelfLabelAlwaysUseUPC", "True", false);
				}
			}
			// Raised after the lock is released, on resets as well as ordinary loads.
			OnPropertyChanged("SettingsList"); //in case we reloaded the file, let the app know settings changed
		}

		/// <summary>
		/// Built on first call and cached, with the feedback entries appended at the end; later
		/// calls return the same list and the same Setting instances. SettingsVersion defaults to
		/// latestSettingsVersion as text.
		/// </summary>
		public List<Setting> DefaultSettings()
		{
			if (defaultSettings == null)
			{
				defaultSettings = new List<Setting>
				{
					new Setting("Main", "SettingsVersion", this.latestSettingsVersion.ToString()),
					new Setting("Main", "HostURL", "Setup"),
					new Setting("Main", "HostPort", "4096"),
					new Setting("Main", "DefaultEmployee", "N/A"),
					new Setting("Main", "VerboseLogging", "False"),
					new Setting("Main", "ShortTimeoutMs", "25000"), 				new Setting("Main", "LongTimeoutMs", "240000"),
					new Setting("Main", "ComDetailsEnabled", "False"),
					new Setting("Main", "DeleteBuyGuideAfterUpload", "False"),
					new Setting("Keyboards", "AlphaPasswords", "False"),
					new Setting("Labels", "BTPrinterPartName", "XXZ"),
					new Setting("Labels", "BTLabelOrigin", "0,10"),
					new Setting("Labels", "BTPrinterLanguage", "ZPL"),
					new Setting("Labels", "ShelfLabelAlwaysUseUPC", "True"),
					new Setting("Labels", "ShelfLabelInvert", "True"),
					new Setting("Labels", "ShelfLabelAvoidLogo", "False"),
					new Setting("Labels", "PrintPrice", "True"),
					new Setting("Labels", "PrintMinMax", "False"),
					new Setting("Labels", "PrintQtyOnHand", "False"),
					new Setting("Labels", "DefaultFontZ", "0"),
					new Setting("Labels", "ScaleX", "100"),
					new Setting("Labels", "ScaleY", "100"),
					new Setting("Labels", "BinIPLDescription", "1/c63/0/11/14/155/0"),
					new Setting("Labels", "BinIPLDescription2", "1/c63/0/11/14/155/25"),
					new Setting("Labels", "BinIPLPrice", "1/c61/0/28/28/230/55"),
					new Setting("Labels", "BinIPLPriceFormat", "F2"),
					new Setting("Labels", "BinIPLUnit", "1/c61/0/15/15/410/75"),
					new Setting("Labels", "BinIPLItemNumber", "1/c63/0/15/15/125/125"),
					new Setting("Labels", "BinIPLPartHumanRead", "1/c63/0/11/14/155/150"),
					new Setting("Labels", "BinIPLItemNumberBarcode", "2/c6/0/2/45/280/138"),
					new Setting("Labels", "BinIPLUPCBarcode", "2/c7,2/0/2/45/280/138"),
					new Setting("Labels", "BinIPLLabelTearOffDots", "75"),
					new Setting("Labels", "BinIPLTopOfFormAdjust", "-8"),
					new Setting("LanvaTix", "AlwaysGetSalesStats", "False"),
					new Setting("LanvaTix", "LiveShowCost", "True"),
					new Setting("LanvaTix", "Scanned=Counted", "True"),
					new Setting("LanvaTix", "MinMaxSideBSide", "True"),
					new Setting("LanvaTix", "AllowBarcodeReassign", "False"),
					new Setting("LanvaTix", "AllowPriceChange", "False"),
					new Setting("Order", "OrderIncludeVendorInfo", "True"),
					new Setting("Order", "OrderEagerSave", "True"),
					new Setting("BatchCount", "BatchCountUseAsyncSave", "False"),
					new Setting("BatchCount", "BatchCountEagerSave", "True"),
					new Setting("BatchReceive", "ReceiveUseAsyncSave", "False"),
					new Setting("BatchReceive", "ReceiveEagerSave", "True"),
					new Setting("Main", "AnimateScroll", "False"),
					new Setting("Main", "SKUKeyboardType", "Default"),
					new Setting("Main", "CreateInvFromCatalog", "True"),
					new Setting("Main", "StartConnectDelay", "3000"),
					new Setting("Checker", "IsPriceChecker", "Auto"),
					new Setting("Checker", "DisplayIntervalSeconds", "15"),
					new Setting("Checker", "KeyboardIntervalSeconds", "15"),
					new Setting("Tablet", "IsTablet", "Auto"),
					new Setting("Tablet", "TabletWidth", "1280"),
					new Setting("Tablet", "TabletHeight", "800"),
					new Setting("Dev", "Support1URL", "support1.helpdesk.example"),
					new Setting("Dev", "Support2URL", "support2.helpdesk.example"),
					new Setting("Dev", "Support2LAN", "192.168.2.236"),
					new Setting("Dev", "Support1ScreenConnectURL", "support1.helpdesk.example"),
					new Setting("Dev", "Support2ScreenConnectURL", "support2.helpdesk.example"),
					new Setting("Dev", "ScreenConnectPort", "8040"),
					new Setting("Main", "ReceiveShowSpecOrders", "True"),
					new Setting("Main", "ReceiveShowPromos", "True"),
					new Setting("Main", "ReceiveAssume0", "False"),
					new Setting("Main", "ReceiveAssume1", "True"),
					new Setting("Main", "ReceiveAdd1SecondScan", "True"),
					new Setting("Main", "CountAssume0", "True"),
					new Setting("Main", "CountAssume1", "False"),
					new Setting("Main", "CountAdd1SecondScan", "True"),
					new Setting("Main", "CountAdd1EnableAudio", "True"),
					new Setting("Main", "OrderAdd1SecondScan", "False"),
					new Setting("Main", "OrderAdd1EnableAudio", "True"),
					new Setting("Shake", "CountShakeAction", "2"),
					new Setting("Shake", "FullCountShakeAction", "2"),
					new Setting("Shake", "OrderShakeAction", "2"),
					new Setting("Shake", "ReceiveShakeAction", "2")
				};

				// The appended feedback entries are the same instances held by
				// defaultFeedbackSettings, so both lists share them.
				defaultSettings.AddRange(DefaultFeedbackSettings());
			}
			return defaultSettings;
		}




		/// <summary>
		/// Cached on first call like DefaultSettings; the same list is returned every time.
		/// </summary>
		public List<Setting> DefaultFeedbackSettings()
		{
			if (defaultFeedbackSettings == null)
			{
				defaultFeedbackSettings = new List<Setting>
				{
					new Setting("FeedBack", "FBAudio:Enable", "True"),
					new Setting("FeedBack", "FBAudio:ItemFound", "bell.wav"),
					new Setting("FeedBack", "FBAudio:ItemNotFound", "pluck.wav"),
					new Setting("FeedBack", "FBAudio:ItemAdded", "bell.wav"),
					new Setting("FeedBack", "FBAudio:ItemDeleted", "trash.wav"),
					new Setting("FeedBack", "FBAudio:ItemAutoModified", "monitor.wav"),
					new Setting("FeedBack", "FBAudio:GeneralError", "buzzer.wav"),
					new Setting("FeedBack", "FBAudio:GeneralSuccess", "bellecho.wav"),
					new Setting("FeedBack", "FBAudio:GeneralPrompt", "yoohoo.wav"),
					new Setting("FeedBack", "FBAudio:NetworkError", "buzzerdouble.wav"),
					new Setting("FeedBack", "FBAudio:NetworkLost", "uhoh.wav"),
					new Setting("FeedBack", "FBAudio:NetworkConnected", "beep.wav"),
					new Setting("FeedBack", "FBAudio:NetworkSignalLow", "newmessage.wav"),
					new Setting("FeedBack", "FBVib:Enable", "False"),
					new Setting("FeedBack", "FBVib:ItemFound", "Short"),
					new Setting("FeedBack", "FBVib:ItemNotFound", "Short,Medium"),
					new Setting("FeedBack", "FBVib:ItemAdded", "Short"),
					new Setting("FeedBack", "FBVib:ItemDeleted", "Short,Short"),
					new Setting("FeedBack", "FBVib:ItemAutoModified", "Medium"),
					new Setting("FeedBack", "FBVib:GeneralError", "Long"),
					new Setting("FeedBack", "FBVib:GeneralSuccess", "Short"),
					new Setting("FeedBack", "FBVib:GeneralPrompt", "Medium"),
					new Setting("FeedBack", "FBVib:NetworkError", "Medium,Medium"),
					new Setting("FeedBack", "FBVib:NetworkLost", "Short,Short"),
					new Setting("FeedBack", "FBVib:NetworkConnected", "Short"),
					new Setting("FeedBack", "FBVib:NetworkSignalLow", "Short,Short,Short"),
					new Setting("FeedBack", "FBShake:Enable", "False"),
					new Setting("FeedBack", "ShakeSKU:Enable", "True"),
					new Setting("FeedBack", "ShakeDesc:Enable", "False"),
					new Setting("FeedBack", "ShakeOrgQty:Enable", "False"),
					new Setting("FeedBack", "ShakeEditedQty:Enable", "False"),
					new Setting("FeedBack", "ShakeVarianceQty:Enable", "False"),
					new Setting("FeedBack", "ShakeSensorSpeed", "1"),
					new Setting("FeedBack", "Speech:Enable", "False"),
					new Setting("FeedBack", "SpeechVolume", "100"),
					new Setting("FeedBack", "SpeechPitch", "50"),
					new Setting("FeedBack", "SpeechLanguage", "EN;United States"),
					new Setting("FeedBack", "SpeechFirstScan:Enable", "True"),
					new Setting("FeedBack", "SpeechEdit:Enable", "True"),
					new Setting("FeedBack", "SpeechSKU:Enable", "True"),
					new Setting("FeedBack", "SpeechDesc:Enable", "False"),
					new Setting("FeedBack", "SpeechOrgQty:Enable", "False"),
					new Setting("FeedBack", "SpeechEditedQty:Enable", "False"),
					new Setting("FeedBack", "SpeechVarianceQty:Enable", "False")
				};
			}
			return defaultFeedbackSettings;
		}
		#region Properties
		/// <summary>
		/// Notifies object whether a setting has been changed
		/// </summary>
		public delegate void SettingChangedHandler(Setting setting);
		/// <summary>
		/// Fires on changed setting. Only Saved settings are triggered
		/// </summary>
		public event SettingChangedHandler SettingChanged;

		/// <summary>
		/// The setter throws ArgumentNullException on null and snapshots the new list, so any
		/// assignment resets change detection.
		/// </summary>
		public ObservableCollection<Setting> SettingsList
		{
			get
			{
				return settingList;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("SettingList:Cannot set to null");
				}
				settingList = value;
				ResetChangedSettings(settingList);
			}
		}
		/// <summary>
		/// Example: CurrentVersion "3.4" and CurrentBuild "17" give "V3.4.17".
		/// </summary>
		public string Version
		{
			get
			{
				return "V" + VersionTracking.CurrentVersion + "." + VersionTracking.CurrentBuild;
			}
		}

		/// <summary>
		/// Takes the second dot-separated part of CurrentVersion: "3.4" with build "17" gives
		/// "4.17". A version with no dot throws IndexOutOfRangeException.
		/// </summary>
		public string VersionSuffix
		{
			get
			{
				return VersionTracking.CurrentVersion.Split(new char[] { '.' })[1] + "." + VersionTracking.CurrentBuild;
			}
		}

		/// <summary>
		/// Copies each entry into a new Setting, so later edits to live entries show up as
		/// differences from the snapshot; always returns true.
		/// </summary>
		public bool ResetChangedSettings(ObservableCollection<Setting> settingList)
		{
			this.settingListCopy.Clear();
			foreach (Setting setting in settingList)
			{
				Setting settingCopy = new Setting(setting.Category, setting.Name, setting.ValueToUse);
				this.settingListCopy.Add(settingCopy);
			}

			return true;
		}

		/// <summary>
		/// Name matching here is ordinal and case-sensitive, unlike SettingExists. A setting with
		/// no snapshot entry counts as changed; removed settings are never reported, since only the
		/// live list is walked.
		/// </summary>
		public List<Setting> ChangedSettings()
		{
			List<Setting> changedSettings = new List<Setting>();
			foreach (Setting setting in settingList)
			{
				Setting settingCopy = this.settingListCopy.FirstOrDefault(f => f.Name.Equals(setting.Name));
				if (settingCopy == null || !settingCopy.ValueToUse.Equals(setting.ValueToUse))
				{
					changedSettings.Add(setting);
				}
			}

			return changedSettings;
		}

		/// <summary>
		/// MyDocuments-based path, read by PopulateSettings only on Android as a fallback.
		/// </summary>
		public string PreviousAndroidFullFileName()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), this.SettingsFilename);
		}

		/// <summary>
		/// Path used by every save that does not pass its own file name.
		/// </summary>
		public string FullFileName()
		{
			return Path.Combine(FileSystem.AppDataDirectory, this.SettingsFilename);
		}

		/// <summary>
		/// Raises the SelectedSetting and SettingsList notifications only when a different instance
		/// is assigned.
		/// </summary>
		public Setting SelectedSetting
		{
			get { return setting; }
			set
			{
				if (setting != value)
				{
					setting = value;
					OnPropertyChanged("SelectedSetting");
					OnPropertyChanged("SettingsList");
				}
			}
		}
		#endregion

		/// <summary>
		/// Compares Name only and ignores Category, so one name in two categories counts as a
		/// single setting.
		/// </summary>
		public bool SettingExists(string name)
		{
			return SettingsList.Any(f => f.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
		}

		/// <summary>
		/// Returns the first case-insensitive match under the lock and throws if none; null
		/// DefaultValue or UserValue is replaced with "" on the stored instance itself.
		/// </summary>
		public Setting Setting(string name)
		{
			lock (settingsLock)
			{
				if (SettingsList != null)
				{
					Setting setting = SettingsList.FirstOrDefault(f => f.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
					if (setting == null)
					{
						throw new Exception("Setting " + name + " does not exist");
					}
					if (setting.DefaultValue == null) setting.DefaultValue = "";
					if (setting.UserValue == null) setting.UserValue = "";
					return (setting);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns ValueToUse of the matched setting; a missing name throws from Setting().
		/// </summary>
		public string ReadVar(string name)
		{
			if (SettingsList != null)
			{
				Setting setting = this.Setting(name);
				if (setting != null)
				{
					return (setting.ValueToUse);
				}
				else
				{
					throw new Exception("Setting: " + name + " not found");
				}
			}
			else
			{
				return "";
			}
		}
		/// <summary>
		/// True only for "True" or "Yes" in any case; "1", "on" or "" give false.
		/// </summary>
		public bool ReadBoolean(string name)
		{
			string s = ReadVar(name) ?? "False";
			return (s.Equals("True", StringComparison.CurrentCultureIgnoreCase) || s.Equals("Yes", StringComparison.CurrentCultureIgnoreCase));
		}
		/// <summary>
		/// Parses with the current culture and throws rather than returning 0 on bad text;
		/// SettingsVersion is written with ToString in that same culture, so it reads back.
		/// </summary>
		public double ReadDouble(string name)
		{
			string s = ReadVar(name);
			double result = 0;
			if (double.TryParse(s, out result))
			{
				return result;
			}
			else
			{
				throw new Exception("Cannot parse " + s + " as double");
			}
		}

		/// <summary>
		/// Unlike the other readers, a missing name returns DateTime.MinValue; a present but
		/// unparsable value still throws.
		/// </summary>
		public DateTime ReadDate(string name)
		{
			if (!SettingExists(name))
			{
				return DateTime.MinValue;
			}
			string s = ReadVar(name);
			DateTime result = DateTime.MinValue;
			if (DateTime.TryParse(s, out result))
			{
				return result;
			}
			else
			{
				throw new Exception("Cannot parse " + s + " as Date");
			}
		}
		/// <summary>
		/// Example: "25000" returns 25000; "25000.0" or "" throws.
		/// </summary>
		public int ReadInt(string name)
		{
			string s = ReadVar(name);
			int result = 0;
			if (int.TryParse(s, out result))
			{
				return result;
			}
			else
			{
				throw new Exception("Cannot parse " + s + " as int");
			}
		}

		/// <summary>
		/// Returns 1 if added and 0 if the name exists, so PopulateSettings can sum additions. The
		/// optional save is quick, so no SettingChanged fires.
		/// </summary>
		public int AddSettingIfNotExistQuick(Setting setting, bool saveAfterAdd = true)
		{
			var found = SettingExists(setting.Name);
			if (found == false)
			{
				lock (settingsLock)
				{
					SettingsList.Add(setting);
					if (saveAfterAdd == true) SaveSettings(true);
				}
				return (1);
			}
			return (0);
		}
		/// <summary>
		/// Besides an optional full save, raises SettingChanged for the added setting and makes it
		/// SelectedSetting, which raises property notifications.
		/// </summary>
		public int AddSettingIfNotExist(Setting setting, bool saveAfterAdd = true)
		{
			var found = SettingExists(setting.Name);
			if (found == false)
			{
				lock (settingsLock)
				{
					SettingsList.Add(setting);
					if (saveAfterAdd == true) SaveSettings(false);
					SettingChanged?.Invoke(setting);
				}
				SelectedSetting = setting;
				return (1);
			}
			return (0);
		}
		
		/// <summary>
		/// The value goes into DefaultValue with UserValue cleared and UseUserValue off; an equal
		/// ValueToUse returns false without saving. quiet is passed as the quick flag, so true
		/// suppresses SettingChanged.
		/// </summary>
		public bool AddOrUpdateSetting(string name, string value, string Category = "System", bool quiet = false)
		{
			Setting setting = null;
			if (!SettingExists(name))
			{
				setting = new Setting(Category, name, value);
				lock (settingsLock)
				{
					SettingsList.Add(setting);
				}
			}
			else
			{
				setting = Setting(name);
				if (setting.ValueToUse.Equals(value))
				{
					return (false); //nothing to do
				}
				setting.DefaultValue = value;
				setting.UseUserValue = false;
				setting.UserValue = "";
			}
			SaveSettings(quiet);
			return (true);
		}

		/// <summary>
		/// Throws on a missing name. A changed value, or force, removes the entry and re-adds the
		/// same instance, so it moves to the end of SettingsList, the file is saved fully,
		/// SettingChanged fires and it becomes SelectedSetting. UserValue is kept; only
		/// UseUserValue is turned off.
		/// </summary>
		public bool UpdateSetting(string name, string value, bool force = false)
		{
			Setting setting = null;
			if (!SettingExists(name))
			{
				throw new Exception("Setting '" + name + "' does not exist.");
			}
			setting = Setting(name);
			lock (settingsLock)
			{
				if ((!setting.ValueToUse.Equals(value)) || force) //only update it as needed
				{
					// Removal comes first because AddSettingIfNotExist adds only names not already
					// present.
					if (SettingsList.Remove(setting))
					{
						setting.DefaultValue = value;
						setting.UseUserValue = false;
						AddSettingIfNotExist(setting);
						return (true);
					}
					else
					{
						throw new Exception("Unable to remove '" + setting.Name + "'");
					}
				}
			}
			return (false);
		}

		/// <summary>
		/// A missing name throws from Setting() instead of returning false. With autosave true the
		/// save is full, so other changed settings are also reported.
		/// </summary>
		public bool DeleteSetting(string name, bool autosave)
		{
			Setting setting = Setting(name);
			if (setting != null)
			{
				lock (settingsLock)
				{
					SettingsList.Remove(setting);
					if (autosave == true) SaveSettings(false);
				}
				return (true);
			}
			return (false);

		}
		#region Methods
		/// <summary>
		/// Reads a configuration file (an XML file format) and returns the setting values
		/// <returns>IList of Setting objects</returns>
		/// </summary>
		private List<Setting> GetSettingsFromFile(string filename)
		{
			// A missing or zero-length file yields an empty list; malformed XML throws, which
			// PopulateSettings catches. Null items in the deserialized list are dropped.
			if (File.Exists(filename))
			{
				FileInfo file = new FileInfo(filename);
				if (file.Length > 0)
				{
					XmlSerializer serial = new XmlSerializer(typeof(List<Setting>));
					using (FileStream stream = File.Open(filename, FileMode.Open)) // Throw exception if not found :)
					{
						List<Setting> settingList = (List<Setting>)serial.Deserialize(stream);
						settingList.RemoveAll(r => r == null);
						return (settingList);
					}
				}

			}
			return new List<Setting>();            //no settings file
		}

		/// <summary>
		/// Save configuration file (an XML file format)
		/// </summary>
		public void SaveSettings(bool quick = false)
		{
			SaveSettings(FullFileName(), quick);
		}
		/// <summary>
		/// Writes under the lock with FileMode.Create, which replaces any existing file. A quick
		/// save stops after writing; otherwise each changed setting raises SettingChanged and the
		/// snapshot is retaken, so the same change is not reported twice.
		/// </summary>
		public void SaveSettings(string filename, bool quick)
		{
			lock (settingsLock)
			{
				XmlSerializer serial = new XmlSerializer(typeof(List<Setting>));
				using (FileStream stream = File.Open(filename, FileMode.Create))
				{
					serial.Serialize(stream, SettingsList.ToList());
				}
			}

			if (quick)
				return;

			var toNotify = ChangedSettings();
			if (toNotify.Count > 0)
			{
				foreach (var c in ChangedSettings())
				{
					SettingChanged?.Invoke(c);
				}

				ResetChangedSettings(SettingsList);
			}
		}
		#endregion
	}
}
