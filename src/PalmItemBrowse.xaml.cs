/*
 * Lets the user close the page or manage the saved palm sessions held by the view model passed in,
 * which is also the binding context. Most handlers ask for a yes/no confirmation before calling a
 * view model delete method. The page keeps no data of its own.
 */
using LanvaTix.Models;
using LanvaTix.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PalmItemBrowse : ContentPage
    {
        ViewModelDataPalm viewModel;

        public PalmItemBrowse(ViewModelDataPalm viewModel)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            this.viewModel = viewModel;
            BindingContext = viewModel;
        }

        async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            Pop();
        }

        /// <summary>
        /// Asks the data source whether this page was shown modally and pops the matching
        /// navigation stack. Popping the other stack would act on the wrong page.
        /// </summary>
        async void Pop()
        {
            if (viewModel.DataSource.IsModal(this))
                await Navigation.PopModalAsync();
            else
                await Navigation.PopAsync();
        }

        async void OnDeleteButtonClicked(object sender, EventArgs e)
        {
            PalmSession session = viewModel.SelectedPalmSession;

            // A null selection stops here with an alert, so the confirmation prompt below can read
            // the session's counts and group.
            if (session == null)
            {
                await DisplayAlert($"No Session", "Select a session and try again", "OK");
                return;
            }

            bool selection = await DisplayAlert($"Are You Sure?", $"Delete {session.ItemsCount} saved items w/{session.ItemsScanned} scanned for {session.GroupID}?", "Yes", "No");
            if (selection)
            {
                viewModel.DeleteCurrentPalmSession();
            }
        }

        async void OnDeleteAllButtonClicked(object sender, EventArgs e)
        {
            bool selection = await DisplayAlert($"Are You Sure?", $"Delete all saved items for all groups", "Yes", "No");
            if (selection)
            {
                viewModel.DeleteAllPalmSessions();
            }
        }

        async void OnDeleteOldButtonClicked(object sender, EventArgs e)
        {
            // The prompt shows the view model's current Days value as the age threshold.
            bool selection = await DisplayAlert($"Are You Sure?", $"Delete saved items more than {viewModel.Days} days old?", "Yes", "No");
            if (selection)
            {
                viewModel.DeleteOldPalmSessions();
            }
        }

        void OnShowAllButtonClicked(object sender, EventArgs e)
        {
            viewModel.ShowAllPalmItems();
        }

        async void OnDeleteDatabaseButtonClicked(object sender, EventArgs e)
        {
            bool selection = await DisplayAlert($"Are You Sure?", $"This will delete your entire local database (including offline order and receiving items!)?", "Yes", "No");
            if (selection)
            {
                // A second confirmation guards the reset because it removes the whole local
                // database, not just palm sessions. Declining either alert changes nothing.
                bool secondary = await DisplayAlert($"Are You Really Sure?", $"Have DrasaRa Support personnel requested you to delete your database?", "Yes", "No");
                if (secondary)
                {
                    viewModel.DataSource.ResetDatabase();
                    viewModel.ModelStatus = $"Local database has been reset";                    
                }
            }            
        }
    }
}
