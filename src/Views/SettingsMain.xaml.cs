using LanvaTix.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsMain : ContentPage
    {
        private ViewModelSettings viewModel;

        public SettingsMain(ViewModelSettings vm)
        {
            InitializeComponent();
            viewModel = vm;
            BindingContext = vm;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private async void OnbuttonSettingsClicked(object sender, EventArgs e) => await Open(() => new Settings(viewModel.DataSource, Navigation));

        private async void OnbuttonLanvaTixSettingsClicked(object sender, EventArgs e) => await Open(() => new LanvaTixSettings(viewModel, Navigation));

        private async void OnbuttonPrinterSettingsClicked(object sender, EventArgs e) => await Open(() => new PrinterSettings(viewModel, Navigation));

        private async void OnbuttonUtilitiesClicked(object sender, EventArgs e) => await Open(() => new Utilities(viewModel.DataSource, Navigation));

        private async void OnbuttonBuyGuideClicked(object sender, EventArgs e)
        {
            try
            {
                // BuyGuideLineBrowse always closes with PopAsync on the navigation it is given, so
                // it is always pushed, never shown modally. A modal hub has no stack to push on:
                // it closes, and the buy guide is pushed on the stack under it.
                INavigation nav = Navigation;
                if (viewModel.DataSource.IsModal(this))
                {
                    await Navigation.PopModalAsync();
                    nav = viewModel.Navigation;
                }
                var vmBuyGuide = new ViewModelBuyGuide(viewModel.DataSource, nav);
                await nav.PushAsync(new BuyGuideLineBrowse(vmBuyGuide, nav));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error:", ex.Message, "OK");
            }
        }

        private async void OnbuttonCloseClicked(object sender, EventArgs e)
        {
            try
            {
                // Closing must match how the page was shown: modal from the price checker, pushed
                // from the inventory start page.
                if (viewModel.DataSource.IsModal(this))
                    await Navigation.PopModalAsync();
                else
                    await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error:", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Shows a settings page the same way this page was shown, so the page's own close
        /// (PopModalAsync when it is modal, PopAsync otherwise) pops the matching stack.
        /// </summary>
        private async Task Open(Func<Page> createPage)
        {
            try
            {
                if (viewModel.DataSource.IsModal(this))
                    await Navigation.PushModalAsync(createPage());
                else
                    await Navigation.PushAsync(createPage());
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error:", ex.Message, "OK");
            }
        }
    }
}
