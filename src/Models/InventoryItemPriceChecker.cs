using System;

namespace LanvaTix.Models
{
    // The PriceChecker can display a popup message with price information about
    // an item being scanned. It instantiates an object of this type with an
    // InventoryItemPlus structure.  After the detail information is gotten from the
    // internet we update this object and the listview will show the new detail.
    public class InventoryItemPriceChecker
    {
        private InventoryItemPlus invItemNoRef = null;

        public InventoryItemPriceChecker()
        { 
        }

        /// <summary>
        /// Description1 and Description2 must not be null here, because Trim is called on both.
        /// </summary>
        public InventoryItemPriceChecker(InventoryItemPlus invItem)
        {
            invItemNoRef = invItem;
            invItemNoRef.Description1 = invItemNoRef.Description1.Trim();
            invItemNoRef.Description2 = invItemNoRef.Description2.Trim();
        }

        /// <summary>
        /// Never returns null: with no item it makes a placeholder reading "No Item", and keeps it
        /// for later reads.
        /// </summary>
        public InventoryItemPlus ItemPlus {
            get {
                if (invItemNoRef == null)
                {
                    invItemNoRef = new InventoryItemPlus() { Description1 = "No Item" };
                }
                return invItemNoRef; 
            }
            set => invItemNoRef = value;
        }
        public string Description1 { get { if (ItemPlus.Description1 == String.Empty) return ""; else return ItemPlus.Description1; } }
        public string Description2 { get { if (ItemPlus.Description2 == String.Empty) return ""; else return ItemPlus.Description2; } }
        /// <summary>
        /// A zero Price means no price found. Otherwise BestPrice is shown, for example 3.5 as "$
        /// 3.50". The "#" means a value under 1, such as 0.5, shows as "$ .50".
        /// </summary>
        public string Price { get { if (ItemPlus.Price ==0) return "No price found"; else return ItemPlus.BestPrice.ToString("$ #.00"); } }
        /// <summary>
        /// A sale is any BestPrice below the regular Price.
        /// </summary>
        public bool PromoInEffect { get { return ItemPlus.BestPrice < ItemPlus.Price; } }
        public string PromoMessage { get { 
                if( PromoInEffect)
                {
                    string beforePromo = ItemPlus.Price.ToString("$ #.00");
                    // Savings is Price minus BestPrice, for example 4.99 - 3.99 = 1.00, shown as
                    // "$ 1.00".
                    string youSave = (ItemPlus.Price - ItemPlus.BestPrice).ToString("$ #.00");
                    return "On Sale! Regular " + beforePromo + " You Save " + youSave + "!"; 
                }
                else
                {
                    return "";
                }
        } }
        public string ItemNumber { get { if (ItemPlus.ItemNumber == String.Empty) return ""; else return ItemPlus.ItemNumber.Trim(); } }
        /// <summary>
        /// RetailLocationCode and Classification are trimmed before the check, so they must not be
        /// null.
        /// </summary>
        public string RetailLocation { get { if (ItemPlus.RetailLocationCode.Trim() == String.Empty) return ""; else return "Location " + ItemPlus.RetailLocationCode; } }
        public string Classification { get { if (ItemPlus.Classification.Trim() == String.Empty) return ""; else return "Department " + ItemPlus.Classification; } }
    }
}
