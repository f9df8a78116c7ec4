/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ORderBrowse : ContentPage
    {
        public ORderBrowse()
        {
            // Builds the XAML content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
