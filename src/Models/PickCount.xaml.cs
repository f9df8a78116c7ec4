/*
 * Code-behind for a page where the user picks a count from a shared count view model, then edits
 * it, opens its settings or goes back. The constructor binds the page to the view model and
 * preselects the entry when the list holds exactly one. Editing pushes an edit page that shares
 * the same view model and navigation, then refreshes the items.
 */
using LanvaTix.ViewModels;
using LanvaTix.Views;
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix.Models
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickCount : ContentPage
    {
        /// <summary>
        /// Held from the constructor and used only for the edit flow; settings and cancel use the
        /// page's own Navigation property.
        /// </summary>
        INavigation navigation;
        ViewModelCount vmCount;

        //////////////////////////////////////////////////////////////////////////////////////////
        public PickCount(ViewModelCount vmCount, INavigation nav)
        {
            InitializeComponent();
            navigation=nav;
            this.vmCount=vmCount;
            this.BindingContext = this.vmCount;
            try
            {
                // A null Counts list throws here and ends in the alert below instead of crashing
                // the page.
                if (vmCount.Counts.Count==1)
                {
                    vmCount.SelectedCount = vmCount.Counts[0];
                }
            }
            catch (Exception x)
            {
                // Not awaited because a constructor cannot await.
                DisplayAlert("Error:", x.Message, "OK");
            }
        }


        //////////////////////////////////////////////////////////////////////////////////////////
        async void OnSettingsButtonClicked(object sender, EventArgs e)
        {
            try
            {
                ViewModelSettings vmSettings = new ViewModelSettings(vmCount.DataSource, Navigation, "Count");
                await Navigation.PushAsync(new ReceiveCountSettings(vmSettings));
            }
            catch (Exception x)
            {
                await DisplayAlert("Error:", x.Message, "OK");
            }
        }


        //////////////////////////////////////////////////////////////////////////////////////////
        async void OnEditCountClicked(object sender, EventArgs args)
        {
            try
            {
                if (vmCount.SelectedCount != null)
                {
                    vmCount.CurrentItem=null;
                    EditCount ec = new EditCount(vmCount, navigation);
                    await navigation.PushAsync(ec);

                    // Runs once the push completes, while the edit page is showing, not after it
                    // closes.
                    Boolean connect = await vmCount.RefreshItems();
                }
                else
                {
                    await DisplayAlert("Count:", "Select a Count", "OK");
                }
            }
            catch (Exception x)
            {
                // Stores the full exception text for the bound status, while the alert shows only
                // the message.
                vmCount.DataStatus = "Error:" + x.ToString();
                await DisplayAlert("Error:", x.Message, "OK");
            }
        }


        //////////////////////////////////////////////////////////////////////////////////////////
        async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

    }




}
