#pragma warning disable 1591

namespace LanvaTix.Views {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\StartPageInventory.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class StartPageInventory : global::Xamarin.Forms.ContentPage {
    }
}
#pragma warning restore 1591
