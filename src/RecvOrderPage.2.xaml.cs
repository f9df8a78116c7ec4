using Xamarin.Forms;

namespace LanvaTix
{
    public partial class RecvOrderPage : ContentPage
    {
    }
}
