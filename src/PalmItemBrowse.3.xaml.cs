using LanvaTix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace LanvaTix
{
    public partial class PalmItemBrowse : ContentPage
    {
        /// <summary>
        /// Builds the row template for the session list: a two-column grid with group and session
        /// IDs on top, time and item summary below.
        /// </summary>
        private static DataTemplate CreateSessionTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { RowSpacing = 0 };

                // The group and state names must be exactly "CommonStates", "Normal" and
                // "Selected"; Xamarin.Forms applies them by name, so a misspelling silently drops
                // the grey highlight.
                var commonStates = new VisualStateGroup { Name = "CommonStates" };
                // An empty Normal state is kept so the background reverts when the row is
                // deselected.
                commonStates.States.Add(new VisualState { Name = "Normal" });
                var selected = new VisualState { Name = "Selected" };
                selected.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.DimGray });
                commonStates.States.Add(selected);
                VisualStateManager.GetVisualStateGroups(grid).Add(commonStates);

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                double smallSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                var groupLabel = new Label { TextColor = Color.White, FontSize = smallSize };
                groupLabel.SetBinding(Label.TextProperty, new Binding(nameof(PalmSession.GroupID), stringFormat: "Group ID: {0}"));
                grid.Children.Add(groupLabel);

                var sessionLabel = new Label { TextColor = Color.LightGreen, FontSize = smallSize };
                Grid.SetColumn(sessionLabel, 1);
                sessionLabel.SetBinding(Label.TextProperty, new Binding(nameof(PalmSession.PalmID), stringFormat: "Session ID: {0}"));
                grid.Children.Add(sessionLabel);

                var timeLabel = new Label { TextColor = Color.LightYellow, FontSize = smallSize };
                // No row definitions are added; setting row 1 makes the grid create a second
                // auto-sized row.
                Grid.SetRow(timeLabel, 1);
                timeLabel.SetBinding(Label.TextProperty, new Binding(nameof(PalmSession.TimeStamp), stringFormat: " Time:{0}"));
                grid.Children.Add(timeLabel);

                var itemsLabel = new Label { TextColor = Color.White, FontSize = smallSize };
                Grid.SetRow(itemsLabel, 1);
                Grid.SetColumn(itemsLabel, 1);
                // ItemsLabel is bound as is, without a format string, unlike the other labels.
                itemsLabel.SetBinding(Label.TextProperty, new Binding(nameof(PalmSession.ItemsLabel), BindingMode.OneWay));
                grid.Children.Add(itemsLabel);

                return grid;
            });
        }
    }
}
