/*
 * Code-behind for a printer settings page that sends button taps to one ViewModelSettings
 * instance, which is also the page's binding context. Each handler awaits view model operations
 * such as calibration, label sensing mode, tear-off position or test printing, and shows any
 * exception's message in an alert. The change button alternates sample test-label data, and
 * closing pops the page from the stack it was pushed on.
 */
using LanvaTix.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrinterSettings : ContentPage
    {
        private ViewModelSettings viewModel;
        /// <summary>
        /// Flipped on every tap of the change button: taps that set it true change the barcode,
        /// taps that set it false change the item text.
        /// </summary>
        private bool changeToggle = false;
        public PrinterSettings(ViewModelSettings vmSettings, INavigation nav)
        {
            InitializeComponent();
            viewModel = vmSettings;
            BindingContext = vmSettings;
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }
        /// <summary>
        /// These handlers are async void, so nothing awaits them; the catch here and in the other
        /// handlers keeps a failed printer call from escaping and shows its message instead.
        /// </summary>
        private async void OnButtonCalibrateClicked(object sender, EventArgs e)
        {
            try
            {
                await viewModel.CalibrateZebra();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error:", ex.Message, "OK");
            }

        }
        private async void OnSetBlackMarkClicked(object sender, EventArgs e)
        {
            try
            {
                await viewModel.SetLabelTypeBlackMark();      
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error:", ex.Message, "OK");
            }
        }
        private async void OnSetGapSenseClicked(object sender, EventArgs e)
        {
            try
            {
                await viewModel.SetLabelTypeGapSense();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error:", ex.Message, "OK");
            }
        }
        private async void OnPrintTestLabelClicked(object sender, EventArgs e)
        {
            try
            {
                // Intermec printers get ResetLabelMan before every test print; other printer types
                // skip straight to printing.
                if (viewModel.PrinterTypeIsIntermec)
                {
                    await viewModel.ResetLabelMan();
                }
                // Empty barcode data means printing with no barcodes, so the item's barcode list
                // is replaced with an empty one before printing. The empty list stays on the item
                // for later prints.
                if (viewModel.Barcode.Data == string.Empty)           //Setting for no barcode printing 
                {
                    viewModel.InvItem.Barcodes = new List<Models.Barcode>();
                }
                await viewModel.PrintBTLabel(viewModel.InvItem);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error:", ex.Message, "OK");
            }
        }

        private async void OnChangeTestLabelClicked(object sender, EventArgs e)
        {
            try
            {
                changeToggle = !changeToggle;
                if (changeToggle)
                {
                    // Barcode state goes one step per barcode tap: filled data becomes empty, and
                    // empty data makes the barcode null.
                    if (viewModel.Barcode.Data == string.Empty)
                    {
                        viewModel.Barcode = null;
                    }
                    else
                    {
                        viewModel.Barcode.Data = string.Empty;
                    }
                    // Assigning the property to itself runs its setter again without changing the
                    // value, so anything the setter notifies fires and bound views see the edit.
                    viewModel.Barcode = viewModel.Barcode;
                    return;
                }
                string longText = "123456789012345678901234567890123456789";
                string longNo = "123456789012345";
                // Item text alternates between long strings (39 characters for both descriptions,
                // 15 digits for the number) and short sample values, based on the current
                // Description1.
                if (viewModel.InvItem.Description1 == longText)
                {
                    viewModel.InvItem.ItemNumber = "12345678";
                    viewModel.InvItem.Description1 = "Round Nose ACME Coyote Anvil";
                    viewModel.InvItem.Description2 = "24Lbs Cast Iron Blacksmith";
                }
                else
                {
                    viewModel.InvItem.ItemNumber = longNo;
                    viewModel.InvItem.Description1 = longText;
                    viewModel.InvItem.Description2 = longText;
                }
                // Same self-assignment as for Barcode, so the setter runs for the edited item.
                viewModel.InvItem = viewModel.InvItem;   
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error:", ex.Message, "OK");
            }
        }
        private async void OnSetTearOffClicked(object sender, EventArgs e)
        {
            try
            {
                // Only Intermec printers support this; for other types the tap does nothing.
                if (viewModel.PrinterTypeIsIntermec)
                {
                    int todots = 0;
                    if (int.TryParse(viewModel.LabelTearOffDots, out todots))
                    {
                        // Accepted range is 0 to 199: for example 150 reaches the confirmation,
                        // while 250 or -1 shows the Invalid alert.
                        if (todots >= 0 && todots < 200)
                        {
                            bool conf = await DisplayAlert("Set Label Tear Off",
                                "Setting the label tear off position will cause the printer to reboot. Please wait for the printer to reboot before attempting to print a label", "OK", "Cancel");
                            // DisplayAlert returns true for OK and false for Cancel; Cancel leaves
                            // the printer untouched.
                            if (conf)
                            {
                                await viewModel.SetLabelTearOff(todots);
                            }
                        }
                        else
                        {
                            await DisplayAlert("Invalid", "Tear off dots must be a number between 0 and 200", "OK");
                            return;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Invalid", "Tear off dots must be a number", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error:", ex.Message, "OK");
            }
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            await Pop();
        }

        /// <summary>
        /// IsModal decides whether the page leaves the modal stack or the navigation stack; both
        /// paths return true.
        /// </summary>
        private async Task<bool> Pop()
        {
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
