/*
 * Shows one buy-guide entry from a view model passed in by the caller, and goes back to the
 * previous page when OK is pressed.
 */
using LanvaTix.ViewModels;
using LanvaTix.Views;
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewBuyGuideItem : ContentPage
    {
        private ViewModelBuyGuide vm;

        /// <summary>
        /// Uses the caller's view model instance instead of creating one, so the page shows state
        /// already set on it.
        /// </summary>
        public ViewBuyGuideItem(ViewModelBuyGuide vm)
        {
            InitializeComponent();
            this.vm = vm;
            // The XAML binds BuyGuideItem.* paths: the line chosen with SelectItem.
            BindingContext = vm;
        }

        private async void OnOKButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
