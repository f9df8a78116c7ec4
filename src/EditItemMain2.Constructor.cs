/*
 * Builds the page, then binds the quantity, minimum and maximum entries two-way to the binding
 * context's InvPair values, each following the context's ReadOnly flag.
 */
using LanvaTix.Models;
using LanvaTix.ViewModels;
using Xamarin.Forms;

namespace LanvaTix
{
    public partial class EditItemMain2
    {
		public EditItemMain2()
		{
			InitializeComponent();
			// Runs after InitializeComponent so the entry controls exist before bindings attach.
			BindQuantityAndLimits();
		}

		private void BindQuantityAndLimits()
		{
			// Paths resolve against whatever BindingContext is set later.
			_quantityEntry.SetBinding(Entry.TextProperty, "InvPair.CurrentQuantityOnHand", BindingMode.TwoWay);
			_quantityEntry.SetBinding(Entry.IsReadOnlyProperty, "ReadOnly");
			_minimumEntryS.SetBinding(Entry.TextProperty, "InvPair.CurrentMinimum", BindingMode.TwoWay);
			_minimumEntryS.SetBinding(Entry.IsReadOnlyProperty, "ReadOnly");
			_maximumEntryS.SetBinding(Entry.TextProperty, "InvPair.CurrentMaximum", BindingMode.TwoWay);
			_maximumEntryS.SetBinding(Entry.IsReadOnlyProperty, "ReadOnly");
		}
	}
}
