/*
 * Builds the item-details section of the edit page in code as one stack of entries, check boxes
 * and buttons. None of the controls are given values directly. Their text, checked state,
 * visibility and enabled state all come from bindings, and the binding paths are resolved against
 * whatever BindingContext the returned view inherits. The two-way bindings write edits back to the
 * InvPair and page-level properties. One-way bindings only let those properties switch controls
 * on, off, or out of view.
 */
using Android.Media;
using Android.Views;
using Android.Views.Accessibility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanvaTix.ViewModels;

using Honeywell.AIDC.CrossPlatform;
using LanvaTix.Models;
using Xamarin.Essentials;
using Plugin.SimpleAudioPlayer;
using SQLite;
using Xamarin.Forms.Internals;

namespace LanvaTix
{
    public partial class EditItemMain2 : ContentPage
    {
        /// <summary>
        /// Each call builds a fresh, unconnected control tree. No binding names a Source, so the
        /// tree shows nothing useful until it sits under an element whose BindingContext exposes
        /// InvPair, ReadOnly and the other paths used here.
        /// </summary>
        private View CreateItemDetailsLayout()
        {
            // The minimum and maximum entries are made read-only when ReadOnly is true. The pack
            // quantity entry has no such binding and stays editable either way.
            var minimumEntry = new Entry { Keyboard = Keyboard.Numeric };
            minimumEntry.SetBinding(Entry.TextProperty, new Binding("InvPair.CurrentMinimum", BindingMode.TwoWay));
            minimumEntry.SetBinding(Entry.IsReadOnlyProperty, new Binding("ReadOnly"));

            var packQtyEntry = new Entry { Keyboard = Keyboard.Numeric };
            packQtyEntry.SetBinding(Entry.TextProperty, new Binding("InvPair.CurrentItem.PackQty", BindingMode.TwoWay));

            var maximumEntry = new Entry { Keyboard = Keyboard.Numeric };
            maximumEntry.SetBinding(Entry.TextProperty, new Binding("InvPair.CurrentMaximum", BindingMode.TwoWay));
            maximumEntry.SetBinding(Entry.IsReadOnlyProperty, new Binding("ReadOnly"));

            // Hiding this layout when MinMaxVertical is false removes the pack quantity and
            // maximum entries together. The minimum entry above it stays shown.
            var minMaxLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { packQtyEntry, maximumEntry }
            };
            minMaxLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("MinMaxVertical"));

            // This check box is enabled by the same AllowLiveReadWrite flag that shows the save
            // button.
            var discontinuedInStoreCheck = new CheckBox();
            discontinuedInStoreCheck.SetBinding(VisualElement.IsEnabledProperty, new Binding("AllowLiveReadWrite"));
            discontinuedInStoreCheck.SetBinding(CheckBox.IsCheckedProperty, new Binding("InvPair.DiscontinuedInStore", BindingMode.TwoWay));

            var discontinuedByVendorCheck = new CheckBox();
            discontinuedByVendorCheck.SetBinding(CheckBox.IsCheckedProperty, new Binding("InvPair.CurrentItem.DiscontinuedByVendor", BindingMode.TwoWay));

            var qtyOnOrderEntry = new Entry { Keyboard = Keyboard.Numeric };
            qtyOnOrderEntry.SetBinding(Entry.TextProperty, new Binding("InvPair.CurrentItem.Qtyonorder", BindingMode.TwoWay));

            var qtyOnPromoEntry = new Entry { Keyboard = Keyboard.Numeric };
            qtyOnPromoEntry.SetBinding(Entry.TextProperty, new Binding("InvPair.CurrentItem.Qtyonpromo", BindingMode.TwoWay));

            var qtyOnSpecEntry = new Entry { Keyboard = Keyboard.Numeric };
            qtyOnSpecEntry.SetBinding(Entry.TextProperty, new Binding("InvPair.CurrentItem.Qtyonspec", BindingMode.TwoWay));

            var blueToothCheck = new CheckBox();
            // Because this binding is two-way, toggling the box sets BlueToothIsAvailable as well
            // as reflecting it.
            blueToothCheck.SetBinding(CheckBox.IsCheckedProperty, new Binding("BlueToothIsAvailable", BindingMode.TwoWay));

            var saveButton = new Button();
            saveButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("AllowLiveReadWrite"));
            saveButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("InvPair.EnableSaveButton"));

            // The link and unlink buttons are both shown only when PricerEnabled is true. Their
            // enabled states come from two separate properties, ElabelNotLinked and ElabelLinked.
            var linkButton = new Button();
            linkButton.SetBinding(Button.TextProperty, new Binding("LinkButtonText"));
            linkButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("PricerEnabled"));
            linkButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("InvPair.CurrentItem.ElabelNotLinked"));

            var unlinkButton = new Button();
            unlinkButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("PricerEnabled"));
            unlinkButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("InvPair.CurrentItem.ElabelLinked"));

            // The label section is shown by PricerEnabled and enabled by ElabelLinked. The barcode
            // entry inside it is additionally hidden unless ElabelLinked is true.
            var eLabelLayout = new StackLayout();
            eLabelLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("PricerEnabled"));
            eLabelLayout.SetBinding(VisualElement.IsEnabledProperty, new Binding("InvPair.CurrentItem.ElabelLinked"));

            var eLabelBarcodeEntry = new Entry();
            eLabelBarcodeEntry.SetBinding(Entry.TextProperty, new Binding("InvPair.CurrentItem.ELabelBarcode", BindingMode.TwoWay));
            eLabelBarcodeEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("InvPair.CurrentItem.ElabelLinked"));
            eLabelLayout.Children.Add(eLabelBarcodeEntry);

            // Both status entries are two-way, so typing in them overwrites ModelStatus and
            // DataStatus.
            var modelStatusEntry = new Entry();
            modelStatusEntry.SetBinding(Entry.TextProperty, new Binding("ModelStatus", BindingMode.TwoWay));

            var dataStatusEntry = new Entry();
            dataStatusEntry.SetBinding(Entry.TextProperty, new Binding("DataStatus", BindingMode.TwoWay));

            // The children appear top to bottom in this order, since a StackLayout stacks
            // vertically by default.
            return new StackLayout
            {
                Children =
                {
                    minimumEntry,
                    minMaxLayout,
                    discontinuedInStoreCheck,
                    discontinuedByVendorCheck,
                    qtyOnOrderEntry,
                    qtyOnPromoEntry,
                    qtyOnSpecEntry,
                    blueToothCheck,
                    saveButton,
                    linkButton,
                    unlinkButton,
                    eLabelLayout,
                    modelStatusEntry,
                    dataStatusEntry
                }
            };
        }
    }
}
