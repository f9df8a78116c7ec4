#pragma warning disable 1591

namespace LanvaTix.Views {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\StartPageInventory.xaml")]
    public partial class StartPageInventory : global::Xamarin.Forms.ContentPage {
    }
}
#pragma warning restore 1591
