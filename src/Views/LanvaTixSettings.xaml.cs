/*
 * Settings page that binds to the view model it is given and hides the navigation bar. One button
 * runs the view model's calibration and shows any error in an alert. Another closes the page.
 */
using LanvaTix.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix.Views
{
	//Desc:  Settings to control app behavior.
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LanvaTixSettings : ContentPage
	{
		ViewModelSettings viewModel;

		public LanvaTixSettings(LanvaTix.ViewModels.ViewModelSettings vmSettings, INavigation nav)
		{
			InitializeComponent();
			viewModel = vmSettings;
			BindingContext = vmSettings;
			NavigationPage.SetHasNavigationBar(this, false);
		}

		async void OnButtonCalibrateClicked(object sender, EventArgs e)
		{
			try
			{
				await viewModel.CalibrateZebra();
			}
			catch (Exception ex)
			{
				// The failure is shown here because an exception leaving an async void handler
				// would go unhandled.
				await DisplayAlert("Error:", ex.Message, "OK");
			}
		}

		async void OnCloseClicked(object sender, EventArgs e)
		{
			await Pop();
		}

		async Task<bool> Pop()
		{
			// Picks the modal or stack pop to match how this page was shown.
			if (viewModel.DataSource.IsModal(this))
			{
				await viewModel.Navigation.PopModalAsync();
				return true;
			}
			await viewModel.Navigation.PopAsync();
			return true;
		}
	}
}
