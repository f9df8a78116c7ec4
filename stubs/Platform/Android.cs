// Stand-in for the Android API (Mono.Android) that the app's Droid code calls: activity and its
// lifecycle, broadcasts, intents, content, bundles, URIs and resource ids. The phone
// (StandIns.Phone) plays the system: it starts the activity and sends the scanner's broadcasts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using StandIns;
using Xamarin.Essentials;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
        }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        [Obsolete]
        public virtual void OnBackPressed() { }

        internal void Create(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void Resume() => OnResume();
        internal void Destroy() => OnDestroy();

        /// <summary>
        /// The phone answers a content pick (ActionGetContent) with the file set by its `photo`
        /// command, or cancels; the result comes back later on the main thread, as on Android.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            string photo = intent.Action == Intent.ActionGetContent ? Phone.TakePhoto() : null;
            Intent data = photo == null ? null : new Intent { Data = Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(photo))) };
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => OnActivityResult(requestCode, data == null ? Result.Canceled : Result.Ok, data));
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        static readonly List<(Context context, BroadcastReceiver receiver, IntentFilter filter)> receivers = new();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) receivers.Add((this, receiver, filter));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            // Removing a receiver that was never registered does nothing here, unlike Android,
            // where UnregisterReceiver throws an IllegalArgumentException.
            lock (receivers) receivers.RemoveAll(r => r.receiver == receiver);
        }

        /// <summary>
        /// Delivery is synchronous on the caller's thread, so each matching OnReceive runs before
        /// SendBroadcast returns; Android instead queues the broadcast and calls OnReceive later on
        /// the main thread.
        /// </summary>
        public void SendBroadcast(Intent intent) => Deliver(intent);

        /// <summary>Hands the intent to every receiver whose filter holds its action.</summary>
        internal static void Deliver(Intent intent)
        {
            (Context context, BroadcastReceiver receiver, IntentFilter filter)[] to;
            lock (receivers) to = receivers.Where(r => r.filter.Actions.Contains(intent.Action)).ToArray();
            foreach (var r in to) r.receiver.OnReceive(r.context, intent);
        }

        /// <summary>The app's media folder, under its data folder.</summary>
        public Java.IO.File[] GetExternalMediaDirs() =>
            new[] { new Java.IO.File(Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "media")).FullName) };
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter
    {
        internal readonly List<string> Actions = new();
        public void AddAction(string action) => Actions.Add(action);

        /// <summary>A broadcast intent carries no category, so it passes the category test anyway.</summary>
        public void AddCategory(string category) { }
    }

    public class Intent
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent() { }
        public Intent(string action) { Action = action; }

        public string Action { get; set; }
        public string Type { get; set; }
        public Net.Uri Data { get; set; }
        public Bundle Extras { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).Values[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => Extras != null && Extras.Values.TryGetValue(name, out object v) ? v as string : null;

        /// <summary>The phone has one app for each kind of content, so the choice is the target itself.</summary>
        public static Intent CreateChooser(Intent target, string title) => target;
    }

    public class ContentResolver
    {
        /// <summary>
        /// Only file URIs open here, read from their local path; Android also resolves content URIs
        /// through their providers.
        /// </summary>
        public Stream OpenInputStream(Net.Uri uri) => File.OpenRead(new System.Uri(uri.ToString()).LocalPath);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.OS
{
    public class Bundle
    {
        internal readonly Dictionary<string, object> Values = new();
    }

    public class ParcelUuid
    {
        public ParcelUuid(Java.Util.UUID uuid) { Uuid = uuid; }
        public Java.Util.UUID Uuid { get; }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.ToString()).AbsoluteUri);
        public override string ToString() => text;
    }
}

namespace Android.Provider { internal static class Namespace { } }
namespace Android.Views { internal static class Namespace { } }
namespace Android.Views.Accessibility { internal static class Namespace { } }
namespace Android.Speech.Tts { internal static class Namespace { } }
