/*
 * Builds a data template that shows each item as one small dark slate gray label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix.Views
{
	public partial class StartPageInventory : ContentPage {

		static DataTemplate CreateLineTemplate ()
		{
			return new DataTemplate (() => {
				var lineLayout = new StackLayout {
					Spacing = 0
				};
				var lineLabel = new Label {
					FontSize = 9,
					TextColor = Color.DarkSlateGray
				};
				// The path "." binds the label's text to the item itself, not to one of its
				// properties.
				lineLabel.SetBinding (Label.TextProperty, ".");
				lineLayout.Children.Add (lineLabel);
				return lineLayout;
			});
		}
	}
}
