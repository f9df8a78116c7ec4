/*
 * Pairs a barcode with an item id, plus a display position and facings. The two-argument
 * constructor rejects a null barcode or item id, and the empty constructor leaves all values
 * unset.
 */
using System;

namespace LanvaTix.Models.Pricer
{
    public class Link
    {

        public Link()
        { }
        public Link(string barcode, string itemId)
        {
            Barcode = barcode ?? throw new ArgumentNullException(nameof(barcode));
            ItemId = itemId ?? throw new ArgumentNullException(nameof(itemId));
        }

        public string Barcode { get; set; }
        public string ItemId { get; set; }

        public int DisplayPosition { get; set; }
        public string Facings { get; set; }
    }
}
