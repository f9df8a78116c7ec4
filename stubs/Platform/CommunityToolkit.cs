// Stand-in for Xamarin.CommunityToolkit (not served by any registry here): the namespaces the app
// names and the camera view CaptureImage.xaml uses. The camera is the phone's: a shot returns the
// file set by the phone's `photo FILE` command (StandIns.Phone.Photo).
using System;
using System.IO;
using System.Windows.Input;
using StandIns;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init() { }
    }
}

namespace Xamarin.CommunityToolkit.Extensions { internal static class Namespace { } }
namespace Xamarin.CommunityToolkit.ObjectModel { internal static class Namespace { } }
namespace Xamarin.CommunityToolkit.Effects { internal static class Namespace { } }
namespace Xamarin.CommunityToolkit.Behaviors.Internals { internal static class Namespace { } }
namespace Xamarin.CommunityToolkit.UI.Views.Options { internal static class Namespace { } }

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum CameraCaptureMode { Default, Photo, Video }
    public enum CameraFlashMode { Off, On, Auto, Torch }

    public class MediaCapturedEventArgs : EventArgs
    {
        public MediaCapturedEventArgs(byte[] imageData) { ImageData = imageData; }
        public byte[] ImageData { get; }
    }

    public class CameraView : View
    {
        public CameraView()
        {
            ShutterCommand = new Command(Shutter);
        }

        public CameraCaptureMode CaptureMode { get; set; }
        public CameraFlashMode FlashMode { get; set; }
        public float Zoom { get; set; } = 1;
        public float MaxZoom { get; set; } = 1;
        public ICommand ShutterCommand { get; }

        public event EventHandler<MediaCapturedEventArgs> MediaCaptured;
        public event EventHandler<bool> OnAvailable;

        /// <summary>Raised by the host once the view is shown, as a real camera reports itself ready.</summary>
        public void RaiseAvailable(bool available) => OnAvailable?.Invoke(this, available);

        public void Shutter()
        {
            string photo = Phone.TakePhoto();
            if (photo != null)
                MediaCaptured?.Invoke(this, new MediaCapturedEventArgs(File.ReadAllBytes(photo)));
        }
    }
}
