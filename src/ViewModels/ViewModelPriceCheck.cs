/*
 * Drives a self-service price checker: each barcode from the data layer's NewBarcode event is
 * looked up and shown as PriceCheckerItem with its images, and is later replaced by a placeholder
 * item. One System.Threading.Timer is reused for this. A search rearms it for
 * DisplayIntervalSeconds, and each tick swaps in the placeholder and rearms it for four minutes.
 * StoreMode and ItemMode are two views of one flag, set by the PriceCheckerItem setter. EndSession
 * removes the barcode handler the constructor adds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanvaTix.Data;
using LanvaTix.Models;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LanvaTix.ViewModels
{
    public class ViewModelPriceCheck : ViewModelBaseWithData
    {
        public bool Searching = false;
        private bool storeMode;
        private InventoryItemPriceChecker dummyItem;
        private System.Threading.Timer timer;
        private InventoryItemPriceChecker priceCheckerItem;
        private InventoryImage selectedImage;
        private List<InventoryImage> images = new List<InventoryImage>();

        /// <summary>
        /// The first timer fires after five seconds. PriceCheckerItem is still null then, so that
        /// tick puts up the placeholder.
        /// </summary>
        public ViewModelPriceCheck(DataLayer repo) : base(repo, null)
        {
            DataSource.NewBarcode += HandleNewBarcode;
            ModelStatus = "CashierPRO Price Checker";
            ModelTitle = "Thank you for shopping with us!";
            StartTimer(5000);
        }
        public void EndSession()
        {
            DataSource.NewBarcode -= HandleNewBarcode;
        }

        public int DisplayIntervalSeconds
        {
            get
            {
                return DataSource.SettingValueInt("DisplayIntervalSeconds");
            }
        }
        /// <summary>
        /// Declared async void so it can serve as an event handler; SearchForAsync catches its own
        /// errors.
        /// </summary>
        public async void HandleNewBarcode(object sender, ScanEventArgs e)
        {
            var success = await SearchForAsync(e.Data);
        }
        public async Task<bool> SearchForAsync(string searchData)
        {
            bool startedSearch = false;
            try
            {
                if (searchData == string.Empty)
                {
                    throw new Exception("Cannot search for 'blank'");
                }
                if (Searching)
                {
                    // This throw happens before Searching is set, so the finally block leaves
                    // the running search's flag alone.
                    throw new Exception("Please wait for previous search result");
                }
                Searching = true;
                startedSearch = true;

                ModelStatus = "Searching " + searchData;
                var theItem = await DataSource.GetInventoryItem(searchData, true);

                if (theItem == null)
                {
                    ModelStatus = "Item not found for " + searchData;
                    await PlayFeedback(FeedbackType.ItemNotFound);
                    return false;
                }

                ModelStatus = "Found item by '" + searchData + "'";

                PriceCheckerItem = new InventoryItemPriceChecker(theItem);
                // Shows the found item for DisplayIntervalSeconds before the timer brings back the
                // placeholder, so a setting of 8 arms the timer for 8000 ms. The earlier item's
                // images stay until RefreshImages replaces them.
                StartTimer(DisplayIntervalSeconds*1000);
                if (theItem != null && theItem.ItemNumber != null)
                {
                    await RefreshImages(theItem.ItemNumber);
                }
                await PlayFeedback(FeedbackType.ItemFound);
                return true;

            }
            catch (Exception e)
            {
                ModelStatus = "Error: " + e.Message;
                await PlayFeedback(FeedbackType.GeneralError);
            }
            finally
            {
                if (startedSearch)
                    Searching = false;
            }
            return false;
        }

        /// <summary>
        /// Setting StoreMode directly raises no ItemMode notice, while ItemMode's setter raises
        /// both.
        /// </summary>
        public bool StoreMode
        {
            get
            {
                return storeMode;
            }
            set
            {
                if (StoreMode != value)
                {
                    storeMode = value;
                    OnPropertyChanged(nameof(StoreMode));
                }
            }
        }
        public bool ItemMode
        {
            get
            {
                return !storeMode;
            }
            set
            {
                if (ItemMode != value)
                {
                    StoreMode = !value;
                    OnPropertyChanged(nameof(ItemMode));
                }
            }
        }
        /// <summary>
        /// Created lazily once and then reused, so the reference checks against PriceCheckerItem
        /// keep matching. Assigning a new DummyItem changes which object counts as the placeholder.
        /// </summary>
        public InventoryItemPriceChecker DummyItem
        {
            get
            {
                if (dummyItem == null)
                {
                    dummyItem = new InventoryItemPriceChecker()
                    {
                        ItemPlus = new InventoryItemPlus()
                        {
                            Description1 = "Need a Price?",
                            Description2 = "Scan your product below"
                        }
                    };
                }
                return dummyItem;
            }
            set
            {
                dummyItem = value;
            }
        }
        /// <summary>
        /// A period of -1 makes each arm one-shot. Change on the existing timer replaces any
        /// pending due time, so each new scan pushes the placeholder back.
        /// </summary>
        private void StartTimer(int intervalMs)
        {
            try
            {
                if (timer != null)
                {
                    timer.Change(intervalMs, -1);
                }
                else
                {
                    timer = new System.Threading.Timer((obj) => { TimerWork(obj); }, null, intervalMs, -1);
                }
            }
            catch (Exception e)
            {
                ModelStatus = "StartTimer Error:" + e.Message;
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. The first tick after an item is shown swaps in the
        /// placeholder and refreshes store info if it is older than 30 seconds. Ticks while the
        /// placeholder is already up refresh only when the info is older than 10 minutes. The timer
        /// is always rearmed for 240000 ms, even after an error.
        /// </summary>
        private async void TimerWork(object stateObject)
        {
            try
            {
                if (PriceCheckerItem != DummyItem)
                {

                    PriceCheckerItem = DummyItem;
                    if (StoreInfoDateStamp.AddSeconds(30) < DateTime.Now)
                    {
                        await RefreshStoreInfo();
                    }
                }
                else
                {
                    if (StoreInfoDateStamp.AddMinutes(10) < DateTime.Now)
                    {
                        await RefreshStoreInfo();
                    }
                }
            }
            catch (Exception e)
            {
                ModelStatus = "Assign Dummy Error:" + e.Message;
            }
            StartTimer(1000 * 240);
        }

        public InventoryItemPriceChecker PriceCheckerItem
        {
            get
            {
                 return priceCheckerItem;
            }
            set
            {
                if (priceCheckerItem != value)
                {
                    priceCheckerItem = value;
                    // Compares by reference with DummyItem. The placeholder turns on StoreMode and
                    // clears the images; any other item turns on ItemMode.
                    if (priceCheckerItem == DummyItem)
                    {
                        ItemMode = false;
                        Images = new List<InventoryImage>();
                    }
                    else
                    {
                        ItemMode = true;
                    }
                    
                    OnPropertyChanged(nameof(PriceCheckerItem));
                }
            }
        }
        public List<InventoryImage> Images
        {
            get
            {
                return images;
            }
            set
            {
                images = value;
                OnPropertyChanged(nameof(Images));
            }
        }
        public InventoryImage SelectedImage
        {
            get
            {
                return selectedImage;
            }
            set
            {
                selectedImage = value;
                OnPropertyChanged(nameof(SelectedImage));
            }
        }
        /// <summary>
        /// A null or empty item number clears the list, and the count message is skipped when the
        /// data layer returns null.
        /// </summary>
        public async Task<bool> RefreshImages(string itemNumber)
        {
            if (itemNumber != null && itemNumber != string.Empty)
            {
                Images = await DataSource.ImagesbyItemNumber(itemNumber);
            }
            else
            {
                Images = new List<InventoryImage>();
            }
            if (images != null)
            {
                ModelStatus = $"{images.Count} images found";
            }
            return true;
        }
    }

}
