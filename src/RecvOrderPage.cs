/*
 * Builds the visual tree for one row of a list, a Grid with three columns and two rows of labels
 * bound to the row's item, plus a divider along the bottom. Each call returns a new Grid, and each
 * binding resolves against that row's binding context.
 */
using Xamarin.Forms;

namespace LanvaTix {
    public partial class RecvOrderPage {

        private sealed partial class ItemTemplateLoader {

            internal object LoadDataTemplate() {
                var grid = new Grid();
                grid.RowSpacing = 0d;

                // Only the Selected state has a setter, so moving back to Normal drops the DimGray
                // background.
                var commonStates = new VisualStateGroup { Name = "CommonStates" };
                var normalState = new VisualState { Name = "Normal" };
                commonStates.States.Add(normalState);
                var selectedState = new VisualState { Name = "Selected" };
                selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.DimGray });
                commonStates.States.Add(selectedState);
                VisualStateManager.GetVisualStateGroups(grid).Add(commonStates);

                // The first column is fixed at 200 units, and the other two share the remaining
                // width equally.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var itemNumberLabel = new Label();
                // The format adds a leading space, so an ItemNumber of 1234 shows as " 1234". The
                // text colour comes from SavedStatusColor, so it follows the item's value.
                itemNumberLabel.SetBinding(Label.TextProperty, new Binding("ItemNumber", stringFormat: " {0}"));
                itemNumberLabel.FontSize = 14;
                itemNumberLabel.SetBinding(Label.TextColorProperty, new Binding("SavedStatusColor"));
                itemNumberLabel.FontAttributes = FontAttributes.Bold;
                grid.Children.Add(itemNumberLabel);

                var orderQtyLabel = new Label();
                Grid.SetColumn(orderQtyLabel, 1);
                orderQtyLabel.TextColor = Color.Pink;
                // An OrderQty of 5 shows as " Inv:5" in pink, beside the received quantity "
                // Rcv:n" in column 2.
                orderQtyLabel.SetBinding(Label.TextProperty, new Binding("OrderQty", stringFormat: " Inv:{0}"));
                grid.Children.Add(orderQtyLabel);

                var receivedQtyLabel = new Label();
                Grid.SetColumn(receivedQtyLabel, 2);
                receivedQtyLabel.TextColor = Color.Yellow;
                receivedQtyLabel.SetBinding(Label.TextProperty, new Binding("Qty", stringFormat: " Rcv:{0}"));
                receivedQtyLabel.HorizontalTextAlignment = TextAlignment.Start;
                grid.Children.Add(receivedQtyLabel);

                var descriptionLabel = new Label();
                // The description spans columns 0 and 1 of the second row, which leaves column 2
                // free for the scanned string.
                Grid.SetRow(descriptionLabel, 1);
                Grid.SetColumnSpan(descriptionLabel, 2);
                descriptionLabel.TextColor = Color.LightCyan;
                descriptionLabel.FontSize = 12;
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description1", stringFormat: "  {0}"));
                grid.Children.Add(descriptionLabel);

                var scannedLabel = new Label();
                Grid.SetRow(scannedLabel, 1);
                Grid.SetColumn(scannedLabel, 2);
                scannedLabel.TextColor = Color.White;
                scannedLabel.FontSize = 11;
                scannedLabel.SetBinding(Label.TextProperty, new Binding("ScannedString", stringFormat: " {0}"));
                grid.Children.Add(scannedLabel);

                // The divider spans all three columns and is pinned to the bottom of the second
                // row, so it marks the boundary between list items.
                var divider = new BoxView();
                divider.HeightRequest = 2d;
                divider.BackgroundColor = Color.Black;
                Grid.SetColumnSpan(divider, 3);
                Grid.SetRow(divider, 1);
                divider.VerticalOptions = LayoutOptions.End;
                grid.Children.Add(divider);

                return grid;
            }
        }
    }
}
