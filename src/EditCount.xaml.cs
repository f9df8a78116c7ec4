namespace LanvaTix {
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EditCount : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// The view model is also the page's BindingContext, and every handler here reads and
        /// writes page state through it.
        /// </summary>
        private LanvaTix.ViewModels.ViewModelCount viewModel;
        
        /// <summary>
        /// CurrentEntry sets this to _quantityEntry the first time it is asked for.
        /// </summary>
        private Entry _currentEntry;
        
        private Entry _lastEntry;

        /// <summary>
        /// InitializeComponent runs first, so the named controls such as CountItemCollectionView
        /// exist before the ScrollTo event can reach ScrollToItem. The subscription and the
        /// BindingContext are both in place before StartSession runs.
        /// </summary>
        public EditCount(LanvaTix.ViewModels.ViewModelCount vmCount, INavigation nav)
        {
            this.InitializeComponent();
            viewModel = vmCount;
            viewModel.ScrollTo += ScrollToItem;
            BindingContext = viewModel;
            NavigationPage.SetHasNavigationBar(this, false);
            viewModel.StartSession();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Barcode responses are turned on here and turned off again in OnDisappearing, so the
            // flag is true only while this page is showing.
            viewModel.RespondToBarcode = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.RespondToBarcode = false;
        }

        /// <summary>
        /// The view model's ScrollTo event calls this method. A null item is ignored, and any other
        /// item is scrolled into view without animation. Any exception is reported through
        /// HandleError and does not reach the view model.
        /// </summary>
        public void ScrollToItem(Models.CountDetailPlus item)
        {
            try
            {
                if (item is not null)
                {
                    CountItemCollectionView.ScrollTo(item, null, ScrollToPosition.MakeVisible, false);
                }
            }
            catch (Exception ex)
            {
                HandleError("Scrollto: " + ex.Message);
            }

        }

        private async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A save happens here only when eager saving is on and the network is available;
                // otherwise a selection change saves nothing.
                if (viewModel.CountEagerSave && viewModel.NetworkIsAvailable)
                {
                    // Only the item being left is saved, not the newly selected one.
                    // FirstOrDefault gives null on the first selection, when nothing was selected
                    // before.
                    Models.CountDetailPlus? previous = (Models.CountDetailPlus)e.PreviousSelection.FirstOrDefault();
                    if (previous is not null && previous.ThereWereChanges == true)
                    {
                        // Task.Run moves the save off the UI thread while the handler awaits it.
                        await Task.Run(() => viewModel.SaveItemToServer(previous, true));
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError("Selection Chg:" + ex.Message);
            }

        }

        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            try
            {
                await viewModel.SaveAllChanges();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async void OnAddBarcodeClicked(object sender, EventArgs e)
        {
            viewModel.AssignBarcodeMode = !viewModel.AssignBarcodeMode;
        }
        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            //If unsaved changes and we CANT save them, warn the user and exit
            if (!viewModel.NetworkIsAvailable && viewModel.UnsavedChangesCount() > 0)
            {
                HandleWarning("Cannot exit until the network is connected.");
                return;
            }

            bool lvSaved = await viewModel.SaveAllChanges();
            if (lvSaved)
            {
                // After a successful save, the count is updated. If the update fails, the user's
                // answer to the dialog replaces lvResult, where Yes means true.
                bool lvResult = await viewModel.UpdateCPCount();
                if (!lvResult)
                {
                    string lvMsg = "Failed to Update Count";
                    // The view model's LastError is shown instead of the generic message whenever
                    // it is non-empty.
                    if (viewModel.LastError.Length > 0)
                    {
                        lvMsg = viewModel.LastError;
                    }
                    lvResult = await DisplayAlert(lvMsg, "Close anyway?", "Yes", "No");
                }

                if (lvResult)
                {
                    // The session is ended, then the page is popped through the view model's
                    // Navigation, then the counts are refreshed. When the save fails, none of this
                    // runs and the page stays open.
                    await viewModel.EndSession();
                    await viewModel.Navigation.PopAsync();
                    await viewModel.RefreshCounts();
                }
            }
            else
            {
                HandleWarning("Unable to save changes.");
            }
        }

        #region Entry Controls

        private async void OnManualEntryClicked(object sender, EventArgs e)
        {
            try
            {
                // The manual entry view model receives the view model's Navigation, while the new
                // page is pushed through this page's Navigation.
                ViewModels.ViewModelManualEntry vm = new(viewModel.DataSource, "EditCount", viewModel.Navigation);
                ManualEntryPage pge = new(vm);
                await this.Navigation.PushAsync(pge);

            }
            catch (Exception ex)
            {
                this.HandleError(ex.Message);
            }
        }

        /// <summary>
        /// When no entry has been recorded yet, this falls back to _quantityEntry, so callers get
        /// the quantity field by default.
        /// </summary>
        private Entry CurrentEntry()
        {
            if (_currentEntry is null)
            {
                _currentEntry = _quantityEntry;
            }
            return _currentEntry;
        }

        private async void OnQuantityCorrectClicked(object sender, EventArgs e)
        {
            try
            {
                // The on-hand quantity is accepted as the counted one: EditedOnHand copies
                // CurrOnHand, the update time is set and the item is marked Scanned, and then the
                // value is spoken.
                viewModel.CurrentItem.EditedOnHand = viewModel.CurrentItem.CurrOnHand;
                viewModel.CurrentItem.UpdateDateTime = DateTime.Now;
                viewModel.CurrentItem.Scanned = true;
                viewModel.DataStatus = "User: Set Qty as correct.";
                await this.viewModel.Speak($"Quantity Set to {viewModel.CurrentItem.EditedOnHand}", false);
            }
            catch (Exception ex)
            {
                this.HandleError(ex.Message);
            }
        }

        private void OnEntryFocussed(object sender, FocusEventArgs e)
        {
            try
            {
                // The work is queued on the main thread, so it runs after this handler returns.
                this.Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    var entry = (Entry)sender;
                    if (entry.Text is null) return;
                    if (entry.Text.Length == 0) return;
                    double qty = 0;
                    // Null or empty text is left alone. Text that doesn't parse as a number, such
                    // as "abc", becomes "0". The whole text is then selected from position 0, so
                    // typing replaces it.
                    if (!double.TryParse(entry.Text, out qty))
                    {
                        entry.Text = "0";
                    }
                    entry.CursorPosition = 0;
                    entry.SelectionLength = entry.Text.Length;
                });
            }
            catch (Exception ex)
            {
                this.HandleError(ex.Message);
            }

        }

        #endregion

        #region Utility Methods
        /// <summary>
        /// The message goes into DataStatus with an "Error:" prefix and is shown in an alert. The
        /// alert is not awaited, so the caller carries on at once.
        /// </summary>
        private void HandleError(string message)
        {
            viewModel.DataStatus = "Error:" + message;
            this.DisplayAlert("Error:", message, "OK");

        }

        /// <summary>
        /// This works like HandleError but uses a "Warning:" prefix. OnCloseButtonClicked uses it
        /// to tell the user why the page stays open.
        /// </summary>
        private void HandleWarning(string message)
        {
            viewModel.DataStatus = "Warning:" + message;
            this.DisplayAlert("Warning:", message, "OK");

        }

        #endregion

    }
}
