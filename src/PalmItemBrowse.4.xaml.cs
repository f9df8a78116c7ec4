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
			// Pulling the list down runs the view model's load command; the page adds no refresh
			// logic of its own.
			palmItemList.RefreshCommand = showViewModel.LoadItemsCommand;
		}

		/// <summary>
		/// Builds one list entry as three coloured rows and a divider, all bound to the entry's
		/// item rather than the page.
		/// </summary>
		static View CreatePalmItemView ()
		{
			var itemLayout = new StackLayout { Spacing = 0 };

			var headerRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.DarkGreen
			};
			headerRow.Children.Add (SmallLabel ("PalmID", Color.LightGray, LayoutOptions.CenterAndExpand));
			headerRow.Children.Add (SmallLabel ("PONo", Color.Gray, LayoutOptions.CenterAndExpand));
			// The format uses "hh", a 12-hour clock with no AM/PM marker, so a morning and an
			// evening scan at the same hour show the same text.
			headerRow.Children.Add (SmallLabel ("DateStamp", Color.LightGreen, LayoutOptions.CenterAndExpand, "{0:MM dd hh:mm}"));
			headerRow.Children.Add (SmallLabel ("ScannedString", Color.DarkSeaGreen, LayoutOptions.CenterAndExpand));
			itemLayout.Children.Add (headerRow);

			var quantityRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.DarkBlue
			};
			var itemNumberLabel = SmallLabel ("ItemNumber", Color.White, LayoutOptions.CenterAndExpand);
			// The minimum width keeps the item number from being squeezed to nothing when the
			// other labels in the row expand.
			itemNumberLabel.MinimumWidthRequest = 75;
			quantityRow.Children.Add (itemNumberLabel);
			quantityRow.Children.Add (SmallLabel ("OrderQty", Color.Orange, LayoutOptions.CenterAndExpand));
			quantityRow.Children.Add (SmallLabel ("Qty", Color.Yellow, LayoutOptions.CenterAndExpand));
			quantityRow.Children.Add (SmallLabel ("ScanOrder", Color.LightBlue, LayoutOptions.CenterAndExpand));
			itemLayout.Children.Add (quantityRow);

			var descriptionRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.DarkSlateBlue
			};
			var descriptionLabel = SmallLabel ("Description1", Color.LightBlue, LayoutOptions.StartAndExpand);
			descriptionLabel.MinimumWidthRequest = 75;
			descriptionRow.Children.Add (descriptionLabel);
			descriptionRow.Children.Add (SmallLabel ("PromoID", Color.LightCyan, LayoutOptions.CenterAndExpand));
			itemLayout.Children.Add (descriptionRow);

			itemLayout.Children.Add (new Label
			{
				Text = "---------------------------------------",
				TextColor = Color.LightCoral,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
				HorizontalOptions = LayoutOptions.CenterAndExpand
			});

			return itemLayout;
		}

		/// <summary>
		/// The optional format is applied only to the bound value.
		/// </summary>
		static Label SmallLabel (string path, Color textColor, LayoutOptions horizontalOptions, string stringFormat = null)
		{
			var label = new Label
			{
				TextColor = textColor,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
				HorizontalOptions = horizontalOptions
			};
			// Each path names a property on the bound item, so a renamed or misspelled property
			// leaves that label blank with no error.
			label.SetBinding (Label.TextProperty, path, stringFormat: stringFormat);
			return label;
		}
	}
}
