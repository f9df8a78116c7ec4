/*
 * Shows a Xamarin.Forms page for typing an SKU by hand, bound to a ViewModelManualEntry. On
 * appearing, it sets the entry's keyboard, focuses the entry, stops the view model responding to
 * barcodes, and starts a one-second countdown from KeyboardIntervalSeconds that each text change
 * resets. When the countdown reaches zero, or the user presses OK, Cancel or the keyboard return
 * key, Close pops the page and calls ProcessEntry unless the page was cancelled or the text is
 * blank. The _canceled and popped flags are shared by the timer callback and the UI handlers, and
 * they stop the countdown and suppress processing. Barcode response is turned back on when the
 * page disappears.
 */
using LanvaTix.ViewModels;
using Plugin.CurrentActivity;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualEntryPage : ContentPage
    {
        /// <summary>
        /// Assigned only by the view-model constructor, yet the countdown, the handlers and Close
        /// all read it.
        /// </summary>
        private ViewModelManualEntry viewModel;
        
        /// <summary>
        /// A one-shot timer that StartTimer re-arms each tick instead of running periodically;
        /// CancelTimer sets it to null.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Set by the Cancel button or by the timeout; once true, TimerWork stops re-arming, text
        /// changes no longer reset the countdown, and Close skips ProcessEntry.
        /// </summary>
        private bool _canceled;

        /// <summary>
        /// Set by Pop so that text changes arriving while the page is leaving no longer reset the
        /// countdown.
        /// </summary>
        private bool popped;

        public ManualEntryPage()
        {
            InitializeComponent();
        }
       
        public ManualEntryPage(ViewModelManualEntry vmEntry)
        {
            InitializeComponent();
            viewModel = vmEntry;
            
            BindingContext = viewModel;
        }
        
        protected override async void OnAppearing()
        {
            base.OnAppearing();            
            // InitializeSearchEntry runs 100 ms after the base appearing call rather than
            // immediately.
            await Task.Delay(100);
            InitializeSearchEntry();            
            // Barcodes are ignored while this page is shown; OnDisappearing turns them back on.
            viewModel.RespondToBarcode = false;
        }

        private void InitializeSearchEntry()
        {
            try
            {
                // set the keyboard
                SearchEntry.Keyboard = viewModel.SKUKeyboard;
                 
                SearchEntry.Focus();
                             
                // The countdown starts at the full interval, so with KeyboardIntervalSeconds = 30
                // the page closes after about 30 one-second ticks with no typing.
                viewModel.SecondsLeft = viewModel.KeyboardIntervalSeconds;
                StartTimer(1000);
            }
            catch (Exception)
            {
                DisplayAlert("Error:", "Unable to set keyboard type.", "OK");
            }
        }
        
    
        private void StartTimer(int milliseconds)
        {
            try
            {
                if (timer != null)
                {
                    // A due time with an infinite period fires exactly once after the given
                    // milliseconds, so each tick must re-arm the timer.
                    timer.Change(milliseconds, Timeout.Infinite);
                }
                else
                {
                    timer = new Timer((stateObject) =>
                    {

                        TimerWork(stateObject);
                    }, null, milliseconds, Timeout.Infinite);
                }
            }
            catch (Exception)
            { // Likely on thread disposed object, or timer is disposed and there is nothing to do about it
            }
        }


        /// <summary>
        /// Work done from the timer while the entry page is open
        /// </summary>
        /// <param name="stateObject"></param>
        private void TimerWork(object stateObject)
        {
            try
            {
                // Once cancelled, the tick neither decrements nor re-arms, which ends the chain of
                // one-shot callbacks.
                if (_canceled)
                {
                    return;
                }
                
                // Runs on a thread-pool thread, not the main thread.
                viewModel.SecondsLeft = viewModel.SecondsLeft - 1;

                if (viewModel.SecondsLeft > 0)
                {
                    StartTimer(1000);
                }
                else
                {
                    viewModel.ModelStatus = "Manual SKU Entry Idle. Closing";
                    // Setting _canceled before Close means a timeout discards any typed text
                    // instead of processing it.
                    _canceled = true;
                    // Close is marshalled to the main thread because it navigates and updates the
                    // page.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Close();
                    });
                }
            }
            catch (Exception er)
            {
                this.DisplayAlert("Timer Work Error:", er.Message, "OK");
            }
        }

        async void OnSearchEntryChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Each text change restores the full interval, so SecondsLeft = 3 jumps back to
                // KeyboardIntervalSeconds.
                if (!popped && ! _canceled) viewModel.SecondsLeft = viewModel.KeyboardIntervalSeconds;
            }
            catch (Exception er)
            {
                await DisplayAlert("Error", er.Message, "OK");
            }
        }
        
        /// <summary>
        /// Produce an event if the keyboard return button is pressed
        /// </summary>        
        async void Entry_Completed(object sender, EventArgs e)
        {                        
           // The return key behaves like OK, so non-blank text is processed.
           await Close();
        }

        private async void OnNumericButtonClicked(object sender, EventArgs e)
        {
            try
            {
                SearchEntry.Keyboard = Keyboard.Numeric;
                // Storing the choice on the view model lets the next InitializeSearchEntry reuse
                // it.
                viewModel.SKUKeyboard = SearchEntry.Keyboard;
                SearchEntry.Focus();

            }
            catch (Exception)
            {
            }
            
        }

        private async void OnAlphaButtonClicked(object sender, EventArgs e)
        {
            try
            {
                SearchEntry.Keyboard = Keyboard.Text;
                viewModel.SKUKeyboard = SearchEntry.Keyboard;
                SearchEntry.Focus();
            }
            catch (Exception)
            {
            }
        }

        private async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            // Set before Close so that the typed text is discarded.
            _canceled = true;
            await Close();
        }
        private async void OnOKButtonClicked(object sender, EventArgs e)
        {
            await Close();            
        }

        private async Task Close()
        {
            try
            {
                // Pop is async void, so Close does not wait for the navigation to finish before it
                // checks the text and processes it.
                Pop();

                // Processing is skipped when the page was cancelled by the button or by the
                // timeout, or when the entry is empty or whitespace.
                if ( _canceled || string.IsNullOrWhiteSpace(viewModel.SearchText)) return;
                
                viewModel.ProcessEntry();
            }
            catch (Exception er)
            {
                await DisplayAlert("Error", er.Message, "OK");
            }
        }

        private async void Pop()
        {
            popped = true;
            
            CancelTimer();
                                    
            // The page is popped with the call that matches how it was pushed: modally or on the
            // navigation stack.
            if (viewModel.DataSource.IsModal(this))
            {
                viewModel.ModelStatus = "Manual SKU Entry Pop Modal Sync";
                await viewModel.Navigation.PopModalAsync();
            }
            else
            {
                viewModel.ModelStatus = "Manual SKU Entry Pop Sync";
                await viewModel.Navigation.PopAsync();
            }
        }
        private void CancelTimer()
        {
            try
            {
                if (timer != null)
                {
                    // Both times are set to infinite so no further callback fires; nulling the
                    // field makes a later StartTimer create a new timer.
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                    timer = null;
                    viewModel.ModelStatus = "Manual SKU Entry Stopped New Timers and stopped current";

                }
                else
                {
                    viewModel.ModelStatus = "Manual SKU Entry Stopped New Timers no current timer";
                }
            }
            catch (Exception) { }

        }

        protected override void OnDisappearing()
        {
            try
            {
                // Restores the barcode handling that OnAppearing turned off.
                viewModel.RespondToBarcode = true;               
                base.OnDisappearing();
               
            }
            catch (Exception) { }
        }
    }
}
