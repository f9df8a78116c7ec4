/*
 * Drives the start page. On construction it subscribes to barcode commands from the data layer and
 * starts a one-shot timer whose callback validates the server and refreshes store info, then
 * re-arms itself on every run. Each Start method builds the view model for one task, loads what it
 * needs and pushes the matching page, writing failures to ModelStatus. Where the server may be
 * lost, it clears ServerHasBeenValidated so that a tick with StoreInfoTimerEnabled set validates
 * again. StartImagePath picks the start picture by platform and form factor.
 */
using LanvaTix.Data;
using LanvaTix.Models;
using LanvaTix.Views;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanvaTix.ViewModels
{
    public class ViewModelStartPage : ViewModelBaseWithData
    {
        /// <summary>
        /// Public switch read on each tick; while it is false the timer keeps firing every 2
        /// seconds but does no network work.
        /// </summary>
        public bool StoreInfoTimerEnabled = false;
        /// <summary>
        /// A single System.Threading.Timer; StartTimer creates it once and afterwards only
        /// reschedules it.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Guards StartLive against a second tap while the first is still loading.
        /// </summary>
        private bool busy;
        /// <summary>
        /// MinValue makes the first enabled tick after validation refresh at once, since MinValue
        /// plus 480 seconds is already past.
        /// </summary>
        private DateTime storeInfoUpdatedAt = DateTime.MinValue;

        public ViewModelStartPage(DataLayer repo, INavigation navigation) : base(repo, navigation)
        {
            if (DataSource != null)
            {
                // HandleCommand runs for each command the data layer raises; a scanned "settings",
                // for example, opens the settings page.
                DataSource.ExecuteCommand += HandleCommand;
                ModelTitle = "Starting up...";
                ModelStatus = "Copyright 2018-23 DrasaRa " + DataSource.Version;
                // Started only when a data layer exists, since RunStartTimer and the timer
                // callback both use it.
                RunStartTimer();
            }
            else
            {
                ModelTitle = "Error:No Data Layer!";
            }
        }
        public bool RunStartTimer()
        {

            int initialDelay = 3000;
            int val = DataSource.SettingValueInt("StartConnectDelay");
            // Accepts 500 to 20000 ms; a stored 100 is out of range, so 3000 ms is used and the
            // status line reports the substitution.
            if (val >= 500 && val <= 20000)
            {
                initialDelay = val;
            }
            else
            {
                ModelStatus = string.Format("StartConnectDelay setting {0} is invalid. Using {1}.", val, initialDelay);
            }
            StartTimer(initialDelay);
            return true;
        }

        private void StartTimer(int intervalMs)
        {
            try
            {
                if (timer == null)
                {
                    // A period of -1 makes the timer fire once; TimerWork re-arms it in its
                    // finally block, so ticks never overlap even when a network call outlasts the
                    // interval.
                    timer = new System.Threading.Timer(TimerWork, null,
                                    intervalMs,  // dueTime
                                    -1);           // period (number of milliseconds delay after callback, per execution)
                }
                else
                {
                    // Change reschedules the existing timer instead of creating another.
                    timer.Change(intervalMs, -1);
                }

            }
            catch (Exception ex)
            {
                ModelStatus = "StartTimer Error:" + ex.Message;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Every exit, early returns included, schedules the next tick
        /// at the interval set on the way.
        /// </summary>
        private async void TimerWork(object stateObject)
        {
            // Default delay before the next tick, kept by the early returns for no network or a
            // disabled refresh.
            int intervalSeconds = 2;
            try
            {

                if (NetworkIsAvailable)
                {
                    if (StoreInfoTimerEnabled)
                    {
                        if (!ServerHasBeenValidated)
                        {
                            bool validated = await ValidateServer();
                            if (!validated)
                            {
                                // A failed validation backs off to 20 seconds before the next
                                // attempt.
                                intervalSeconds = 20;  //slow things down
                                return;
                            }
                        }

                        //-- get store info like RestoreSalesStats setting
                        //     only do every so often
                        if (storeInfoUpdatedAt.AddSeconds(480) > DateTime.Now)
                        {
                            return; //not time yet
                        }
                        //-- try to update store info
                        bool ok = await RefreshStoreInfo();
                        // On failure storeInfoUpdatedAt stays unchanged, so the next tick, two
                        // seconds later, tries again.
                        if (ok)
                        {
                            storeInfoUpdatedAt = DateTime.Now;
                            intervalSeconds = 10;
                            OnPropertyChanged("ShowPricerButton"); //refresh

                            OnPropertyChanged("NetworkIsValid");

                        }

                    }
                    else
                    {
                        return;
                    }

                }
                else
                { //don't want to do anything 
                    return;
                }


            }
            catch (Exception ex)
            {
                // The error goes to the status line, and the retry slows to 10 seconds.
                ModelStatus = "Timer Error:" + ex.Message;
                intervalSeconds = 10;
            }
            finally
            {
                StartTimer(intervalSeconds * 1000);
            }
        }


        /// <summary>
        /// Declared async void because it is an event handler; only "settings" (case-insensitive)
        /// does anything beyond echoing the command to the status line.
        /// </summary>
        public async void HandleCommand(string command)
        {
            ModelStatus = "Barcode Command:" + command;

            if (command.Equals("settings", StringComparison.CurrentCultureIgnoreCase))
            {
                await ShowSettings();
            }

        }

        public async Task<bool> ShowSettings()
        {
            // An empty display mode leaves both ReceiveMode and CountMode false on the settings
            // view model.
            ViewModelSettings VM = new ViewModelSettings(DataSource, Navigation, "");
            SettingsMain view = new SettingsMain(VM);
            await Navigation.PushAsync(view);
            return true;
        }

        public async Task<bool> StartLive()
        {
            // A call made while busy returns false at once without opening another page.
            if (busy)
            {
                ModelStatus = "Busy...";
                return false;
            }
            try
            {
                busy = true;
                ModelStatus = "Preparing Live Inventory";
                ViewModelEditInv vmEdit = new ViewModelEditInv(DataSource, Navigation);
                bool ok = await vmEdit.Init();//async
                if (ok)
                {
                    await Navigation.PushAsync(new EditItemTabbed(vmEdit));
                    ModelStatus = "Started Live Inventory";
                    return true;
                }
                else
                {
                    // Clearing the flag makes the timer revalidate the server before its next
                    // store-info refresh.
                    ServerHasBeenValidated = false; //assume server lost OR not open
                    ModelStatus = "Unable to open Live Inventory.";
                    return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Reset in finally so that an exception from Init or from navigation does not
                // leave the flag stuck.
                busy = false;
            }

        }
        public async Task<bool> StartBatch()
        {
            try
            {
                ViewModelCountBase vmCountBase = new ViewModelCountBase(DataSource, Navigation);
                bool ok = await vmCountBase.RefreshCounts();
                if (ok)
                {
                    // With no counts there is nothing to open, so the user is told to create one
                    // first.
                    if (vmCountBase.Counts.Count == 0)
                    {
                        ModelStatus = "Please create a count on the desktop.";
                        return false;
                    }
                    // Exactly one count of type "F" skips the picker and opens the full-count
                    // editor directly; every other case goes to PickCount.
                    if ((vmCountBase.Counts.Count == 1) && vmCountBase.Counts[0].CountTy == "F")
                    {
                        ViewModelFullCount vmFull = new ViewModelFullCount(DataSource, Navigation);
                        vmFull.Counts = vmCountBase.Counts;
                        //change status on created full counts
                        if (vmFull.SelectedCount.StatusType == "C")
                        {
                            ModelStatus = "Changing Count Status to Updated...";
                            bool changed = await DataSource.ChangeCountStatus(vmFull.SelectedCount.CountId, "U");
                            if (!changed)
                            {
                                throw new Exception("Unable to change count status from created to updated.");
                            }
                        }

                        await Navigation.PushAsync(new EditFullCount(vmFull));
                        return true;
                    }

                    ViewModelCount vmCount = new ViewModelCount(DataSource, Navigation);
                    vmCount.Counts = vmCountBase.Counts;
                    PickCount fmCounts = new PickCount(vmCount, Navigation);
                    await Navigation.PushAsync(fmCounts);
                    return true;
                }
                else
                {
                    ServerHasBeenValidated = false; //assume server lost OR not open
                    ModelStatus = "Unable to get list of counts";
                }
            }
            catch (Exception ex)
            {
                ModelStatus = ex.Message;
            }
            return false;
        }

        public async Task<bool> StartReceive()
        {
            try
            {
                ViewModelReceive vmRec = new ViewModelReceive(DataSource, Navigation);
                bool ok = await vmRec.RefreshVendorList();
                if (ok)
                {
                    PickVendorForOrders view = new PickVendorForOrders(vmRec, Navigation);
                    await Navigation.PushAsync(view);
                    return true;
                }
                else
                {
                    ServerHasBeenValidated = false; //assume server lost OR not open
                }
            }
            catch (Exception ex)
            {
                // Any exception here is also treated as a lost server.
                ServerHasBeenValidated = false;
                ModelStatus = ex.Message;
            }
            return false;
        }
        public async Task<bool> StartEditOrder()
        {
            try
            {
                ViewModelEditOrder vm = new ViewModelEditOrder(DataSource, Navigation);
                // Opens the same vendor picker page as StartReceive, but with an order-editing
                // view model and without loading a vendor list first.
                PickVendorForOrders view = new PickVendorForOrders(vm, Navigation);
                await Navigation.PushAsync(view);
                return true;

            }
            catch (Exception ex)
            {
                ServerHasBeenValidated = false;
                ModelStatus = ex.Message;
            }
            return false;
        }
        public async Task<bool> StartPricer()
        {
            try
            {
                ViewModelPricer vm = new ViewModelPricer(DataSource, Navigation);
                PricerLink view = new PricerLink(vm, Navigation);
                await Navigation.PushAsync(view);

            }
            catch (Exception ex)
            {
                ModelStatus = ex.Message;
            }
            return false;
        }

        private string startImagePath = "startmain4.png";
        private string startImagePathTablet = "startmaintablet.png";
        public string StartImagePath
        {
            get
            {
                string root = "";
                // On Windows the name gets the images folder prefix, giving for example
                // images\startmain4.png.
                if (OperatingSystemIsWindows)
                {
                    root = "images\\";
                }
                // Tablet format uses the tablet picture, with the same Windows prefix applied.
                if (TabletFormat)
                {
                    return root + startImagePathTablet;
                }
                return root + startImagePath;
            }
        }

    }
}
