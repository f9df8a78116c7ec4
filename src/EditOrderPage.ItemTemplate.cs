/*
 * Builds, in code, the layout for one order line and exposes the view model's data source to the
 * rest of the page. `CreateOrderItem` returns a fresh grid whose labels bind, by property name, to
 * fields of an `Order`, so they show nothing until a binding context is supplied. The grid also
 * gets a "Selected" visual state that tints its background light blue.
 */
using LanvaTix.ViewModels;
using LanvaTix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    public partial class EditOrderPage : ContentPage
    {
        /// <summary>
        /// Returns null instead of throwing when `viewModel` is null. It is re-read on every
        /// access, so it follows whichever view model the page currently holds.
        /// </summary>
        LanvaTix.Data.DataLayer DatabaseController => viewModel?.DataSource;

        /// <summary>
        /// Each call creates a new, unshared set of controls. Binding paths come from `nameof`, so
        /// renaming an `Order` property updates them at compile time.
        /// </summary>
        static Grid CreateOrderItem()
        {
            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };

            // The group and state names must be exactly "CommonStates", "Normal" and "Selected",
            // because Xamarin.Forms looks them up by name. The empty "Normal" state lets a
            // deselected row drop the light blue background again.
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selected = new VisualState { Name = "Selected" };
            selected.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.LightBlue });
            commonStates.States.Add(selected);
            VisualStateManager.GetVisualStateGroups(grid).Add(commonStates);

            // Rows 0, 1 and 2 share the leftover height equally. Row 3 is fixed at one unit and holds
            // the separator line.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            // Column 0 is fixed at 120 units, and the other four split the remaining width
            // equally. For example, at a width of 520 each of them gets 100.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var itemNumber = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            // No column is set, so the item number falls in the default column 0.
            Grid.SetRow(itemNumber, 0);
            itemNumber.SetBinding(Label.TextProperty, nameof(Order.ItemNumber));
            itemNumber.SetBinding(Label.TextColorProperty, nameof(Order.ItemNumberColor));
            grid.Children.Add(itemNumber);

            var cost = new Label
            {
                TextColor = Color.Navy,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(cost, 0);
            Grid.SetColumn(cost, 1);
            // "F2" always shows two decimals in the current culture, so 3.5 is displayed as
            // "3.50".
            cost.SetBinding(Label.TextProperty, new Binding(nameof(Order.Cost1), stringFormat: "{0:F2}"));
            grid.Children.Add(cost);

            var averageCost = new Label
            {
                TextColor = Color.Blue,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(averageCost, 0);
            Grid.SetColumn(averageCost, 2);
            averageCost.SetBinding(Label.TextProperty, new Binding(nameof(Order.Avgcost), stringFormat: "{0:F2}"));
            grid.Children.Add(averageCost);

            var price = new Label
            {
                TextColor = Color.DarkGreen,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(price, 0);
            Grid.SetColumn(price, 3);
            price.SetBinding(Label.TextProperty, new Binding(nameof(Order.Price), stringFormat: "{0:F2}"));
            grid.Children.Add(price);

            var qtyOrder = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(qtyOrder, 0);
            Grid.SetColumn(qtyOrder, 4);
            // The text colour is bound separately through `QtyColor`, so the quantity can be
            // coloured per item.
            qtyOrder.SetBinding(Label.TextProperty, new Binding(nameof(Order.QtyOrder), stringFormat: "{0}"));
            qtyOrder.SetBinding(Label.TextColorProperty, nameof(Order.QtyColor));
            grid.Children.Add(qtyOrder);

            var description1 = new Label
            {
                FontAttributes = FontAttributes.None,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            // Spanning columns 0 to 2 keeps the description clear of the on-hand quantity and the
            // exception codes in columns 3 and 4 of the same row.
            Grid.SetRow(description1, 1);
            Grid.SetColumnSpan(description1, 3);
            description1.SetBinding(Label.TextProperty, nameof(Order.Description1));
            description1.SetBinding(Label.TextColorProperty, nameof(Order.DescColor));
            grid.Children.Add(description1);

            var description2 = new Label
            {
                FontAttributes = FontAttributes.None,
                FontSize = 13
            };
            // Row 2 holds only this label, so columns 3 and 4 stay empty there.
            Grid.SetRow(description2, 2);
            Grid.SetColumnSpan(description2, 3);
            description2.SetBinding(Label.TextProperty, nameof(Order.Description2));
            description2.SetBinding(Label.TextColorProperty, nameof(Order.DescColor));
            grid.Children.Add(description2);

            var qtyOnHand = new Label
            {
                TextColor = Color.DarkSlateBlue,
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(qtyOnHand, 1);
            Grid.SetColumn(qtyOnHand, 3);
            // The format adds a prefix to the value, so a quantity of 12 appears as "QoH 12".
            qtyOnHand.SetBinding(Label.TextProperty, new Binding(nameof(Order.QtyOnHand), stringFormat: "QoH {0}"));
            grid.Children.Add(qtyOnHand);

            var exceptionCodes = new Label
            {
                TextColor = Color.OrangeRed,
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(exceptionCodes, 1);
            Grid.SetColumn(exceptionCodes, 4);
            exceptionCodes.SetBinding(Label.TextProperty, nameof(Order.Exceptcds));
            grid.Children.Add(exceptionCodes);

            // The requested height of 1 matches row 3's fixed height, and `End` pins the line to
            // the bottom of that row.
            var separator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.Gray,
                VerticalOptions = LayoutOptions.End
            };
            // The separator has no column set, so it starts at column 0 and spans all five columns
            // to run the full width.
            Grid.SetColumnSpan(separator, 5);
            Grid.SetRow(separator, 3);
            grid.Children.Add(separator);

            // The grid is returned unbound, and its labels populate only once the caller gives it
            // an `Order` as binding context.
            return grid;
        }
    }
}
