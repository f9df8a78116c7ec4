/*
 * Settings are shown bound to the data layer's setting manager and are saved or discarded when the
 * page closes, and a utilities page can be opened from here. Each navigation step first checks
 * whether this page is modal, so it pops or pushes on the matching stack.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Settings : ContentPage
	{
		private LanvaTix.Data.DataLayer dataSource;
		public SettingManager SettingMan;
		private INavigation navigation;
		/// <summary>
		/// Remembered so its highlight can be cleared when a different cell is tapped.
		/// </summary>
		private ViewCell lastCell;

		public Settings(LanvaTix.Data.DataLayer repo, INavigation navigation)
		{
			InitializeComponent();
			this.navigation = navigation;
			dataSource = repo;
			SettingMan = repo.SettingMan;
			// XAML bindings resolve against the setting manager rather than this page.
			BindingContext = SettingMan;
		}

		public string Version
		{
			get
			{
				return dataSource.Version;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		private void ViewCell_Tapped(object sender, EventArgs e)
		{
			if (lastCell != null)
			{
				lastCell.View.BackgroundColor = Color.Transparent;
			}
			ViewCell cell = (ViewCell)sender;
			// A tapped cell without a view leaves no highlight and keeps lastCell unchanged.
			if (cell.View != null)
			{
				cell.View.BackgroundColor = Color.LightGray;
				lastCell = cell;
			}
		}

		private async void OnbuttonSaveClicked(object sender, EventArgs e)
		{
			// Settings are saved before closing, whereas cancel closes without saving.
			SettingMan.SaveSettings(false);
			await CloseForm();
		}

		private async Task<Page> CloseForm()
		{
			if (dataSource.IsModal(this))
			{
				return await navigation.PopModalAsync();
			}
			return await navigation.PopAsync();
		}

		private async void OnbuttonCancelClicked(object sender, EventArgs e)
		{
			await CloseForm();
		}

		private async void OnbuttonUtilClicked(object sender, EventArgs e)
		{
			try
			{
				Utilities utilities = new Utilities(dataSource, navigation);
				if (dataSource.IsModal(this))
				{
					await navigation.PushModalAsync(utilities);
					return;
				}
				await navigation.PushAsync(utilities);
			}
			catch (Exception ex)
			{
				// Failures are shown as an alert instead of escaping the async void handler.
				await DisplayAlert("Error", "Error:" + ex.Message, "OK");
			}
		}
	}
}
