/*
 * Builds the page, binds it to a view model, and runs that view model's item-loading command when
 * the list refreshes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using LanvaTix.Services;
using LanvaTix.ViewModels;

namespace LanvaTix
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PalmItemBrowse : ContentPage
	{
		IRFIDInterface rfidServ = DependencyService.Get<IRFIDInterface>();
		ShowItemsViewModel showViewModel = new ShowItemsViewModel();
		public PalmItemBrowse ()
		{
			InitializeComponent ();
			BindingContext = showViewModel;
			// This is the same instance set as BindingContext, so a refresh reloads the data the
			// page shows.
			palmItemList.RefreshCommand = showViewModel.LoadItemsCommand;
		}
	}
}
