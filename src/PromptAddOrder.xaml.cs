/*
 * Shows a prompt for a pending order item and lets the user add it, add its alternate, or discard
 * it, working on the view model handed in by the caller. Every outcome clears WaitingForPrompt and
 * pops the page.
 */
using LanvaTix.ViewModels;
using LanvaTix.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptAddOrder : ContentPage
    {
        public ViewModelEditOrder viewModel;

        public PromptAddOrder(ViewModelEditOrder vmeOrd)
        {
            InitializeComponent();

            viewModel = vmeOrd;
            // The same instance backs both the XAML bindings and the handlers, so they share
            // state.
            BindingContext = vmeOrd;
        }

        async void OnAcceptSubButtonClicked(object sender, EventArgs e)
        {
            // Unlike accept and discard, this path does not save AlwaysDoThis.
            await Add(viewModel.PendingAlternateOrderItem);
        }

        async void OnAcceptButtonClicked(object sender, EventArgs e)
        {
            viewModel.AlwaysAddItems = viewModel.AlwaysDoThis;
            await Add(viewModel.PendingOrderItem);
        }

        async void OnDiscardButtonClicked(object sender, EventArgs e)
        {
            viewModel.AlwaysDiscardItems = viewModel.AlwaysDoThis;
            viewModel.WaitingForPrompt = false;
            await viewModel.PlayFeedback(FeedbackType.ItemDeleted);
            await Navigation.PopAsync();
        }

        async Task<Order> Add(Order ordertToAdd)
        {
            try
            {
                // A missing item throws into the catch, which reports it as an error status.
                if (ordertToAdd == null)
                {
                    throw new ArgumentNullException(nameof(ordertToAdd));
                }

                return await viewModel.AddOrderLine(ordertToAdd);
            }
            catch (Exception ex)
            {
                await viewModel.PlayFeedback(FeedbackType.GeneralError);
                viewModel.ModelStatus = "Error:" + ex.Message;
            }
            finally
            {
                // This runs after success or failure, so the prompt always closes.
                viewModel.WaitingForPrompt = false;
                await Navigation.PopAsync();
            }

            // Reached only after the catch handled an error.
            return null;
        }
    }
}
