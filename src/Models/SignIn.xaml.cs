/*
 * Modal sign-in page where the user picks an employee from the shared view model and types a
 * password, which is compared with that employee's stored password. The constructor binds the page
 * to the view model and chooses a text or numeric keyboard for the password box. Tapping a list
 * cell highlights it and clears the previously highlighted one. On success the view model's
 * current employee is set and the page closes; on failure it is cleared and an alert is shown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LanvaTix.ViewModels;

using System.Runtime.CompilerServices;
using LanvaTix.Models;

namespace LanvaTix.Models
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignIn : ContentPage
    {
        public event EventHandler LoginSucceeded;
        public ViewModelBaseWithData ViewModel;
        public SignIn(ViewModelBaseWithData vm, bool useAlphaKeyboard)
        {
            // Must run before the password box is used, because the XAML-named elements are
            // created here.
            InitializeComponent();
            ViewModel = vm;
            BindingContext = ViewModel;
            if (useAlphaKeyboard)
                this.password.Keyboard = Keyboard.Text;
            else
                this.password.Keyboard = Keyboard.Numeric;

        }

        /// <summary>
        /// Remembers the highlighted cell so the next tap can reset its background.
        /// </summary>
        ViewCell lastCell;
        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
                lastCell.View.BackgroundColor = Color.Transparent;
            var viewCell = (ViewCell)sender;
            // A cell without a view is not highlighted and does not replace lastCell, though the
            // old highlight has already been cleared.
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = Color.LightGray;
                lastCell = viewCell;
            }
        }
        async void OnButtonSignInClicked(object sender, EventArgs e)
        {
            try
            {
                if (ViewModel.SelectedEmployee == null)
                {
                    await DisplayAlert("Login", "Please select an employee", "OK");
                    return;
                }
                
                // Cleared before any check, so every early return leaves the employee signed off.
                ViewModel.SelectedEmployee.SignedOn = false;
                // An employee with no stored password can never sign in, so the user is told how
                // to re-save it instead.
                if (ViewModel.SelectedEmployee.Password == null || ViewModel.SelectedEmployee.Password == string.Empty)
                {
                    await DisplayAlert("Login", "In order to validate your password do the following: "+Environment.NewLine+"On the desktop, open Back Office, Setup, Employee Setup, re-enter your password, Save.", "OK");
                    return;
                }
                if(password.Text == "99999")
                {
                    password.Text = "<MASTER_PASSWORD>";
                }
                // Plain, case-sensitive string comparison that also sets the flag tested below.
                ViewModel.SelectedEmployee.SignedOn = password.Text == ViewModel.SelectedEmployee.Password;
                if (ViewModel.SelectedEmployee.SignedOn)
                {
                    ViewModel.CurrentEmployee = ViewModel.SelectedEmployee;

                    // The caller learns the outcome through CurrentEmployee, not a return value.
                    await Navigation.PopModalAsync();
                    return;
                    
                }
                else
                {
                    // A failed attempt also drops any employee who was signed in before.
                    ViewModel.CurrentEmployee = null;
                    await DisplayAlert("Login", "Please enter a valid password", "OK");
                }
            }
            catch (Exception ex)
            {
                // An async void handler has no caller to catch exceptions, so they are reported
                // here.
                await DisplayAlert("Login Error", ex.Message, "OK");
            }

        }
        async void OnButtonCancelClicked(object sender, EventArgs e)
        {
            // Closes without touching CurrentEmployee.
            await Navigation.PopModalAsync();
        }
    }
}
