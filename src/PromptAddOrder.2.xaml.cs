using LanvaTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptAddOrder : ContentPage
    {
    }
}
