/*
 * Holds a store's identity, contact details, two images as raw bytes, and the colour names and Chk
 * options used for display. ImageSource1 and ImageSource2 build a fresh Xamarin.Forms image source
 * from their byte arrays on each read, returning null when there are too few bytes.
 */
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Forms;

namespace LanvaTix.Models
{
    public class StoreInfo
    {
        public string StoreNumber { get; set; }
        public string StoreID { get; set; }
        public string StoreName { get; set; }
        public ObservableCollection<string> AddressStrings { get; set; }
        public string Telephone { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public bool PricerEnabled { get; set; }
        public byte[] ImageBytes1 { get; set; }
        public byte[] ImageBytes2 { get; set; }
        public ImageSource ImageSource1 {get {
                return ImageFromBytes(ImageBytes1);
            } }
        public ImageSource ImageSource2
        {
            get
            {
                return ImageFromBytes(ImageBytes2);
            }
        }
        public ImageSource ImageFromBytes(byte[] bytes)
        {
            if(bytes != null)
                if (bytes.GetUpperBound(0) > 0)
                    return ImageSource.FromStream(() => { return new MemoryStream(bytes); });
            return null;
        }
        /// <summary>
        /// Colour settings are plain colour-name strings with defaults, so a store that never sets
        /// them still has values.
        /// </summary>
        public string ChkColourMainBackground { get; set; } = "Blue";
        public string ChkColourDescText { get; set; } = "White";
        public string ChkColourSKUText { get; set; } = "Green";
        public string ChkColourPriceText { get; set; } = "Yellow";
        public string ChkColourPromoPriceText { get; set; } = "Yellow";
        public string ChkColourOtherText { get; set; } = "Cyan";
        public string MainVguid { get; set; }
        public string MainVendorName { get; set; }

        public bool ChkOptionShowSavings { get; set; }
        public bool ChkOptionShowPromoEnd { get; set; }
    }
}
