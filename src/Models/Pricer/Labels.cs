/*
 * Describes labels identified by barcode, with their model, location and item links, together with
 * the per-label results of a labels request. The barcode constructor rejects null and sets
 * NotUploaded to true, while the empty constructor leaves it false. NotUploaded is kept out of
 * JSON.
 */
using LanvaTix.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LanvaTix.Models.Pricer
{
    public class Label
    {

        public Label()
        { }
        public Label(string barcode)
        {
            Barcode = barcode ?? throw new ArgumentNullException(nameof(barcode));
            NotUploaded = true;
        }

        public string Barcode { get; set; }
        public string ModelName { get; set; }
        public string plLocation { get; set; }
        public List<Link> Links { get; set; }

        [JsonIgnore]
        public bool NotUploaded;

        public Link FirstLink { get => Links != null && Links.Count > 0 ? Links[0] : null; }

    }

    [JsonObject("labels-result")]
    public class Labels_Result
    {
        public List<LabelResult> results;
        public string status;

        /// <summary>
        /// The header has no line break, so the first result continues on the header's line, and
        /// each result is followed by a line break.
        /// </summary>
        public override string ToString()
        {
            var result = "Labels Result: " + status;
            foreach (var item in results)
            {
                result += item.ToString() + Environment.NewLine;
            }
            return result;
        }
    }

    public class LabelResult
    {
        public string barcode;
        public string itemId;
        public string status;

        public override string ToString()
        {
            return "Result:" + itemId + " " + barcode + " " + status;
        }
    }
}
