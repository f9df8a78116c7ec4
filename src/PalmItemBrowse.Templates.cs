/*
 * Builds the list-row visuals for the browse page entirely in code instead of XAML.
 * CreateSessionTemplate returns a DataTemplate for session rows: a two-column grid of four bound
 * labels that turns dim gray when selected. CreatePalmItemView stacks three colored horizontal
 * rows of bound labels and a dashed separator. It gets each bound label from SmallLabel, which
 * sets the shared small font and the binding.
 */
using LanvaTix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace LanvaTix
{
    public partial class PalmItemBrowse : ContentPage
    {
        /// <summary>
        /// The factory lambda runs once per displayed item, so each row gets its own grid and state
        /// group. The bindings resolve against that item's BindingContext, and the nameof paths let
        /// the compiler catch renamed PalmSession properties.
        /// </summary>
        private static DataTemplate CreateSessionTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { RowSpacing = 0 };

                // The state names must match what the framework sets on a selected row. "Normal"
                // has no setters, so the background falls back to its default when selection is
                // cleared.
                var commonStates = new VisualStateGroup { Name = "CommonStates" };
                commonStates.States.Add(new VisualState { Name = "Normal" });
                var selected = new VisualState { Name = "Selected" };
                selected.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.DimGray });
                commonStates.States.Add(selected);
                VisualStateManager.GetVisualStateGroups(grid).Add(commonStates);

                // The first column is fixed at 200 units, and the star column takes whatever width
                // remains.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                double smallSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                var groupLabel = new Label { TextColor = Color.White, FontSize = smallSize };
                // The format wraps the bound value, so a GroupID of 7 shows as "Group ID: 7".
                groupLabel.SetBinding(Label.TextProperty, new Binding(nameof(PalmSession.GroupID), stringFormat: "Group ID: {0}"));
                grid.Children.Add(groupLabel);

                var sessionLabel = new Label { TextColor = Color.LightGreen, FontSize = smallSize };
                Grid.SetColumn(sessionLabel, 1);
                sessionLabel.SetBinding(Label.TextProperty, new Binding(nameof(PalmSession.PalmID), stringFormat: "Session ID: {0}"));
                grid.Children.Add(sessionLabel);

                var timeLabel = new Label { TextColor = Color.LightYellow, FontSize = smallSize };
                Grid.SetRow(timeLabel, 1);
                // TimeStamp gets no format specifier, so it uses its default string form after the
                // " Time:" prefix.
                timeLabel.SetBinding(Label.TextProperty, new Binding(nameof(PalmSession.TimeStamp), stringFormat: " Time:{0}"));
                grid.Children.Add(timeLabel);

                var itemsLabel = new Label { TextColor = Color.White, FontSize = smallSize };
                Grid.SetRow(itemsLabel, 1);
                Grid.SetColumn(itemsLabel, 1);
                // No format is applied, so ItemsLabel is shown exactly as the model builds it.
                itemsLabel.SetBinding(Label.TextProperty, new Binding(nameof(PalmSession.ItemsLabel), BindingMode.OneWay));
                grid.Children.Add(itemsLabel);

                return grid;
            });
        }

		/// <summary>
		/// Unlike the session template, these bindings use plain string paths, so a renamed model
		/// property fails silently at runtime instead of at compile time.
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
			// The format uses hh, a 12-hour clock with no AM/PM, so 13:05 on March 4 shows as "03
			// 04 01:05".
			headerRow.Children.Add (SmallLabel ("DateStamp", Color.LightGreen, LayoutOptions.CenterAndExpand, "{0:MM dd hh:mm}"));
			headerRow.Children.Add (SmallLabel ("ScannedString", Color.DarkSeaGreen, LayoutOptions.CenterAndExpand));
			itemLayout.Children.Add (headerRow);

			var quantityRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.DarkBlue
			};
			var itemNumberLabel = SmallLabel ("ItemNumber", Color.White, LayoutOptions.CenterAndExpand);
			// This is a minimum only, so it matters only when the row is squeezed by its siblings.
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

			// The separator is not bound and shows the same fixed text under every item.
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
		/// The path is relative to whatever BindingContext the label inherits. When stringFormat is
		/// null, the raw value is displayed.
		/// </summary>
		static Label SmallLabel (string path, Color textColor, LayoutOptions horizontalOptions, string stringFormat = null)
		{
			var label = new Label
			{
				TextColor = textColor,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
				HorizontalOptions = horizontalOptions
			};
			label.SetBinding (Label.TextProperty, path, stringFormat: stringFormat);
			return label;
		}
    }
}
