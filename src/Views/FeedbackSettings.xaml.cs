/*
 * Code-behind for a settings page that binds to the feedback-settings view model it is given and
 * forwards each UI event to it: sound and vibration changes, two speech tests, and the save,
 * discard and close buttons. Close leaves the page only when the view model reports no changes.
 * Otherwise an alert tells the user to choose Save or Discard. Every exit goes through Pop, which
 * chooses between modal and stack popping.
 */
using LanvaTix.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackSettings : ContentPage
    {

        private SettingManager settingMan;
        LanvaTix.ViewModels.ViewModelFeedbackSettings viewModel;

		public FeedbackSettings (ViewModelFeedbackSettings vmSettings)
		{
			InitializeComponent();

            viewModel = vmSettings;
            // The XAML bindings resolve against this view model, so it must be assigned before the
            // page is shown.
            this.BindingContext = viewModel;

            NavigationPage.SetHasNavigationBar(this, false);

        }

        async void OnSoundChanged(object sender, EventArgs e)
        {
            await viewModel.SoundChanged();

        }

        async void OnVibChanged(object sender, EventArgs e)

        {
            await viewModel.VibChanged();
        }

        async void OnTestSpeechClicked(object sender, EventArgs e)

        {
            await viewModel.Speak("Testing 123", false);
        }

        async void OnTestSpeechSKUClicked(object sender, EventArgs e)

        {
            // Passes true as Speak's second argument, unlike the plain text test above.
            await viewModel.Speak("5842435", true);
        }

        async void OnSaveClicked(object sender, EventArgs e)
        {
            // The page closes only if Save succeeds. On failure it stays open, and the alert
            // reports how many modified settings remain.
            if (viewModel.Save())
            {
                await Pop();

            }
            else
            {
                await DisplayAlert("Save error", "Unable to save " + viewModel.ModifiedSettings.Count() + " changes.", "OK");
            }

        }

        async void OnDiscardClicked(object sender, EventArgs e)
        {
            await Pop();

        }

        async void OnCloseClicked(object sender, EventArgs e)
        {
            if (viewModel.ThereAreNoChanges)
            {
                await Pop();

            }
            else
            {
                await DisplayAlert("Changes have been made", "There have been " + viewModel.ModifiedSettings.Count() + " changes.  Choose Save or Discard.", "OK");
            }

        }


        async Task<bool> Pop()
        {

            // The page must leave the way it arrived: PopModalAsync if it was pushed modally,
            // PopAsync otherwise. Both branches return true.
            if (viewModel.DataSource.IsModal(this))
            {
                await viewModel.Navigation.PopModalAsync();

                return true;
            }
            else
            {
                await viewModel.Navigation.PopAsync();

                return true;
            }
        }
    }
}
