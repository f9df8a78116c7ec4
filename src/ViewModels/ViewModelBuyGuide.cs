/*
 * Keeps a local copy of a store's buy guide in step with the server and pages through it for
 * display. The constructor starts an unawaited fetch of the store number, which then runs
 * RefreshUI. RefreshUI re-reads the local line count and current page, then asks the server how
 * many lots of LotSize lines it holds. DownloadAll pulls lots one at a time through Download,
 * which writes each line into the local database, until the server lot count is passed or
 * CancelDownload sets the shared _cancelToken. The list on screen is BuyGuideItemsLot, a 100-line
 * slice of BuyGuideItems picked by Lot, and Find replaces it with a single match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanvaTix.ViewModels
{
    public class ViewModelBuyGuide : ViewModelBaseWithData
    {
        /// <summary>
        /// Backs ItemCountLocal, the number of buy guide lines in the local database as last read
        /// by UpdateLocalUI.
        /// </summary>
        int _itemCountLocal;
        /// <summary>
        /// Server lot count. It is held as a float, so BuyGuideItemCountServer and the progress
        /// ratio in DownloadAll use float arithmetic.
        /// </summary>
        float _lotCountServer;

        public int StoreNumber { get; set; }
        public string MainVguid { get; set; }
        public int LotSize { get; set; }
        /// <summary>
        /// Set true by Leave4000 and never reset anywhere in this class.
        /// </summary>
        public bool Leave4000Mode;

        public ViewModelBuyGuide(Data.DataLayer repo, INavigation nav) : base(repo, nav)
        {
            // The server hands the guide out in lots of 500 lines; the store number is the
            // server's, from its store info, after which the counts are refreshed.
            LotSize = 500;
            // The task is discarded, so the constructor returns before the store number arrives
            // and StoreNumber stays 0 until then. Failures are caught inside GetStoreNumber and
            // shown in ModelStatus.
            _ = GetStoreNumber();
        }

        async Task GetStoreNumber()
        {
            try
            {
                StoreInfo = await DataSource.GetStoreInfo();
                // int.Parse throws on a non-numeric store number. The catch reports it, and
                // RefreshUI is then skipped for this run.
                StoreNumber = int.Parse(StoreInfo.StoreNumber);
                OnPropertyChanged(nameof(StoreNumber));
                await RefreshUI();
            }
            catch (Exception ex)
            {
                ModelStatus = "StoreInfo:" + ex.Message;
            }
        }

        /// <summary>
        /// Declared with new, so it hides the base UpdateLocalUI: a call through a base-typed
        /// reference runs the base version instead. It returns false on any exception, with the
        /// short message in ModelStatus and the full exception in DataStatus.
        /// </summary>
        public new async Task<bool> UpdateLocalUI()
        {
            ModelStatus = "BGLines refresh";

            try
            {
                ItemCountLocal = DataSource.SQLDb.GetBuyGuideLinesCount();
                RefreshItems("");
                // RefreshItems must run first, because the page is sliced out of the BuyGuideItems
                // it just reloaded.
                GetBuyGuideLot(Lot);
                {
                    ModelStatus = $"Local Lines:{ItemCountLocal}";
                    DataStatus = $"Local Lines:{ItemCountLocal}";
                }
            }
            catch (Exception ex)
            {
                ModelStatus = "UpdateLocalUI:" + ex.Message;
                DataStatus = $"UpdateLocalUI:{ex}";
                return false;
            }

            return true;
        }

        public int ItemCountLocal
        {
            get { return _itemCountLocal; }
            set
            {
                // Notification is raised only when the count actually changes.
                if (value != _itemCountLocal)
                {
                    _itemCountLocal = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nothing is awaited, so the delete runs synchronously. The exception is rethrown after
        /// the status is set, so callers still see the failure.
        /// </summary>
        public async Task<int> DeleteLocal()
        {
            try
            {
                int recs = DataSource.DeleteBuyGuide();
                ModelStatus = $"Deleted {recs} lines in local buy guide";
                return recs;
            }
            catch (Exception ex)
            {
                ModelStatus = ex.Message;
                throw;
            }
        }

        /// <summary>
        /// Setting this also notifies BuyGuideItemCountServer, because that value is derived from
        /// it.
        /// </summary>
        public float BuyGuideLotCountServer
        {
            get { return _lotCountServer; }
            set
            {
                if (value != _lotCountServer)
                {
                    _lotCountServer = value;
                    OnPropertyChanged("BuyGuideLotCountServer");
                    OnPropertyChanged("BuyGuideItemCountServer");
                }
            }
        }

        public void Leave4000()
        {
            Leave4000Mode = true;
        }

        public float BuyGuideItemCountServer
        {
            // Example: 3 lots with LotSize 500 gives 1500.
            get { return BuyGuideLotCountServer * LotSize; }
        }

        /// <summary>
        /// The local data is refreshed first. The server count is then zeroed, so an offline device
        /// or a failed query leaves 0, and DownloadAll treats 0 as nothing to download.
        /// </summary>
        public async Task<bool> RefreshUI()
        {
            try
            {
                await UpdateLocalUI();

                BuyGuideLotCountServer = 0;

                if (NetworkIsAvailable)
                {
                    // Uses the StoreNumber and LotSize properties. StoreNumber is still 0 if
                    // GetStoreNumber has not finished.
                    int lotCount = await DataSource.GetBuyGuideLotCount(StoreNumber.ToString(), LotSize);
                    BuyGuideLotCountServer = lotCount;
                    ModelStatus = $"Roughly {BuyGuideLotCountServer * LotSize} items are available for download.";
                }
                else
                {
                    ModelStatus = "Not connected to the server";
                }
            }
            catch (Exception ex)
            {
                ModelStatus = "RefreshUI:" + ex.Message;
                DataStatus = $"RefreshUI:{ex}";
                return false;
            }

            return true;
        }

        string searchText;

        public string SearchText
        {
            get
            {
                return searchText;
            }

            set
            {
                searchText = value;
                // Notification is raised on every set, even when the value is the same.
                OnPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// Always returns null. The match is reported through ModelStatus and shown alone in
        /// BuyGuideItemsLot; when nothing matches, that list is empty.
        /// </summary>
        public Models.BuyGuideLine Find(string searchString)
        {
            // For empty input, neither the status nor the shown page is changed.
            if (string.IsNullOrEmpty(searchString))
                return null;

            try
            {
                var result = DataSource.GetBuyGuideLine(searchString);
                ModelStatus = result != null ? "Found " + result.Description + " " : $"Item not found for {searchString}";
                // The previous page is replaced either way. It comes back only when Lot changes or
                // UpdateLocalUI runs.
                BuyGuideItemsLot = result != null ? new List<Models.BuyGuideLine> { result } : new List<Models.BuyGuideLine>();
            }
            catch (Exception ex)
            {
                DataStatus = ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Null while a download runs. Any non-null object means a cancel was requested. It is
        /// checked only after each lot has finished.
        /// </summary>
        object _cancelToken;

        public async void CancelDownload()
        {
            _cancelToken = new object();
        }

        /// <summary>
        /// The 1-based lot being fetched. It is a float to match Download's lotNum parameter.
        /// </summary>
        public float LotNumber;

        /// <summary>
        /// Lots are fetched with the storeNumber and lotSize arguments. The server lot count,
        /// however, comes from RefreshUI, which uses the StoreNumber and LotSize properties.
        /// </summary>
        public async Task<int> DownloadAll(int storeNumber, int lotSize)
        {
            // Cleared before anything else, so a cancel left over from an earlier run does not
            // stop this one.
            _cancelToken = null;
            LotNumber = 1;
            double downloadedLineCount = 0;
            await RefreshUI();

            if (BuyGuideLotCountServer <= 0)
            {
                ModelStatus = "No buy guide to download!";
                return 0;
            }

            var sw = Stopwatch.StartNew();
            // Example: 4 lots × 500 gives an estimate of 2000 lines.
            double lineTotalEst = BuyGuideLotCountServer * lotSize;
            ModelStatus = $"Downloading lot {LotNumber} of {BuyGuideLotCountServer}";

            // A do-while loop, so the first lot is always fetched once the count is above zero.
            do
            {
                // An exception from Download leaves this method at once, without the final summary
                // status.
                int downloadedCount = await Download(storeNumber.ToString(), LotNumber, lotSize);
                downloadedLineCount += downloadedCount;

                //User wants to quit
                if (_cancelToken != null)
                {
                    ModelStatus = "quitting...";
                    DataStatus = "User quit download.";
                    break;
                }

                LotNumber++;
                Progress = LotNumber / BuyGuideLotCountServer;
                // The (int) cast makes the divisor 0 for the first second, which yields Infinity
                // or NaN; the next check turns that into 0. Example: 1500 lines after 3 s is
                // 500/s, so 2000 estimated lines leaves 500/500 = 1 s.
                var itemsPerSec = downloadedLineCount / (int)sw.Elapsed.TotalSeconds;
                var timeleftSeconds = ((lineTotalEst - downloadedLineCount) / itemsPerSec);
                if (double.IsNaN(timeleftSeconds) || double.IsInfinity(timeleftSeconds))
                    timeleftSeconds = 0;
                // Adding the seconds to now and subtracting now again turns them into a TimeSpan
                // for the hh:mm:ss display.
                var timeleft = DateTime.Now.AddSeconds(timeleftSeconds);
                var timeleftSpan = timeleft.Subtract(DateTime.Now);
                ModelStatus = $"Downloading Lot {LotNumber}/{BuyGuideLotCountServer}. Time Remaining {timeleftSpan.ToString(@"hh\:mm\:ss")}";

            } while (LotNumber <= BuyGuideLotCountServer);

            if (_cancelToken == null)
            {
                ModelStatus = $"Downloaded {downloadedLineCount} buy guide items.";
            }
            else
            {
                ModelStatus = $"Downloaded {downloadedLineCount} of {lineTotalEst} items before quitting.";
            }

            // The double total is truncated to int.
            return (int)downloadedLineCount;
        }


        /// <summary>
        /// Returns the number of lines the server sent for this lot. On failure the message and
        /// full exception are recorded, then rethrown to DownloadAll.
        /// </summary>
        public async Task<int> Download(string storeNumber, float lotNum, int lotsize)
        {
            try
            {
                var result = await DataSource.GetBuyGuideLot(storeNumber, lotNum, lotsize);
                ModelStatus = "Updating database...";
                int count = 0;
                foreach (var bgl in result)
                {
                    // Lines are saved one by one, so a failure partway leaves the earlier lines of
                    // the lot saved.
                    DataSource.SQLDb.AddorUpdateBuyGuideLine(bgl);
                    count++;
                }

                DataStatus = $"Saved {count} items from lot {lotNum}";
                return result.Count;
            }
            catch (Exception ex)
            {
                ModelStatus = ex.Message;
                DataStatus = ex.ToString();
                throw;
            }
        }

        int _lot = 1;                   //The remote data is divided into 'lots'
        public int Lot
        {
            get { return _lot; }
            set
            {
                // Values below 1 are clamped to 1.
                if (value < 1)
                    value = 1;

                // Assigning the current value reloads nothing.
                if (_lot != value)
                {
                    _lot = value;
                    // The page is rebuilt before Lot's own change notification is raised.
                    GetBuyGuideLot(_lot);  //Load the data into the local results
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Pages hold 100 lines, regardless of LotSize. Example: lot 3 gives start 200 and items
        /// 200–299, or fewer if the list is shorter. BuyGuideItems must already be loaded by
        /// RefreshItems.
        /// </summary>
        public void GetBuyGuideLot(int lot)
        {
            if (lot < 1)
            {
                ModelStatus = "Lot must be greater than 0";
                return;
            }
            int start = ((lot - 1) * 100);
            int index = start;
            List<Models.BuyGuideLine> lotLines = new List<Models.BuyGuideLine>();
            // A start past the end keeps the previous page. A start equal to Count yields an empty
            // page.
            if (start > BuyGuideItems.Count)
            {
                ModelStatus = $"Start index {start} > BGLCount {BuyGuideItems.Count}";
                return;
            }
            while (index < start + 100 && index < BuyGuideItems.Count)
            {
                lotLines.Add(BuyGuideItems[index]);
                index++;
            }
            DataStatus = $"{BuyGuideItems.Count} Buy Guide Items in Lot {lot}";
            BuyGuideItemsLot = lotLines;
        }

        List<Models.BuyGuideLine> _buyGuideItemsLot;
        public List<Models.BuyGuideLine> BuyGuideItemsLot
        {
            get { return _buyGuideItemsLot; }
            set
            {
                // Notification is raised on every assignment, with no equality check.
                _buyGuideItemsLot = value;
                OnPropertyChanged();
            }
        }

        public List<Models.BuyGuideLine> BuyGuideItems { get; set; }

        //Refresh the items collection
        public bool RefreshItems(string criteria)
        {
            // The criteria argument is ignored, and the whole local list is loaded.
            BuyGuideItems = DataSource.SQLDb.BuyGuideLines;
            return true;
        }

        public Models.BuyGuideLine BuyGuideItem { get; set; }

        public async Task<Models.BuyGuideLine> SelectItem(string itemNumber)
        {
            // Searches BuyGuideLines from the database afresh, not the cached BuyGuideItems. It
            // gives the first match, or null if none matches.
            BuyGuideItem = DataSource.SQLDb.BuyGuideLines.FirstOrDefault(w => w.ItemNumber == itemNumber);
            return BuyGuideItem;
        }
    }
}
