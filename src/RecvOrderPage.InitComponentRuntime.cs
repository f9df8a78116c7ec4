/*
 * Loads the page's XAML at runtime, then looks up three named controls and stores them in the
 * page's fields for use in code.
 */
using LanvaTix.Models;
using LanvaTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    public partial class RecvOrderPage : ContentPage
    {
        private void __InitComponentRuntime()
        {
            // This must run first, because the named elements exist only after the XAML has been
            // loaded.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::LanvaTix.RecvOrderPage));
            this.LabelTitle = this.FindByName<global::Xamarin.Forms.Label>("LabelTitle");
            this.PalmItemCollectionView = this.FindByName<global::Xamarin.Forms.CollectionView>("PalmItemCollectionView");
            this._quantityEntry = this.FindByName<global::Xamarin.Forms.Entry>("_quantityEntry");
        }
    }
}
