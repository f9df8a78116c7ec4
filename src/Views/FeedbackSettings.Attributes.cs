using Android.OS;
using Android.Speech.Tts;
using LanvaTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace LanvaTix.Views
{
    public partial class FeedbackSettings : ContentPage
    {

    }
}
