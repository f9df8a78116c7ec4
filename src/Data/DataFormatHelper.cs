/*
 * Converts values between .NET types and the text forms used to build SQL statements and to
 * exchange data. DTO_Serializer turns a ClientDTO into XML bytes and back through one shared
 * XmlSerializer that is told which model types the DTO may carry. DataFormatHelper holds static
 * helpers that parse fixed-layout date strings, floor dates at MinimumDate, escape and quote
 * literals, and reshape column names. Its AddValue and ColumnAssign overloads append to
 * caller-owned strings passed by ref, so a caller builds a field list and a value list by calling
 * them in matching order. DeepClone copies an object graph by a DataContractSerializer round trip.
 */
namespace LanvaTix.Data
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Globalization;
    using Pricer = LanvaTix.Models.Pricer;

    static class DTO_Serializer
    {
        /// <summary>
        /// Lists the extra types, including the generic List forms, that the XmlSerializer must
        /// know about to handle members whose runtime type differs from their declared type. A new
        /// array is built on each read, but it is read only once, when ClientSerializer is created.
        /// </summary>
        private static Type[] TypeArray
        {
            get
            {
                return new Type[]{typeof(LanvaTix.Models.BuyGuideLine), typeof(System.Collections.Generic.List<LanvaTix.Models.BuyGuideLine>),
                                typeof(LanvaTix.Models.Barcode), typeof(System.Collections.Generic.List<LanvaTix.Models.Barcode>), typeof(LanvaTix.Models.InventoryItemPlus),
                                typeof(LanvaTix.Models.InventoryPair), typeof(LanvaTix.Models.InventoryImage),
                                typeof(LanvaTix.Models.ItemslsPlus),
                                typeof(LanvaTix.Models.Employee), typeof(LanvaTix.Models.RetailLocation), typeof(LanvaTix.Models.Setting), typeof(LanvaTix.Models.AdjustmentReason),
                                typeof(LanvaTix.Models.Season),
                                typeof(LanvaTix.Models.VendorSummary), typeof(LanvaTix.Models.VendorItemPlus),
                                typeof(LanvaTix.Models.OrderSummary), typeof(LanvaTix.Models.Order),
                                typeof(LanvaTix.Models.PalmItem),
                                typeof(LanvaTix.Models.CommandMessage), typeof(LanvaTix.Models.CountHeaderPlus),
                                typeof(LanvaTix.Models.CountDetailPlus), typeof(LanvaTix.Models.StoreInfo),
                                typeof(Pricer.Item), typeof(Pricer.Link), typeof(Pricer.Label), typeof(Pricer.PricerWebSettings)};
            }
        }

        /// <summary>
        /// Built once at type initialisation and reused by both methods below. Writing a DTO that
        /// holds a type the serializer was not told about fails with an InvalidOperationException.
        /// </summary>
        private static readonly System.Xml.Serialization.XmlSerializer ClientSerializer =
            new System.Xml.Serialization.XmlSerializer(typeof(LanvaTix.Models.ClientDTO), TypeArray);

        /// <summary>
        /// Writes the XML into a memory stream and returns a copy of its contents, so the bytes
        /// outlive the disposed stream.
        /// </summary>
        public static byte[] SerializeToByteArray(LanvaTix.Models.ClientDTO cdt)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // One serializer built with the extra-types overload is shared by all calls.
                ClientSerializer.Serialize(stream, cdt);
                return stream.ToArray();
            }
        }
        public static LanvaTix.Models.ClientDTO Deserialize(byte[] bytes)
        {
            using (var stream = new System.IO.MemoryStream(bytes))
            {
                // The 'as' cast yields null rather than throwing if the result is not a ClientDTO,
                // while XML that does not parse throws InvalidOperationException from Deserialize.
                return ClientSerializer.Deserialize(stream) as LanvaTix.Models.ClientDTO;
            }
        }
    }

    class DataFormatHelper
    {
        /// <summary>
        /// Lower bound that SQLFloorDate clamps to, matching the year-1753 default the parsers
        /// below start from and the earliest value SQL Server's datetime type accepts. The public
        /// setter means changing it changes SQLFloorDate's result everywhere.
        /// </summary>
        public static DateTime MinimumDate { get; set; } = new DateTime(1753, 1, 1);

        /// <summary>
        /// Returns the current-culture text of a DateTime value, and an empty string for null or
        /// for any other type.
        /// </summary>
        public static string NoDBNullString(object Value)
        {
            string retvalue = "";
            if (Value != null)
            {
                if (Value is DateTime)
                {
                    retvalue = (Value as DateTime?).ToString();
                }
            }

            return retvalue;
        }

        /// <summary>
        /// Converts with the invariant culture, so "3.5" parses as 3.5 in any locale, while null,
        /// DBNull and the empty string all give 0. A failure is rethrown as a plain Exception whose
        /// message names the input, e.g. "abc" gives "Unable to parse abc as double:" followed by
        /// the inner message.
        /// </summary>
        public static double NoDBNullDouble(object value)
        {
            double result = 0;

            try
            {
                if (value != null && value != DBNull.Value)
                {
                    if (value.GetType().ToString() == "System.String")
                    {

                        string strvalue = (string)value;
                        if (strvalue.Length > 0)
                        {
                            result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        }
                    }
                    else
                    {
                        result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to parse " + value?.ToString() + " as double:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Reads fixed character positions: month from characters 0-1, day from 3-4 and year from
        /// 6-9. The separators are never checked. Input shorter than 8 characters gives the
        /// year-1753 default.
        /// </summary>
        public static DateTime DateFromStringMMDDYYYY(string dateString)
        {
            int year = 1753;
            int month = 1;
            int day = 1;

            if (dateString.Length >= 8)
            {
                year = int.Parse(dateString.Substring(6, 4));
                month = int.Parse(dateString.Substring(0, 2));
                day = int.Parse(dateString.Substring(3, 2));
            }
            return new DateTime(year, month, day);

        }

        public static string DateToStringMMDDYYYY(DateTime dateValue)
        {
            return dateValue.ToString("MM/dd/yyyy");
        }

        /// <summary>
        /// Picks the layout by length. 8 is yyyymmdd, 14 adds hhmmss, and 10 is MM/DD/YYYY read by
        /// position. Any other length returns the year-1753 default unchanged. For a 14-character
        /// string the year is characters 0-3, month 4-5, day 6-7, hour 8-9, minute 10-11 and second
        /// 12-13.
        /// </summary>
        public static DateTime DateFromString(string dateString)
        {
            int year = 1753;
            int month = 1;
            int day = 1;

            DateTime result = new DateTime(year, month, day);

            try
            {
                if (dateString.Length >= 8)
                { //year is first, and , either yyyymmdd or yyyymmddhhmmss

                    if (dateString.Length == 8 || dateString.Length == 14)
                    {

                        year = int.Parse(dateString.Substring(0, 4));
                        month = int.Parse(dateString.Substring(4, 2));
                        day = int.Parse(dateString.Substring(6, 2));
                        result = new DateTime(year, month, day);

                        if (dateString.Length == 14)
                        { //contains time
                            int hour = int.Parse(dateString.Substring(8, 2));
                            int minute = int.Parse(dateString.Substring(10, 2));
                            int second = int.Parse(dateString.Substring(12, 2));
                            result = new DateTime(year, month, day, hour, minute, second);
                        }
                    }
                    else if (dateString.Length == 10)
                    { //month is first with slashes
                        year = int.Parse(dateString.Substring(6, 4));
                        month = int.Parse(dateString.Substring(0, 2));
                        day = int.Parse(dateString.Substring(3, 2));
                        result = new DateTime(year, month, day);
                    }
                }
                return result;
            }
            catch (Exception)
            {
                // Any parse or range failure, including a null string, becomes an
                // ArgumentException that names the input, and the original exception is not kept
                // as its inner exception.
                throw new ArgumentException("Invalid date:(yyyymmdd):" + dateString);
            }
        }

        /// <summary>
        /// Writes the 14-character, 24-hour layout that DateFromString reads back.
        /// </summary>
        public static string DateTimetoString(DateTime datevalue)
        {
            try
            {
                return datevalue.ToString("yyyyMMddHHmmss");
            }
            catch (Exception ex)
            {
                throw (new ArgumentException("Invalid Date: " + ex.Message));
            }
        }

        /// <summary>
        /// Writes the 8-character layout that DateFromString reads back.
        /// </summary>
        public static string DatetoString(DateTime datevalue)
        {
            try
            {
                return datevalue.ToString("yyyyMMdd");
            }
            catch (Exception ex)
            {
                throw (new ArgumentException("Invalid Date: " + ex.Message));
            }
        }

        /// <summary>
        /// Maps null, DBNull, any non-DateTime value and any date earlier than MinimumDate to
        /// MinimumDate. Every other DateTime passes through unchanged.
        /// </summary>
        public static DateTime SQLFloorDate(object dateValue)
        {
            if (dateValue == null) { return DataFormatHelper.MinimumDate; }
            if (dateValue == DBNull.Value) { return DataFormatHelper.MinimumDate; }

            if (dateValue is DateTime)
            {
                if ((DateTime)dateValue < DataFormatHelper.MinimumDate)
                {
                    return DataFormatHelper.MinimumDate;
                }
                else
                {
                    return (DateTime)dateValue;
                }
            }
            else
            {
                return DataFormatHelper.MinimumDate;
            }
        }

        /// <summary>
        /// Doubles both quote characters, so a'b"c becomes a''b""c.
        /// </summary>
        public static string EscapePunctt(string inputvalue)
        {
            return inputvalue.Replace("'", "''").Replace("\"", "\"\"");
        }

        /// <summary>
        /// Null and empty input both give an empty string. Otherwise each single quote is doubled,
        /// so it's becomes it''s.
        /// </summary>
        public static string EscapeSingleQuote(string value)
        {
            string returnvalue = "";
            if (value != null && value.Length > 0)
            {
                returnvalue = value.Replace("'", "''");
            }

            return returnvalue;
        }

        /// <summary>
        /// Doubles the single quotes and then wraps the whole text in single quotes, so it's
        /// becomes 'it''s'.
        /// </summary>
        public static string EscapeSingleQuoteWQuotes(string inputvalue)
        {
            return "'" + inputvalue.Replace("'", "''") + "'";
        }

        /// <summary>
        /// A name with a hyphen is wrapped in double quotes so it reads as one identifier, and
        /// other names are returned as given. ProgressDashes applies the same rule.
        /// </summary>
        public static string NameQuoted(string name)
        {
            if (name.Contains("-"))
            {
                return '"' + name + '"';
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// Returns a quoted yyyy-MM-dd literal with the time dropped, or the bare keyword NULL for
        /// null or DateTime.MinValue. Every DateTime AddValue overload goes through here, so a
        /// default DateTime is written as NULL.
        /// </summary>
        public static string SQL92DateStringWQuotes(DateTime? nullabledatevalue)
        {
            if (nullabledatevalue == null) return "NULL";

            if (nullabledatevalue.HasValue)
            {
                // Detects default(DateTime) by comparing with DateTime.MinValue.
                if (nullabledatevalue.Value == DateTime.MinValue)
                {
                    return "NULL";
                }
                else
                {
                    DateTime datevalue = (DateTime)nullabledatevalue;
                    return "'" + datevalue.ToString("yyyy-MM-dd") + "'";
                }
            }
            else
            {
                return "NULL";
            }
        }

        /// <summary>
        /// Follows the same rules as SQL92DateStringWQuotes but adds no quotes, and returns "?"
        /// where that method returns NULL.
        /// </summary>
        public static string SQL92DateString(DateTime? nullabledateValue)
        {
            if (nullabledateValue == null) return "?";

            if (nullabledateValue.HasValue)
            {
                if (nullabledateValue.Value == DateTime.MinValue)
                {
                    return "?";
                }
                else
                {
                    DateTime datevalue = (DateTime)nullabledateValue;
                    return datevalue.ToString("yyyy-MM-dd");
                }
            }
            else
            {
                return "?";
            }
        }

        /// <summary>
        /// Gives seconds since midnight, rounded by Convert.ToInt32, so 01:02:03 gives 3723.
        /// SetProgressDateComponents truncates instead, so a time of 3723.6 seconds gives 3724 here
        /// and 3723 there.
        /// </summary>
        public static int SQL92TimeInteger(DateTime datevalue)
        {
            return Convert.ToInt32(datevalue.TimeOfDay.TotalSeconds);
        }

        /// <summary>
        /// Splits on '/' and reads parts a/b/c as month a and day b when monthFirst is true, else
        /// as day a and month b; c is always the year. timeObject seconds are then added. Input
        /// without '/', a null string, fewer than three parts or an invalid date all return
        /// DateTime.MinValue because the exception is swallowed.
        /// </summary>
        public static DateTime DateFromString(string dateString, int timeObject, bool monthFirst)
        {
            DateTime dateFromStringReturn = DateTime.MinValue;
            try
            {
                if (dateString.Contains("/"))
                {

                    var parsedDate = dateString.Split('/');
                    List<int> intList = new List<int>();
                    foreach (string item in parsedDate)
                    {
                        intList.Add(int.Parse(item));
                    }
                    if (monthFirst)
                    {
                        dateFromStringReturn = new DateTime(intList[2], intList[0], intList[1]).AddSeconds(timeObject);
                    }
                    else
                    {
                        dateFromStringReturn = new DateTime(intList[2], intList[1], intList[0]).AddSeconds(timeObject);
                    }
                }
            }
            catch (Exception)
            {
            }

            return dateFromStringReturn;
        }

        /// <summary>
        /// Rebuilds a full DateTime from a date and a seconds-since-midnight count, reversing
        /// SetProgressDateComponents. Any time already on dateObject is dropped first, and a result
        /// past DateTime.MaxValue returns DateTime.MinValue instead of throwing.
        /// </summary>
        public static DateTime DateFromProgressComponents(DateTime dateObject, int timeObject)
        {
            DateTime returnDateFromComponentsValue = DateTime.MinValue;
            try
            {
                returnDateFromComponentsValue = dateObject.Date.AddSeconds(timeObject);
            }
            catch (Exception)
            {
            }

            return returnDateFromComponentsValue;
        }

        /// <summary>
        /// Splits fullDate into its midnight date and its whole seconds since midnight, dropping
        /// any fraction, and writes both through the ref parameters. DateFromProgressComponents
        /// rebuilds the value to the second.
        /// </summary>
        public static void SetProgressDateComponents(DateTime fullDate, ref DateTime partialdateObject, ref int timeObject)
        {
            try
            {
                DateTime fulldate = fullDate;
                partialdateObject = fulldate.Date;
                timeObject = (int)fulldate.TimeOfDay.TotalSeconds;
            }
            catch (Exception ex)
            {
                throw (new Exception("Set Progress date components: Unable to parse full date value: " + ex.ToString()));
            }

        }

        /// <summary>
        /// Uses the same 1/0 encoding that the bool AddValue and ColumnAssign overloads write.
        /// </summary>
        public static string SQL92Boolean(bool value)
        {
            return value ? "1" : "0";
        }

        public static string ProgressDashes(string inputString)
        {
            if (inputString.Contains("-"))
            {
                inputString = '"' + inputString + '"';
            }
            return inputString;
        }

        /// <summary>
        /// Turns a hyphenated name into Pascal case: item-desc becomes "Item Desc" after
        /// ToTitleCase, then ProgressRemovePunct joins it into ItemDesc. Underscores are replaced
        /// only when the name also has a hyphen. ToTitleCase leaves all-capital words alone, so
        /// ITEM-DESC gives ITEMDESC. The en-US culture is created with user overrides off, so
        /// casing does not follow machine settings.
        /// </summary>
        public static string ProgressTitleCase(string inputString)
        {
            TextInfo ti = new CultureInfo("en-US", false).TextInfo;
            if (inputString.Contains("-"))
            {
                inputString = inputString.Replace("-", " ").Replace("_", " ");
            }
            inputString = ProgressRemovePunct(ti.ToTitleCase(inputString));
            return inputString;
        }

        /// <summary>
        /// Applies the ProgressTitleCase steps, then lowers the first character, so item-desc
        /// becomes itemDesc.
        /// </summary>
        public static string ProgressCamelCase(string inputString)
        {
            TextInfo ti = new CultureInfo("en-US", false).TextInfo;
            if (inputString.Contains("-"))
            {
                inputString = inputString.Replace("-", " ").Replace("_", " ");
            }
            inputString = ProgressRemovePunct(ti.ToTitleCase(inputString));
            inputString = inputString.Substring(0, 1).ToLower() + inputString.Substring(1);
            return inputString;
        }

        /// <summary>
        /// Each '%' becomes the word Percent, and hyphens and spaces are then removed, so "disc %"
        /// gives discPercent.
        /// </summary>
        public static string ProgressRemovePunct(string inputString)
        {
            return inputString.Replace("%", "Percent").Replace("-", "").Replace(" ", "");
        }

        /// <summary>
        /// Keeps each character that int.TryParse accepts on its own, which is a single digit, so
        /// "A1-B2 3" gives "123". Signs and spaces fail alone and are dropped. Null gives an empty
        /// string.
        /// </summary>
        public static string StripNonNumeric(string value)
        {
            string myvalue = "";
            if (value != null)
            {
                for (int c = 0; c < value.Length; c++)
                {
                    string nextCharacter = value.Substring(c, 1);
                    if (int.TryParse(nextCharacter, out _))
                    {
                        myvalue += nextCharacter;
                    }
                }
            }
            return myvalue;
        }

        /// <summary>
        /// Replaces a trailing "id" in any letter case with IdString, so CustomerID becomes
        /// CustomerIdString and a bare "id" becomes IdString.
        /// </summary>
        public static string ProgressChangeIDtoString(string inputString)
        {
            if (inputString.ToLower().EndsWith("id"))
            {
                inputString = inputString.Substring(0, inputString.Length - 2) + "IdString";
            }
            return inputString;
        }

        /// <summary>
        /// Replaces every occurrence, not only whole words, so SubClass becomes SubClassification
        /// and Selection becomes ASelection.
        /// </summary>
        public static string ProgressReplaceKeywords(string inputString)
        {
            return inputString.Replace("Class", "Classification").Replace("Select", "ASelect");
        }

        /// <summary>
        /// Unlike the other members this is an instance method. It returns a string value as is,
        /// and an empty string for null, DBNull or any non-string value, because the failed cast is
        /// swallowed.
        /// </summary>
        public string NoDbNull(object value)
        {
            string myresult = "";
            try
            {
                if (value != null && value != DBNull.Value)
                {
                    myresult = (string)value;
                }
            }
            catch (Exception)
            {
            }
            return myresult;
        }

        /// <summary>
        /// Returns the table hint with a leading space, so it can be appended straight after a
        /// table name.
        /// </summary>
        public static string WithNoLock()
        {
            return " WITH (NOLOCK)";
        }



        //methods for buider object long form insert queries
        public static void AddValue(ref string fields, string fieldname, ref string values, string value)
        {
            // Appends the double-quoted field name and a comma to fields, and the escaped,
            // single-quoted value and a comma to values. Callers must call the overloads in the
            // same order for both lists, and each list is left ending in a comma.
            fields += '"' + fieldname + "\",";
            values += "'" + EscapeSingleQuote(value) + "',";
        }

        /// <summary>
        /// The non-string overloads write the value unquoted: a bool as 1 or 0, numbers in the
        /// invariant culture, and dates through SQL92DateStringWQuotes.
        /// </summary>
        public static void AddValue(ref string fields, string fieldname, ref string query, bool value)
        {
            fields += '"' + fieldname + "\",";
            query += (value ? "1" : "0") + ",";
        }

        public static void AddValue(ref string fields, string fieldname, ref string query, int value)
        {
            fields += '"' + fieldname + "\",";
            query += value.ToString() + ",";
        }

        public static void AddValue(ref string fields, string fieldname, ref string query, double value)
        {
            fields += '"' + fieldname + "\",";
            // Uses the invariant culture so the decimal separator is always a dot.
            query += value.ToString(CultureInfo.InvariantCulture) + ",";
        }

        public static void AddValue(ref string fields, string fieldname, ref string query, decimal value)
        {
            fields += '"' + fieldname + "\",";
            // With the invariant culture, 1234.5m is written as 1234.5 and never as 1234,5.
            query += value.ToString(CultureInfo.InvariantCulture) + ",";
        }

        public static void AddValue(ref string fields, string fieldname, ref string query, DateTime value)
        {
            fields += '"' + fieldname + "\",";
            // The time part is dropped, and a default DateTime is written as NULL.
            query += SQL92DateStringWQuotes(value) + ",";
        }

        public static void AddValue(ref string fields, string fieldname, ref string query, DateTime? value)
        {
            fields += '"' + fieldname + "\",";
            query += SQL92DateStringWQuotes(value) + ",";
        }

        /// <summary>
        /// The overloads without a field name append only a value and a comma, for value lists
        /// built without a field list.
        /// </summary>
        public static void AddValue(ref string query, bool value)
        {
            query += (value ? "1" : "0") + ",";
        }

        public static void AddValue(ref string query, int value)
        {
            query += value.ToString() + ",";
        }

        public static void AddValue(ref string query, double value)
        {
            query += value.ToString(CultureInfo.InvariantCulture) + ",";
        }

        public static void AddValue(ref string query, DateTime value)
        {
            query += SQL92DateStringWQuotes(value) + ",";
        }

        public static void AddValue(ref string query, DateTime? value)
        {
            query += SQL92DateStringWQuotes(value) + ",";
        }

        public static void ColumnAssign(ref string query, string columnname, string value)
        {
            // Writes 'column'= 'value'. Only this string overload appends a comma, so callers
            // mixing in the bool, int or double overloads must add their own separators.
            query += "'" + columnname + "'= " + DataFormatHelper.EscapeSingleQuoteWQuotes(value) + ",";
        }

        public static void ColumnAssign(ref string query, string columnname, bool value)
        {
            query += "'" + columnname + "'= " + (value ? "1" : "0");
        }
        public static void ColumnAssign(ref string query, string columnname, int value)
        {
            query += "'" + columnname + "'= " + value.ToString();
        }
        public static void ColumnAssign(ref string query, string columnname, double value)
        {
            query += "'" + columnname + "'= " + value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes obj with a DataContractSerializer and reads it back from the same stream, so the
        /// copy shares no references with the original. PreserveObjectReferences keeps shared and
        /// cyclic references intact within the copy. The runtime type is used so a derived object
        /// is not cut down to T.
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                var serializer = new System.Runtime.Serialization.DataContractSerializer(obj == null ? typeof(T) : obj.GetType(),
                    new System.Runtime.Serialization.DataContractSerializerSettings { PreserveObjectReferences = true });
                serializer.WriteObject(ms, obj);
                // Rewinds the stream so ReadObject starts from the first byte written.
                ms.Position = 0;

                return (T)serializer.ReadObject(ms);
            }
        }

        /// <summary>
        /// Finds the first argument that starts with key, using a case-sensitive, culture-aware
        /// match, and returns the text between its first and second colons. So key "port" with
        /// "port:8080" gives "8080", and "port:a:b" gives "a". No match, or a match without a
        /// colon, gives an empty string.
        /// </summary>
        public static string ArgumentValue(string key, List<string> arguments)
        {
            var value = arguments.FirstOrDefault(f => f.StartsWith(key));
            if (value != null &&  value.Contains(":"))
                return value.Split(':')[1];

            return "";
        }
    }
}
