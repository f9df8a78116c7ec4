/*
 * Hosts the Xamarin.Forms application as the launcher activity and passes Android callbacks into
 * it. OnCreate registers a broadcast receiver for scanner intents and hands it to App as an
 * IBroadcastReceiver, so shared code subscribes to NewBarcode without touching Android types;
 * OnDestroy unregisters it. The static Instance and PickImageTaskCompletionSource let MediaService
 * start an image picker and get its result back through OnActivityResult. Permission results are
 * forwarded to Xamarin.Essentials so that awaited permission requests, such as the Bluetooth
 * request at startup, can complete.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace LanvaTix.Droid
{
    /// <summary>
    /// Declaring screen size and orientation changes keeps Android from recreating the activity,
    /// and with it the receiver and App, when the device rotates.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Request code that tags the image-picker launch so OnActivityResult can tell its result
        /// apart from others.
        /// </summary>
        public static readonly int PickImageId = 1000;
        public TaskCompletionSource<Dictionary<string, Stream>> PickImageTaskCompletionSource { set; get; }
        public static MainActivity Instance;
        IBroadcastReceiver myBR;

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);
            if (requestCode == PickImageId)
            {
                if ((resultCode == Result.Ok) && (intent != null))
                {
                    Android.Net.Uri uri = intent.Data;
                    Stream stream = ContentResolver.OpenInputStream(uri);
                    Dictionary<string, Stream> picked = new Dictionary<string, Stream>();
                    // The dictionary holds a single entry: the content URI as text, mapped to an
                    // input stream opened on that URI.
                    picked.Add(uri.ToString(), stream);
                    // Set the Stream as the completion of the Task
                    PickImageTaskCompletionSource.SetResult(picked);
                }
                else
                {
                    // A cancelled pick or a missing intent completes the task with null rather
                    // than faulting it.
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnResume()
        {
            // Refreshed on each resume so that MediaService reaches the activity currently in
            // front.
            Instance = this;
            base.OnResume();
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            IntentFilter myFilter = new IntentFilter();
            myFilter.AddCategory(Intent.CategoryDefault);
            myFilter.AddAction("com.lanvatix.ACTION");
            // Both spellings are registered, one with a trailing newline. OnReceive lowercases the
            // action and checks only its prefix, so either one delivers a scan.
            myFilter.AddAction("com.lanvatix.ACTION\n");

            myBR = new myBroadcastReceiver();
            RegisterReceiver((myBroadcastReceiver)myBR, myFilter);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            LoadApplication(new App(myBR));
            await Xamarin.Essentials.Permissions.RequestAsync<BLEPermission>();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnregisterReceiver((myBroadcastReceiver)myBR);
        }

        /// <summary>
        /// The empty override ignores the hardware back button, so it never closes the activity.
        /// </summary>
        [Obsolete]
        public override void OnBackPressed()
        {
        }
    }
    public class myBroadcastReceiver : Android.Content.BroadcastReceiver, LanvaTix.IBroadcastReceiver
    {
        public myBroadcastReceiver() { }
        public event EventHandler<ScanEventArgs> NewBarcode;
        public void SendBarcode(Object sender, ScanEventArgs e)
        {
            NewBarcode?.Invoke(sender, e);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Retrieves a map of extended data from the intent.
            string action = intent.Action.ToLower();
            Bundle b = intent.Extras;

            //Solution for Zebra
            if (action.StartsWith("com.lanvatix.action"))
            {
                try
                {
                    ScanEventArgs E = new ScanEventArgs();
                    // Reads the DataWedge payload and label-type extras; either is null if the
                    // sender left it out. Any exception while building or dispatching the event is
                    // dropped.
                    E.Data = intent.GetStringExtra("com.symbol.datawedge.data_string");
                    E.LabelType = intent.GetStringExtra("com.symbol.datawedge.label_type");
                    SendBarcode(this, E);
                }
                catch (Exception)
                { }
            }
        }
    }
}
