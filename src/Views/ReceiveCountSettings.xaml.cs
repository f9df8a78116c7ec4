/*
 * Settings page bound to a shared ViewModelSettings, where the close button pops this page from
 * whichever navigation stack holds it and the feedback button hands off to the view model.
 */
using LanvaTix.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReceiveCountSettings : ContentPage {
		private ViewModelSettings viewModel;
		public ReceiveCountSettings (ViewModelSettings vmSettings) {
			InitializeComponent ();
			viewModel = vmSettings;
			BindingContext = vmSettings;
			// Hides the navigation bar, so the close button is what leaves this page.
			NavigationPage.SetHasNavigationBar(this, false);
		}

		private async void OnCloseClicked(Object sender, EventArgs e) {
			await Pop ();
		}


		private async void OnFeedbackClicked(Object sender, EventArgs e) {
			await viewModel.ShowFeedBackSettings ();
		}

		private async Task<bool> Pop() {
			// Modal pages live on a separate stack, so the pop call depends on how this page was
			// shown.
			if ( viewModel.DataSource.IsModal (this) ) {
				await viewModel.Navigation.PopModalAsync ();
				return true;
			} else {
				await viewModel.Navigation.PopAsync ();
				return true;
			}
		}

	}
}
