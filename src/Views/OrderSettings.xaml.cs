/*
 * A settings page that binds to the view model it is given and hides its navigation bar. Its close
 * button removes the page from the modal or the navigation stack, depending on how it was shown.
 * Its feedback button hands off to the view model.
 */
using System;
using System.Threading.Tasks;

using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanvaTix.ViewModels;

namespace LanvaTix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderSettings : ContentPage
	{
        ViewModelSettings viewModel;

        public OrderSettings(ViewModelSettings vmSettings)
		{
			InitializeComponent();
            // Kept so the click handlers and Pop can reach the view model's navigation and data
            // source.
            viewModel = vmSettings;
            BindingContext = vmSettings;
            NavigationPage.SetHasNavigationBar(this, false);
        }

       
        async void OnCloseClicked(object sender, EventArgs e)
        {
            await Pop();
        }

        async void OnFeedbackClicked(object sender, EventArgs e)
        {          
            await viewModel.ShowFeedBackSettings();
        }


        private async Task<bool> Pop()
        {
            // The view model's data source decides whether this page sits on the modal stack,
            // which selects PopModalAsync or PopAsync.
            if (viewModel.DataSource.IsModal(this))
            {
                await viewModel.Navigation.PopModalAsync();
                return true;
            }
            else
            {
                await viewModel.Navigation.PopAsync();
                return true;
            }
        }
    }
}
