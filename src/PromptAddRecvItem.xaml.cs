/*
 * Asks the user whether to keep or drop the view model's pending scanned item. Accept marks it
 * scanned and adds it, showing any failure in an alert and in DataStatus; both buttons then share
 * one routine that stores the "always" choice and pops the page.
 */
using LanvaTix.Models;
using LanvaTix.ViewModels;
using Plugin.SimpleAudioPlayer;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptAddRecvItem : ContentPage
    {
        public ViewModelReceive viewModelRecv;
        public PromptAddRecvItem(ViewModelReceive vmr)
        {
            InitializeComponent();
            viewModelRecv = vmr;
            BindingContext = vmr;
        }

        private async void OnAcceptButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Marking runs before adding; if it throws, the add is skipped, yet the page still
                // pops below.
                await viewModelRecv.SetItemScanned(viewModelRecv.PendingPalmItem, true, false);
                await viewModelRecv.AddItem(viewModelRecv.PendingPalmItem);
            }
            catch (Exception exc)
            {
                await DisplayAlert("Error", exc.Message, "OK");
                viewModelRecv.DataStatus = "Prompt Add:" + exc.ToString();
            }

            _ = await SetAlwaysValuesAndPop(true);
        }

        private async void OnDiscardButtonClicked(object sender, EventArgs e)
        {
            _ = await SetAlwaysValuesAndPop(false);
        }

        private async Task<Page> SetAlwaysValuesAndPop(bool add)
        {
            // Both flags are cleared first, so with the switch off neither choice carries over;
            // with it on, exactly one is set.
            viewModelRecv.AlwaysAddItems = false;
            viewModelRecv.AlwaysDiscardScansNotfound = false;
            if (AlwaysDoThisSwitch.IsToggled)
            {
                viewModelRecv.AlwaysAddItems = add;
                viewModelRecv.AlwaysDiscardScansNotfound = !add;
            }

            return await Navigation.PopAsync();
        }
    }
}
