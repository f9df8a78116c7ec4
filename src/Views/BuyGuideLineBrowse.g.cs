#pragma warning disable 1591

using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix.Views {
    /// <summary>
    /// Page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuyGuideLineBrowse : Xamarin.Forms.ContentPage {
        
        private Xamarin.Forms.INavigation myNav;
        
        private LanvaTix.ViewModels.ViewModelBuyGuide _vm;

        private int DeleteConfirm = 3;

        public BuyGuideLineBrowse(LanvaTix.ViewModels.ViewModelBuyGuide vm, Xamarin.Forms.INavigation nav)
        {
            this.InitializeComponent();
            myNav = nav;
            _vm =vm;
            this.BindingContext=_vm;
            
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                await _vm.RefreshUI();
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", ex.ToString(), "OK");
            }
        }

        private async void OnRefreshButtonClicked(object sender, EventArgs e)
        {
            try
            {
                await _vm.RefreshUI();
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", ex.ToString(), "OK");
            }
        }

        private async void OnLeave4000ButtonClicked(object sender, EventArgs e)
        {
            try
            {
                _vm.Leave4000();
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", ex.ToString(), "OK");
            }
        }

        private async void OnDeleteButtonClicked(object sender, EventArgs e)
        {
            try
            {
                bool b = await DisplayAlert("Delete All Local BuyGuide Items?", "Are you sure?", "Yes", "No");
                if(b)
                {
                    _vm.CancelDownload();
                    await _vm.DeleteLocal();
                    await _vm.RefreshUI();
                }
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", ex.ToString(), "OK");
            }
        }

        private async void OnDownloadButtonClicked(object sender, EventArgs e)
        {
            try
            {
                _vm.CancelDownload();
                if(_vm.ItemCountLocal>0)
                {
                    bool ok = await DisplayAlert($"There are {_vm.ItemCountLocal} previous items downloaded.", "Delete old items before downloading new? (recommended)", "Delete", "Update Existing");
                    if(ok)
                    {
                        await _vm.DeleteLocal();
                        await _vm.RefreshUI();
                    }
                }
                await _vm.DownloadAll(_vm.StoreNumber, _vm.LotSize);
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", ex.ToString(), "OK");
            }
        }

        private async void OnEditButtonClicked(object sender, EventArgs e)
        {
            try
            {
                LanvaTix.ViewModels.ViewModelEditOrder _vmEdOrd = new ViewModels.ViewModelEditOrder(_vm.DataSource, Navigation);
                _vmEdOrd.BuyGuideMode=true;
                await _vmEdOrd.RefreshOrderSummaries();
                PickEditOrder pick = new PickEditOrder(_vmEdOrd);
                await myNav.PushAsync(pick);
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", ex.ToString(), "OK");
            }
        }


        private async void OnItemSelected(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.CurrentSelection.Count > 0)
                {
                    await _vm.SelectItem(((LanvaTix.Models.BuyGuideLine)e.CurrentSelection[0]).ItemNumber);
                    await myNav.PushAsync(new ViewBuyGuideItem(_vm));
                }
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", ex.ToString(), "OK");
            }
        }

        private async void OnFindButtonClicked(object sender, EventArgs e)
        {
            try
            {
                _vm.Find(_vm.SearchText);
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", ex.ToString(), "OK");
            }
        }

        private async void OnQuitButtonClicked(object sender, EventArgs e)
        {
            _vm.CancelDownload();
        }

        private async void OnBackButtonClicked(object sender, EventArgs e)
        {
            _vm.CancelDownload();
            await PopMe();
        }

        private async Task<bool> PopMe()
        {
            await myNav.PopAsync();
            return true;
        }
    }
}
