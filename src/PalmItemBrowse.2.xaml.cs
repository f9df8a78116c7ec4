using LanvaTix.ViewModels;
using System;
using Xamarin.Forms;

namespace LanvaTix
{
    public partial class PalmItemBrowse : ContentPage
    {
        /// <summary>
        /// Bindings use relative paths, so BindingContext must be a ViewModelDataPalm.
        /// </summary>
        public PalmItemBrowse()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the page in code; six header columns all share FontSizeNormal.
        /// </summary>
        private void InitializeComponent()
        {
            var sessionPicker = new Picker();
            sessionPicker.SetBinding(Picker.ItemsSourceProperty, nameof(ViewModelDataPalm.LocalPalmSessions));
            sessionPicker.SetBinding(Picker.SelectedItemProperty, nameof(ViewModelDataPalm.SelectedPalmSession));

            var header = new Grid();
            for (int column = 0; column < 6; column++)
            {
                var headerLabel = new Label();
                headerLabel.SetBinding(Label.FontSizeProperty, nameof(ViewModelDataPalm.FontSizeNormal));
                header.Children.Add(headerLabel, column, 0);
            }

            PalmItemListView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                Header = header
            };
            PalmItemListView.SetBinding(ItemsView.ItemsSourceProperty, nameof(ViewModelDataPalm.LocalPalmItems));
            PalmItemListView.SetBinding(SelectableItemsView.SelectedItemProperty, nameof(ViewModelDataPalm.SelectedPalmItem));

            var daysEntry = new Entry { Keyboard = Keyboard.Numeric };
            daysEntry.SetBinding(Entry.TextProperty, nameof(ViewModelDataPalm.Days));
            daysEntry.SetBinding(Entry.FontSizeProperty, nameof(ViewModelDataPalm.FontSizeNormal));

            var statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, nameof(ViewModelDataPalm.ModelStatus));

            Content = new StackLayout
            {
                Children =
                {
                    sessionPicker,
                    PalmItemListView,
                    daysEntry,
                    statusLabel
                }
            };
        }
    }
}
