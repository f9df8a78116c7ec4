/*
 * Exposes app settings as bindable properties for the settings pages. Each getter reads a named
 * key through the SettingManager taken from the data layer, and each setter writes a string back
 * and raises OnPropertyChanged with the property's name. Booleans are stored as "True"/"False" and
 * numbers as their decimal text. Some properties derive from others or share a key: the printer
 * type also sets the printer language, and the label origin packs left and top into one value.
 * Receive and Count scan behaviour is kept as two Assume flags per mode, which SettingString,
 * StepperValue and SetStepperValue turn into a three-way choice, while a lazily built sample item
 * and barcode serve barcode printing.
 */
using LanvaTix.Models;
using LanvaTix.Data;
using LanvaTix.Views;
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace LanvaTix.ViewModels
{
    public class ViewModelSettings : ViewModelBaseWithData
    {
        /// <summary>
        /// Taken from DataSource in the constructor; every property below reads and writes through
        /// it, so no setting value is cached in this view model.
        /// </summary>
        private SettingManager settingMan;
        /// <summary>
        /// Backing field for InvItem; stays null until the getter first builds the sample item.
        /// </summary>
        private InventoryItemPlus invItem;
        /// <summary>
        /// Backing field for Barcode; built on first read from invItem's item number.
        /// </summary>
        private Barcode barcode;
        /// <summary>
        /// Selects which mode the page shows through ReceiveMode and CountMode; matched
        /// case-insensitively, so any other text turns both off.
        /// </summary>
        public string DisplayMode = "";

        public ViewModelSettings(DataLayer repo, INavigation mainPageNav, string displaymode) : base(repo, mainPageNav)
        {
            settingMan = DataSource.SettingMan;
            DisplayMode = displaymode;
        }

        public bool PrinterTypeIsZebra
        {
            get
            {
                // Zebra is recognised only by the stored part name "XXZ" (case-insensitive); any
                // other value, such as "PB32", reads as Intermec.
                return settingMan.ReadVar("BTPrinterPartName").Equals("XXZ", StringComparison.CurrentCultureIgnoreCase);
            }
            set
            {
                // Comparing against the current stored state skips the write and the notifications
                // when a binding sets the same value again.
                if (value != PrinterTypeIsZebra)
                {
                    settingMan.UpdateSetting("BTPrinterPartName", (value) ? "XXZ" : "PB32");
                    // The language setter gets the same flag, so choosing Zebra stores ZPL and
                    // clearing it stores IPL.
                    PrinterLanguageIsZPL = value;  //force ZPL for Zebra
                    OnPropertyChanged("PrinterTypeIsZebra");
                    // PrinterTypeIsIntermec has no setter and is derived from this key, so it must
                    // be notified here for its bound controls to refresh.
                    OnPropertyChanged("PrinterTypeIsIntermec");
                }
            }
        }
        public bool PrinterTypeIsIntermec
        {
            get
            {
                return !PrinterTypeIsZebra;
            }
        }
        public bool PrinterLanguageIsZPL
        {
            get
            {
                // Only "ZPL" counts as ZPL; anything else, including "IPL", reads false.
                return settingMan.ReadVar("BTPrinterLanguage").Equals("ZPL", StringComparison.CurrentCultureIgnoreCase);
            }
            set
            {
                if (value != PrinterLanguageIsZPL)
                {
                    settingMan.UpdateSetting("BTPrinterLanguage", (value) ? "ZPL" : "IPL");
                    OnPropertyChanged("PrinterLanguageIsZPL");
                }
            }
        }
        public bool UseUPCForBarcode
        {
            get
            {
                return settingMan.ReadBoolean("ShelfLabelAlwaysUseUPC");
            }
            set
            {
                if (value != UseUPCForBarcode)
                {
                    // Writes "True"/"False", the same text bool.ToString() gives in the setters
                    // below, so ReadBoolean sees one format whichever way a setter writes.
                    settingMan.UpdateSetting("ShelfLabelAlwaysUseUPC", (value) ? "True" : "False");
                    OnPropertyChanged("UseUPCForBarcode");
                }
            }
        }
        public bool ShelfLabelInvert
        {
            get
            {
                return settingMan.ReadBoolean("ShelfLabelInvert");
            }
            set
            {
                if (value != ShelfLabelInvert)
                {
                    settingMan.UpdateSetting("ShelfLabelInvert", (value) ? "True" : "False");
                    OnPropertyChanged("ShelfLabelInvert");
                }
            }
        }
        public bool PrintPrice
        {
            get
            {
                return settingMan.ReadBoolean("PrintPrice");
            }
            set
            {
                // Has no equality check, so every set writes the key and raises the notification
                // even when the value is unchanged.
                settingMan.UpdateSetting("PrintPrice", value.ToString());
                OnPropertyChanged("PrintPrice");
            }
        }
        public bool PrintMinMax
        {
            get
            {
                return settingMan.ReadBoolean("PrintMinMax");
            }
            set
            {
                if (value != PrintMinMax)
                {
                    settingMan.UpdateSetting("PrintMinMax", value.ToString());
                    OnPropertyChanged("PrintMinMax");
                }
            }
        }
        public bool PrintQtyOnHand
        {
            get
            {
                return settingMan.ReadBoolean("PrintQtyOnHand");
            }
            set
            {
                if (value != PrintQtyOnHand)
                {
                    settingMan.UpdateSetting("PrintQtyOnHand", (value) ? "True" : "False");
                    OnPropertyChanged("PrintQtyOnHand");
                }
            }
        }
        public string ScaleX
        {
            get
            {
                // Exposed as a string for an entry field; the stored integer is turned back into
                // text on each read.
                return settingMan.ReadInt("ScaleX").ToString();
            }
            set
            {
                // Compared as text, so "050" differs from a stored "50" and is written back as 50
                // after parsing.
                if (value != ScaleX)
                {
                    int newval = 0;
                    // Non-numeric input is replaced by 100 rather than rejected; for example,
                    // "abc" stores "100".
                    if (!Int32.TryParse(value, out newval))
                    {
                        newval = 100;
                    }
                    settingMan.UpdateSetting("ScaleX", newval.ToString());
                    OnPropertyChanged("ScaleX");
                }
            }
        }
        public string ScaleY
        {
            get
            {
                // Same string-backed handling as ScaleX, on its own key.
                return settingMan.ReadInt("ScaleY").ToString();
            }
            set
            {
                if (value != ScaleY)
                {
                    int newval = 0;
                    if (!Int32.TryParse(value, out newval))
                    {
                        newval = 100;
                    }
                    settingMan.UpdateSetting("ScaleY", newval.ToString());
                    OnPropertyChanged("ScaleY");
                }
            }
        }
        public bool AvoidLogo
        {
            get
            {
                return settingMan.ReadBoolean("ShelfLabelAvoidLogo");
            }
            set
            {
                if (value != AvoidLogo)
                {
                    settingMan.UpdateSetting("ShelfLabelAvoidLogo", (value) ? "True" : "False");
                    OnPropertyChanged("AvoidLogo");
                }
            }
        }

        public string ZebraLabelOriginTop
        {
            get
            {
                // Both origin properties share this one key holding "left,top"; a value with no
                // comma falls back to "0,10", so left reads "0" and top reads "10".
                string location = settingMan.ReadVar("BTLabelOrigin");
                if (!location.Contains(","))
                {
                    location = "0,10";
                }
                // Index 1 is the top part; a stored "5,12" gives "12".
                return location.Split(",")[1];
            }
            set
            {
                if (value != ZebraLabelOriginTop)
                {
                    int newval = 10;
                    // When parsing fails, TryParse sets newval to 0, so non-numeric text stores a
                    // top of 0.
                    bool ok = Int32.TryParse(value, out newval);
                    // The other half is read back through ZebraLabelOriginLeft and rejoined, so
                    // with "5,12" stored, entering 20 saves "5,20".
                    string val = string.Format("{0},{1}", ZebraLabelOriginLeft, newval);
                    settingMan.UpdateSetting("BTLabelOrigin", val);
                    OnPropertyChanged("ZebraLabelOriginTop");
                }
            }
        }
        public string ZebraLabelOriginLeft
        {
            get
            {
                string location = settingMan.ReadVar("BTLabelOrigin");
                if (!location.Contains(","))
                {
                    location = "0,10";
                }
                return location.Split(",")[0];
            }
            set
            {
                if (value != ZebraLabelOriginLeft)
                {
                    int newval = 0;
                    bool ok = Int32.TryParse(value, out newval);
                    // Mirrors the top setter: the current top is kept and only the left part
                    // changes, so "5,12" with a left of 8 becomes "8,12".
                    string val = string.Format("{0},{1}", newval, ZebraLabelOriginTop);
                    settingMan.UpdateSetting("BTLabelOrigin", val);
                    OnPropertyChanged("ZebraLabelOriginLeft");
                }
            }
        }
        public string TopOfFormAdjust
        {
            get
            {
                // Returned exactly as stored, with no default applied.
                return settingMan.ReadVar("BinIPLTopOfFormAdjust");
            }
            set
            {
                if (value != TopOfFormAdjust)
                {
                    int newval = 0;
                    // Only parseable integers are saved; other input is dropped with no write and
                    // no notification.
                    if (Int32.TryParse(value, out newval))
                    {
                        settingMan.UpdateSetting("BinIPLTopOfFormAdjust", newval.ToString());
                        OnPropertyChanged("TopOfFormAdjust");
                    }
                }
            }
        }
        public string LabelTearOffDots
        {
            get
            {
                return settingMan.ReadVar("BinIPLLabelTearOffDots");
            }
            set
            {
                if (value != LabelTearOffDots)
                {
                    int newval = 0;
                    // Uses the same integer-only rule as TopOfFormAdjust.
                    if (Int32.TryParse(value, out newval))
                    {
                        settingMan.UpdateSetting("BinIPLLabelTearOffDots", newval.ToString());
                        OnPropertyChanged("LabelTearOffDots");
                    }
                }
            }
        }

        public bool ReceiveMode
        {
            get
            {
                // Driven by the mode text given to the constructor; the start page passes an empty
                // mode, so both mode flags are false there.
                return DisplayMode.Equals("Receive", StringComparison.CurrentCultureIgnoreCase);
            }
        }
        public bool CountMode
        {
            get
            {
                return DisplayMode.Equals("Count", StringComparison.CurrentCultureIgnoreCase);
            }
        }

        public int ReceiveStepperValue
        {
            get
            {
                // Maps the Receive Assume flags to 0, 1 or 2 through StepperValue.
                return StepperValue("Receive");
            }
            set
            {
                // SetStepperValue already raises ReceiveSettingString, so the caption updates
                // together with the stepper.
                SetStepperValue("Receive", value);
                OnPropertyChanged("ReceiveStepperValue");
            }
        }
        public string ReceiveSettingString
        {
            get
            {
                return SettingString("Receive");
            }
        }

        public bool ReceiveAdd1SecondScan
        {
            get
            {
                return settingMan.ReadBoolean("ReceiveAdd1SecondScan");
            }
            set
            {
                settingMan.UpdateSetting("ReceiveAdd1SecondScan", value.ToString());
                OnPropertyChanged("ReceiveAdd1SecondScan");
            }
        }
        public bool ReceiveShowSpecOrders
        {
            get
            {
                return settingMan.ReadBoolean("ReceiveShowSpecOrders");
            }
            set
            {
                settingMan.UpdateSetting("ReceiveShowSpecOrders", value.ToString());
                OnPropertyChanged("ReceiveShowSpecOrders");
            }
        }
        public bool ReceiveShowPromos
        {
            get
            {
                return settingMan.ReadBoolean("ReceiveShowPromos");
            }
            set
            {
                settingMan.UpdateSetting("ReceiveShowPromos", value.ToString());
                OnPropertyChanged("ReceiveShowPromos");
            }
        }

        public int SKUTimeoutSeconds
        {
            get
            {
                return StepperValue("Receive");
            }
            set
            {
                SetStepperValue("Receive", value);
                OnPropertyChanged("SKUTimeoutSeconds");
            }
        }

        public bool ScannedEqualsCounted
        {
            get
            {
                return settingMan.ReadBoolean("Scanned=Counted"); ;
            }
            set
            {
                settingMan.UpdateSetting("Scanned=Counted", value.ToString());
                OnPropertyChanged("ScannedEqualsCounted");
            }
        }
        public bool AllowPriceChange
        {
            get
            {
                return settingMan.ReadBoolean("AllowPriceChange");
            }
            set
            {
                settingMan.UpdateSetting("AllowPriceChange", value.ToString());
                OnPropertyChanged("AllowPriceChange");
            }
        }
        public bool AlwaysGetSalesStats
        {
            get
            {
                return settingMan.ReadBoolean("AlwaysGetSalesStats");
            }
            set
            {
                settingMan.UpdateSetting("AlwaysGetSalesStats", value.ToString());
                OnPropertyChanged("AlwaysGetSalesStats");
            }
        }
        public bool LiveShowCost
        {
            get
            {
                return settingMan.ReadBoolean("LiveShowCost");
            }
            set
            {
                settingMan.UpdateSetting("LiveShowCost", value.ToString());
                OnPropertyChanged("LiveShowCost");
            }
        }

        public bool MinMaxSideBSide
        {
            get
            {
                return settingMan.ReadBoolean("MinMaxSideBSide");
            }
            set
            {
                settingMan.UpdateSetting("MinMaxSideBSide", value.ToString());
                OnPropertyChanged("MinMaxSideBSide");
            }
        }
        public bool AllowBarcodeReassign
        {
            get
            {
                return settingMan.ReadBoolean("AllowBarcodeReassign");
            }
            set
            {
                settingMan.UpdateSetting("AllowBarcodeReassign", value.ToString());
                OnPropertyChanged("AllowBarcodeReassign");
            }
        }


        public bool CountAdd1SecondScan
        {
            get
            {
                return settingMan.ReadBoolean("CountAdd1SecondScan");
            }
            set
            {
                settingMan.UpdateSetting("CountAdd1SecondScan", value.ToString());
                OnPropertyChanged("CountAdd1SecondScan");
            }
        }

        public bool CountAdd1EnableAudio
        {
            get
            {
                return settingMan.ReadBoolean("CountAdd1EnableAudio");
            }
            set
            {
                settingMan.UpdateSetting("CountAdd1EnableAudio", value.ToString());
                OnPropertyChanged("CountAdd1EnableAudio");
            }
        }
        public int CountStepperValue
        {
            get
            {
                return StepperValue("Count");
            }
            set
            {
                SetStepperValue("Count", value);
                OnPropertyChanged("CountStepperValue");
            }
        }
        public string CountSettingString
        {
            get
            {
                return SettingString("Count");
            }
        }

        public bool OrderAdd1SecondScan
        {
            get
            {
                return settingMan.ReadBoolean("OrderAdd1SecondScan");
            }
            set
            {
                settingMan.UpdateSetting("OrderAdd1SecondScan", value.ToString());
                OnPropertyChanged("OrderAdd1SecondScan");
            }
        }
        public bool OrderAdd1EnableAudio
        {
            get
            {
                return settingMan.ReadBoolean("OrderAdd1EnableAudio");
            }
            set
            {
                settingMan.UpdateSetting("OrderAdd1EnableAudio", value.ToString());
                OnPropertyChanged("OrderAdd1EnableAudio");
            }
        }
       

        public string SettingString(string mode)
        {
            // Assume1 is checked first, so if both flags are true the mode reads as "Set to 1".
            bool assume0 = settingMan.ReadBoolean(mode + "Assume0");
            bool assume1 = settingMan.ReadBoolean(mode + "Assume1");
            if (assume1)
            {
                return "Set to 1";
            }
            if (assume0)
            {
                return "Set to 0";
            }
            // With both flags false the caption is "Set to Correct", matching StepperValue's 2.
            return "Set to Correct";
        }

        /// <summary>
        /// Numeric form of SettingString for a stepper, with the same precedence: 1 when Assume1 is
        /// set, else 0 when Assume0 is set, else 2.
        /// </summary>
        public int StepperValue(string mode)
        {
            bool assume0 = settingMan.ReadBoolean(mode + "Assume0");
            bool assume1 = settingMan.ReadBoolean(mode + "Assume1");
            if (assume1)
            {
                return 1;
            }
            if (assume0)
            {
                return 0;
            }
            return 2; //Correct
        }
        public void SetStepperValue(string mode, int value)
        {
            bool assume0 = false;
            bool assume1 = false;
            // Only 0 and 1 set a flag; 2 or any other number clears both, so StepperValue reads
            // back 2 and the caption becomes "Set to Correct".
            if (value == 1)
            {
                assume1 = true;
            }
            else if (value == 0)
            {
                assume0 = true;
            }
            // Both keys are always written, so the earlier choice is cleared when switching; going
            // from 1 to 0 writes Assume0 True and Assume1 False.
            settingMan.UpdateSetting(mode + "Assume0", assume0.ToString());
            settingMan.UpdateSetting(mode + "Assume1", assume1.ToString());
            // The notified name is built from the mode, so it reaches ReceiveSettingString or
            // CountSettingString only when mode is "Receive" or "Count".
            OnPropertyChanged(mode + "SettingString");
        }



        //barcode printing
        public InventoryItemPlus InvItem
        {
            get
            {
                // Builds a fixed sample item on first read so barcode printing has an item to work
                // with; later reads return the same instance until the setter replaces it.
                if (invItem == null)
                {
                    invItem = new InventoryItemPlus
                    {
                        ItemNumber = "12345678",
                        Description1 = "Round Nose ACME Coyote Anvil",
                        Description2 = "24Lbs Cast Iron Blacksmith",
                        Unit = "EA",
                        Weight = 24.000,
                        Cost1 = 46.50,
                        Cost2 = 47.50,
                        Cost3 = 43.50,
                        Price = 65.99
                    };
                    // invItem is assigned before Barcode is read here, which lets the Barcode
                    // getter copy the sample's item number "12345678".
                    invItem.Barcodes = new System.Collections.Generic.List<Barcode> { Barcode };
                }
                return invItem;
            }
            set
            {
                invItem = value;
                OnPropertyChanged("InvItem");
            }
            }
        public Barcode Barcode
        {
            get
            {
                // Created once on first read and reused after that.
                if (barcode == null)
                {
                    barcode = new Barcode
                    {
                        CodeType = "B",
                        Data = "766565193136",  //CodeType B 12
                        ItemNumber = invItem.ItemNumber
                    };
                }
                return barcode;
            }
            set
            {
                // The notification is raised even when the same instance is assigned again.
                if (barcode != value)
                {
                    barcode = value;
                }
                OnPropertyChanged("Barcode");
            }
        }
        public async Task<bool> ShowFeedBackSettings()
        {
            try
            {

                // A new feedback view model is built on each call, sharing this view model's data
                // layer and navigation.
                ViewModelFeedbackSettings vm = new ViewModelFeedbackSettings(DataSource, Navigation);
                FeedbackSettings w = new FeedbackSettings(vm);
                await Navigation.PushAsync(w);
                return true;

            }
            catch (Exception ex)
            {
                // Failures are reported through DataStatus, and the method returns false instead
                // of throwing.
                DataStatus = "Error:" + ex.ToString();
            }
            return false;
        }

    }


}
