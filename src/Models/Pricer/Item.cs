/*
 * Models a priced item exchanged as JSON, where only a few members are serialized directly and
 * most details travel inside the Properties string dictionary. Reading Properties packs
 * JSON-ignored fields into named keys: secondary name, UPC, unit, location, stock levels and sale
 * price. Assigning Properties unpacks them through Get<T> and works out OnPromo from the sale
 * price and Price. Equals and GetHashCode cover the identifying and pricing fields. Differences
 * builds a short text listing the fields that differ between two items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Globalization;
using System.Xml.Serialization;
using System.ComponentModel;

namespace LanvaTix.Models.Pricer
{
    public class Item : INotifyPropertyChanged
    {
        [JsonIgnore]
        public int LastRequestId;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with an empty name, which binding clients take to mean that every
        /// property changed.
        /// </summary>
        void OnPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(String.Empty));
            }
        }

        public Item()
        { }

        [JsonIgnore]
        public string Comment { get; set; }

        public string ItemId { get; set; }

        public string ItemName { get; set; }

        [JsonIgnore]
        public string ItemName2 { get; set; }

        [JsonIgnore]
        public string Primary_UPC { get; set; } = "";

        [JsonIgnore]
        public string Partial
        {
            get
            {
                // For a 12- or 13-digit all-numeric UPC, returns the six digits that end just
                // before the last digit; for example, "012345678905" gives Substring(5, 6), which
                // is "567890". Any other value gives an empty string.
                if (Primary_UPC != null && Primary_UPC.Length >= 12 && Primary_UPC.Length <= 13 && Primary_UPC.All(char.IsDigit))
                {
                    return Primary_UPC.Substring(Primary_UPC.Length - 7, 6);
                }
                return "";
            }
        }
        [JsonIgnore]
        public string Unit { get; set; }


        public double? Price { get; set; }

        [JsonIgnore]
        public string SavingsText { get; set; }



        [JsonIgnore]
        public double? RegPrice { get; set; }

        [JsonIgnore]
        public double? PromoPrice { get; set; }
        [JsonIgnore]
        public bool OnPromo { get; set; }
        [JsonIgnore]
        public string PresentationStyle { get; set; }

        /// <summary>
        /// Serialized in place of OnPromo: true maps to "PROMOTION" and false to "NORMAL".
        /// Assigning any string other than "PROMOTION" clears OnPromo.
        /// </summary>
        public string Presentation
        {
            get
            {
                return OnPromo ? "PROMOTION" : "NORMAL";
            }
            set
            {
                OnPromo = (value == "PROMOTION");
            }
        }

        [JsonIgnore]
        public string PromoName { get; set; }

        [JsonIgnore]
        public string PromoCode { get; set; }

        [JsonIgnore]
        public double? QOH { get; set; }

        [JsonIgnore]
        public double? Min { get; set; }

        [JsonIgnore]
        public double? Max { get; set; }

        [JsonIgnore]
        public string RetLoc { get; set; }

        [JsonIgnore]
        public string ItemGroup { get; set; } = "";

        [JsonIgnore]
        public string Department { get; set; } = "";

        public string LastUpdated { get; set; }
        [JsonIgnore]
        public DateTime PromoEnd { get; set; } = DateTime.MinValue;


        [JsonIgnore]
        public DateTime? LastUpdatedDateTime
        {
            get
            {
                if (string.IsNullOrEmpty(LastUpdated))
                {
                    return null;
                }
                // Only the text before the first '[' is parsed, using the invariant culture and
                // treating the time as local. A failed parse leaves changeDate at
                // DateTime.MinValue, so the result is null only when LastUpdated is null or empty.
                var changeDateString = LastUpdated.Split('[')[0];
                DateTime.TryParse(
                    changeDateString,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeLocal,
                    out DateTime changeDate);
                return changeDate;
            }
        }
        public string ValidFrom { get; set; }

        private List<string> sics;
        /// <summary>
        /// The getter creates an empty list only when none has been assigned; assigned values
        /// are returned.
        /// </summary>
        public List<string> Sics { get { if (sics == null) sics = new List<string>(); return sics; } set { sics = value; } }

        private Dictionary<string, string> properties;

        /// <summary>
        /// Replace makes Json.NET build a new dictionary and pass it to the setter. Without it, the
        /// deserializer would fill the dictionary returned by the getter instead of calling the
        /// setter, and the fields below would not be updated.
        /// </summary>
        [XmlIgnore]
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public Dictionary<string, string> Properties
        {
            get
            {
                if (properties == null)
                    properties = new Dictionary<string, string>();

                // The dictionary is filled from the fields only while it is empty, so once it has
                // been read, later field changes do not show up here. Null fields are stored as
                // null values, and numbers are written with the invariant culture.
                if (properties.Count == 0)
                {
                    properties.Add("SECONDARY_DESC", ItemName2);
                    properties.Add("PRIMARY_UPC", Primary_UPC);
                    properties.Add("UOM", Unit);
                    properties.Add("LOCATION", RetLoc);
                    properties.Add("INVENTORY", QOH?.ToString(CultureInfo.InvariantCulture));
                    properties.Add("QMIN", Min?.ToString(CultureInfo.InvariantCulture));
                    properties.Add("QMAX", Max?.ToString(CultureInfo.InvariantCulture));
                    properties.Add("SALE_PRICE", PromoPrice?.ToString(CultureInfo.InvariantCulture));
                }
                return properties;
            }
            set
            {
                // The field is assigned before the Get calls because Get reads the properties
                // field rather than its props argument. Assigning null yields an empty dictionary
                // and leaves every field unchanged.
                properties = value;

                if (properties == null)
                {
                    properties = new Dictionary<string, string>();
                    return;
                }

                ItemName2 = Get<string>("SECONDARY_DESC", properties);
                Primary_UPC = Get<string>("PRIMARY_UPC", properties);
                Unit = Get<string>("UOM", properties);
                RetLoc = Get<string>("LOCATION", properties);
                // A missing or unparsable stock value comes back as default(double), which is 0,
                // not null. SALE_PRICE is read as double?, so it stays null when absent.
                QOH = Get<double>("INVENTORY", properties);
                Min = Get<double>("QMIN", properties);
                Max = Get<double>("QMAX", properties);
                PromoPrice = Get<Double?>("SALE_PRICE", properties);
                // A sale price of 0 counts as no sale price.
                if (PromoPrice == 0)
                {
                    PromoPrice = null;
                }
                // OnPromo changes only when both prices are known, and becomes true when they
                // differ by more than 0.01. For example, Price 2.99 with SALE_PRICE 2.49 gives
                // true, and 2.99 with 2.99 gives false. Json.NET sets members in the order they
                // appear, so Price must already be set when Properties arrives for this check to
                // run.
                if (PromoPrice != null)
                {
                    if (Price != null)
                    {
                        OnPromo = Math.Abs((double)Price - (double)PromoPrice) > 0.01;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up keyname and converts its text to T, choosing the branch by comparing typeof(T)
        /// in each case guard. Missing keys and failed parses fall through to default(T): null for
        /// string and nullable types, and 0 or MinValue otherwise. The int, decimal and DateTime
        /// branches parse with the current culture, unlike the double branches.
        /// </summary>
        private T Get<T>(string keyname, Dictionary<string, string> props)
        {
            string stringvalue = "";
            switch (typeof(T))
            {
                case Type _ when typeof(T) == typeof(string):
                    if (properties.TryGetValue(keyname, out stringvalue))
                    {
                        return (T)(object)stringvalue;
                    }
                    break;

                case Type intType when intType == typeof(int):
                    if (properties.TryGetValue(keyname, out stringvalue))
                    {
                        if (int.TryParse(stringvalue, out int i))
                        {
                            return (T)(object)i;
                        }
                    }
                    break;

                case Type decimalType when decimalType == typeof(decimal):
                    if (properties.TryGetValue(keyname, out stringvalue))
                    {
                        if (decimal.TryParse(stringvalue, out decimal i))
                        {
                            return (T)(object)i;
                        }
                    }
                    break;
                case Type doubleType when doubleType == typeof(double):
                    if (properties.TryGetValue(keyname, out stringvalue))
                    {
                        if (double.TryParse(stringvalue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double i))
                        {
                            return (T)(object)i;
                        }
                    }
                    break;

                // TryParse uses the invariant culture, matching how these values are written.
                case Type _ when typeof(T) == typeof(double?):
                    if (properties.TryGetValue(keyname, out stringvalue))
                    {
                        if (double.TryParse(stringvalue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double i))
                        {
                            return (T)(object)i;
                        }
                    }
                    break;

                case Type doubleType when doubleType == typeof(DateTime):
                    if (properties.TryGetValue(keyname, out stringvalue))
                    {
                        if (DateTime.TryParse(stringvalue, out DateTime i))
                        {
                            return (T)(object)i;
                        }
                    }
                    break;
                case Type doubleType when doubleType == typeof(DateTime?):
                    if (properties.TryGetValue(keyname, out stringvalue))
                    {
                        if (DateTime.TryParse(stringvalue, out DateTime i))
                        {
                            return (T)(object)i;
                        }
                    }
                    break;


                default:
                    // Any other T receives the raw string through a cast, which succeeds only when
                    // T can hold a string, such as object.
                    if (properties.TryGetValue(keyname, out stringvalue))
                    {
                        return (T)(object)stringvalue;
                    }
                    break;
            }


            return default(T);
        }

        /// <summary>
        /// Equal items have the same runtime type and match on ItemId, both names, UPC, unit,
        /// Price, PromoPrice and OnPromo. Strings are compared ordinally, with null treated as
        /// empty.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if ((obj == null) || (GetType() != obj.GetType()))
            {
                return false;
            }
            var i = (Item)obj;
            return StringEquals(ItemId, i.ItemId)
                && StringEquals(ItemName, i.ItemName)
                && StringEquals(ItemName2, i.ItemName2)
                && StringEquals(Primary_UPC, i.Primary_UPC)
                && StringEquals(Unit, i.Unit)
                && Price == i.Price
                && PromoPrice == i.PromoPrice
                && OnPromo == i.OnPromo;
        }

        bool StringEquals(string a, string b)
        {
            return String.Equals((a ?? String.Empty), (b ?? String.Empty), StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // Combines the same fields as Equals using the 17 and 23 multipliers, with ItemId
            // lowercased before hashing. Unchecked lets the running value wrap on overflow instead
            // of throwing.
            int hash = 17; // Initial value

            unchecked
            {
                hash = hash * 23 + (this.ItemId?.ToLowerInvariant().GetHashCode() ?? 0);
                hash = hash * 23 + (ItemName?.GetHashCode() ?? 0);
                hash = hash * 23 + (ItemName2?.GetHashCode() ?? 0);
                hash = hash * 23 + (Primary_UPC?.GetHashCode() ?? 0);
                hash = hash * 23 + (Unit?.GetHashCode() ?? 0);
                hash = hash * 23 + (Price?.GetHashCode() ?? 0);
                hash = hash * 23 + (PromoPrice?.GetHashCode() ?? 0);
                hash = hash * 23 + OnPromo.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// These flags and timestamps are kept out of JSON and out of Equals and GetHashCode, so
        /// setting them never changes equality.
        /// </summary>
        [JsonIgnore]
        public bool DeletedFromWeb { get; set; }

        [JsonIgnore]
        public bool NeedsWebUpdate { get; set; }

        [JsonIgnore]
        public DateTime UpdatedFromCashierProAt { get; set; } = DateTime.MinValue;

        [JsonIgnore]
        public DateTime UpdatedToWebAt { get; set; } = DateTime.MinValue;

        [JsonIgnore]
        public string LastAction { get; set; } = "";

        [JsonIgnore]
        public bool DoesNotExistinCP { get; set; }

        public List<Link> Links { get; set; } = new List<Link>();

        /// <summary>
        /// The setter discards any value, and the getter returns the first link's barcode, or an
        /// empty string when there are no links.
        /// </summary>
        [JsonIgnore]
        public string LinkedBarcode
        {
            get
            {
                return FirstLink != null ? FirstLink.Barcode : "";
            }
            set { }
        }

        [JsonIgnore]
        public Link FirstLink { get => Links != null && Links.Count > 0 ? Links[0] : null; }

        /// <summary>
        /// Returns space-separated tokens such as Prc'1.99'&lt;&gt;'2.49' for name, promo flag,
        /// sale price and price. When includeAllProperties is true it also compares UPC, unit and
        /// presentation style. An empty string means all compared fields match. It changes both
        /// items by turning a null PromoPrice into 0, so afterwards a null and a zero sale price
        /// compare as equal.
        /// </summary>
        public string Differences(Item compareTo, bool includeAllProperties)
        {
            try
            {
                if (compareTo == null) return "Null compare";
                if (PromoPrice == null) { PromoPrice = 0; }
                if (compareTo.PromoPrice == null) { compareTo.PromoPrice = 0; }

                bool sameName1 = (compareTo.ItemName == this.ItemName);
                bool sameName2 = (compareTo.ItemName2 == this.ItemName2);
                bool sameUPC = (compareTo.Primary_UPC == this.Primary_UPC);
                bool sameOnPromo = (compareTo.OnPromo == this.OnPromo);
                bool samePrPrice = (compareTo.PromoPrice == this.PromoPrice);
                bool samePrice = (compareTo.Price == this.Price);
                bool sameUnit = (compareTo.Unit == this.Unit);
                bool sameStyle = (compareTo.PresentationStyle == this.PresentationStyle);

                string result = "";

                if (!sameName1) result += "Nm'" + this.ItemName + "'<>'" + compareTo.ItemName + "' ";
                if (!sameOnPromo) result += $"OnPr'{OnPromo}'<>'{compareTo.OnPromo}' ";


                if (!samePrPrice) result += $"PrPr'{PromoPrice}'<>'{compareTo.PromoPrice}' ";


                if (!samePrice) result += $"Prc'{Price}'<>'{compareTo.Price}' ";

                if (includeAllProperties)
                {
                    if (!sameUPC) result += "UPC'" + this.Primary_UPC + "'<>'" + compareTo.Primary_UPC + "' ";
                    if (!sameUnit) result += "Un'" + this.Unit + "'<>'" + compareTo.Unit + "' ";
                    if (!sameStyle) result += "Psty'" + this.PresentationStyle + "'<>'" + compareTo.PresentationStyle + "' ";
                }

                return result;
            }
            catch (Exception e)
            {
                return e.Message;
            }

        } // Differences

    }
}
