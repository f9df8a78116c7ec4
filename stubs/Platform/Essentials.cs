// Stand-in for Xamarin.Essentials (the served 1.8.1 throws on net10.0 and its Android build needs
// Android): the members the app calls. The device is the handheld StandIns.Phone describes; what it
// says, vibrates or opens goes to StandIns.Phone.Say, and its inputs (wifi, shake, photos) come
// from there. The main thread is Xamarin.Forms' (Device.PlatformServices).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using StandIns;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException { }

    public static class Platform
    {
        internal static Assembly App;

        /// <summary>
        /// Keeps only the activity's assembly, for VersionTracking; Xamarin.Essentials keeps the
        /// activity itself and follows its lifecycle.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) => App = activity.GetType().Assembly;

        /// <summary>
        /// Does nothing here; in Xamarin.Essentials this call finishes pending permission requests.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePlatformPermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => Array.Empty<(string, bool)>();
        }

        /// <summary>The user grants every permission asked.</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePlatformPermission, new() =>
            Task.FromResult(PermissionStatus.Granted);
    }

    public static class MainThread
    {
        public static bool IsMainThread => !Forms.Device.IsInvokeRequired;
        public static void BeginInvokeOnMainThread(Action action) => Forms.Device.BeginInvokeOnMainThread(action);
    }

    /// <summary>
    /// The app's own data folder, the one the app's code finds as LocalApplicationData (on Linux
    /// $XDG_DATA_HOME, else $HOME/.local/share); made when missing.
    /// </summary>
    public static class FileSystem
    {
        public static string AppDataDirectory => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
    }

    /// <summary>The installed package's version: the app assembly's (Platform.Init names it).</summary>
    public static class VersionTracking
    {
        static Version Version => (Platform.App ?? Assembly.GetEntryAssembly()).GetName().Version;
        /// <summary>
        /// Does nothing here; Xamarin.Essentials records the running version and build so that
        /// first-launch and version history queries work.
        /// </summary>
        public static void Track() { }
        public static string CurrentVersion => Version.ToString(3);
        public static string CurrentBuild => Version.Revision.ToString();
    }

    public sealed class DevicePlatform
    {
        public static readonly DevicePlatform Android = new("Android"), UWP = new("UWP");
        readonly string name;
        DevicePlatform(string name) { this.name = name; }
        public override string ToString() => name;
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string Manufacturer => Phone.Manufacturer;
        public static string Model => Phone.Model;
        public static DeviceType DeviceType => DeviceType.Physical;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density) { Width = width; Height = height; Density = density; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    /// <summary>A handheld's portrait screen, in pixels.</summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(720, 1280, 2);
    }

    public enum BatteryState { Unknown, Charging, Discharging, Full, NotCharging, NotPresent }
    public enum BatteryPowerSource { Unknown, Battery, AC, Usb, Wireless }

    public class BatteryInfoChangedEventArgs : EventArgs
    {
        public double ChargeLevel { get; }
        public BatteryState State { get; }
        public BatteryPowerSource PowerSource { get; }
    }

    /// <summary>A full battery on the charger that never changes.</summary>
    public static class Battery
    {
        public static double ChargeLevel => 1;
        /// <summary>
        /// Handlers added here are dropped and never run; in Xamarin.Essentials, subscribing starts
        /// battery monitoring and handlers run on each change.
        /// </summary>
        public static event EventHandler<BatteryInfoChangedEventArgs> BatteryInfoChanged { add { } remove { } }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }
    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }
        public NetworkAccess NetworkAccess { get; }
    }

    /// <summary>The phone's wifi (StandIns.Phone.Wifi) is its only network.</summary>
    public static class Connectivity
    {
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => Phone.Wifi ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal static void Changed() =>
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(Phone.Wifi ? NetworkAccess.Internet : NetworkAccess.None));
    }

    public enum SensorSpeed { Default, UI, Game, Fastest }

    public static class Accelerometer
    {
        public static bool IsMonitoring { get; private set; }
        public static event EventHandler ShakeDetected;
        /// <summary>
        /// Ignores the sensor speed and never throws; Xamarin.Essentials throws
        /// InvalidOperationException when the accelerometer is already started.
        /// </summary>
        public static void Start(SensorSpeed sensorSpeed) => IsMonitoring = true;
        public static void Stop() => IsMonitoring = false;

        internal static void Shake()
        {
            if (IsMonitoring) ShakeDetected?.Invoke(null, EventArgs.Empty);
        }
    }

    public static class Vibration
    {
        public static void Vibrate(double duration) => Phone.Say("vibrate", $"{duration} ms");
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Phone.Say("open", uri);
            return Task.CompletedTask;
        }
    }

    public class Locale
    {
        internal Locale(string language, string country, string name) { Language = language; Country = country; Name = name; }
        public string Language { get; }
        public string Country { get; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class SpeechOptions
    {
        public Locale Locale { get; set; }
        public float? Pitch { get; set; }
        public float? Volume { get; set; }
    }

    public static class TextToSpeech
    {
        static readonly Locale[] locales = { new("en", "United States", "English (United States)"), new("es", "United States", "Spanish (United States)") };

        public static Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult<IEnumerable<Locale>>(locales);

        /// <summary>
        /// The locale, pitch, volume and cancellation token are ignored, and the task is already
        /// finished; in Xamarin.Essentials it finishes when the speech ends.
        /// </summary>
        public static Task SpeakAsync(string text, SpeechOptions options, CancellationToken cancelToken = default)
        {
            Phone.Say("speech", text);
            return Task.CompletedTask;
        }
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public class FileResult
    {
        readonly string path;
        internal FileResult(string path) { this.path = path; }
        public string FileName => Path.GetFileName(path);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(path));
    }

    /// <summary>Camera and gallery both return the phone's next photo (StandIns.Phone.Photo), or null when there is none.</summary>
    public static class MediaPicker
    {
        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Pick();
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Pick();

        static Task<FileResult> Pick()
        {
            string photo = Phone.TakePhoto();
            return Task.FromResult(photo == null ? null : new FileResult(photo));
        }
    }
}
