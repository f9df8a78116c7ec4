/*
 * Holds the JSON results returned for item updates and item deletes: an overall status and error
 * count, plus one entry per item id. Update entries carry errors tied to individual properties,
 * and delete entries carry a list of unlinked barcodes. Member names are lower case so they match
 * the JSON names directly.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LanvaTix.Models.Pricer
{
    [JsonObject("items-result")]
    public class Items_Result: IPricerStatusResult
    {
        public string status { get; set; }
        public int? itemErrorCount { get; set; }
        public List<itemResult> itemResults { get; set; }

        /// <summary>
        /// Builds one header line followed by each item's text, and every itemResult in turn adds
        /// one line per error.
        /// </summary>
        public override string ToString()
        {
            var result = "Items Result: " + status + Environment.NewLine;
            foreach(var item in itemResults)
            {
                result += item.ToString() + Environment.NewLine;
            }
            return result;
        }
    }

    public class itemResult : IPricerStatusResult
    {
        public List<itemError> errors { get; set; }
        public string  itemId {get; set;}
        public string  status {get; set;}

        public override string ToString()
        {
            var result = "Item Result:" + itemId + " " + status + Environment.NewLine;
            foreach (var item in errors)
            {
                result += "Error: " + item.ToString() + Environment.NewLine;
            }
            return result;
        }
    }
    public class itemError
    {
        public string error { get; set; }
        public string property { get; set; }
        public string propertyType { get; set; }

        public override string ToString()
        {
            return "    Error:" + error + " " + property;  
        }
    }



    [JsonObject("items-delete-result")]
    public class Items_Delete_Result : IPricerStatusResult
    {
        public List<itemDeleteResult> itemResults { get; set; }
        public string status {get; set;}
        public int? itemErrorCount { get; set; }
    }

    public class itemDeleteResult : IPricerStatusResult
    {
        public string itemId { get; set; }
        public string status { get; set; }
        public List<string> unlinkedBarcodes { get; set; }
    }
}
