// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android.dll), which needs
// Android: Forms.Init and the activity that loads the app, and the platform's part of Forms: the
// UI thread, timers, named sizes, navigation (pushes, pops, modal pages, Appearing/Disappearing)
// and the alerts, action sheets and prompts that pages send, held for the phone to answer.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System;
using Xamarin.Forms.Internals;
using Xamarin.Forms;
using Android.App;
using Android.OS;

namespace StandIns
{
    /// <summary>The phone's UI thread: runs posted work in order; awaits in UI code come back to it.</summary>
    public sealed class UiThread : SynchronizationContext
    {
        public static readonly UiThread Main = new UiThread();
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new();
        readonly Thread thread;
        int busy;
        public DateTime LastWork { get; private set; } = DateTime.UtcNow;
        public static Action<Exception> Crash = ex => Console.WriteLine("[error] " + ex);

        UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;
        /// <summary>True while work is queued or running.</summary>
        public bool Busy => queue.Count > 0 || busy > 0;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) { d(state); return; }
            Invoke(() => d(state));
        }

        /// <summary>Runs the action on the UI thread and waits for it; its exception is rethrown here.</summary>
        public void Invoke(Action action)
        {
            if (IsCurrent) { action(); return; }
            var done = new TaskCompletionSource<bool>();
            Post(_ => { try { action(); done.SetResult(true); } catch (Exception ex) { done.SetException(ex); } }, null);
            done.Task.GetAwaiter().GetResult();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (d, state) in queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref busy);
                try { d(state); }
                catch (Exception ex) { Crash(ex); }
                finally { LastWork = DateTime.UtcNow; Interlocked.Decrement(ref busy); }
            }
        }
    }
}

namespace StandIns
{
    /// <summary>The platform's part of Xamarin.Forms on the phone: services, navigation, alerts.</summary>
    public static class FormsPhone
    {
        public static Application App { get; private set; }
        static readonly PhoneNavigation modals = new PhoneNavigation();
        static readonly PropertyInfo platformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        static readonly List<object> dialogs = new List<object>();
        /// <summary>The open alert, action sheet or prompt on top (the last one opened), answered by the phone.</summary>
        public static object Dialog { get { lock (dialogs) return dialogs.LastOrDefault(); } }
        /// <summary>Closes the dialog once the phone has answered it; the one opened before it shows again.</summary>
        public static void CloseDialog(object dialog) { lock (dialogs) dialogs.Remove(dialog); Changed?.Invoke(); }
        public static event Action Changed;

        public static void Init()
        {
            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, PhoneResources>();
            // Init runs again when the phone launches the activity again: one subscription each.
            MessagingCenter.Unsubscribe<Page, AlertArguments>(modals, "Xamarin.SendAlert");
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(modals, "Xamarin.ShowActionSheet");
            MessagingCenter.Unsubscribe<Page, PromptArguments>(modals, "Xamarin.SendPrompt");
            MessagingCenter.Subscribe<Page, AlertArguments>(modals, "Xamarin.SendAlert", (p, a) => Open(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(modals, "Xamarin.ShowActionSheet", (p, a) => Open(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(modals, "Xamarin.SendPrompt", (p, a) => Open(a));
        }

        static void Open(object dialog) { lock (dialogs) dialogs.Add(dialog); Changed?.Invoke(); }

        public static void Load(Application app)
        {
            App = app;
            // A new app (the activity launched again) starts with no modal pages and no dialogs.
            modals.Clear();
            lock (dialogs) dialogs.Clear();
            var proxy = (NavigationProxy)typeof(Application).GetProperty("NavigationProxy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(app);
            proxy.Inner = modals;
            Show(app.MainPage);
            app.MainPage.SendAppearing(); 
            typeof(Application).GetMethod("SendStart", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(app, null);
        }

        /// <summary>The page on top: the last modal, else the main page; inside a NavigationPage its current page.</summary>
        public static Page TopPage
        {
            get
            {
                Page page = modals.ModalStack.LastOrDefault() ?? App?.MainPage;
                while (page is NavigationPage nav && nav.CurrentPage != null) page = nav.CurrentPage;
                return page;
            }
        }

        static void Show(Page page)
        {
            if (page == null) return;
            platformEnabled.SetValue(page, true);
            if (page is NavigationPage nav)
            {
                var controller = (INavigationPageController)nav;
                controller.PushRequested -= OnPush; controller.PushRequested += OnPush;
                controller.PopRequested -= OnPop; controller.PopRequested += OnPop;
                controller.PopToRootRequested -= OnPop; controller.PopToRootRequested += OnPop;
                foreach (var p in controller.Pages) Show(p);
            }
            if (page is TabbedPage tabs) foreach (var p in tabs.Children) Show(p);
            Changed?.Invoke();
        }

        static void OnPush(object sender, NavigationRequestedEventArgs e)
        {
            var nav = (NavigationPage)sender;
            var below = ((INavigationPageController)nav).Peek(1);
            Show(e.Page);
            e.Task = Task.FromResult(true);
            below?.SendDisappearing();
            e.Page.SendAppearing();
        }

        static void OnPop(object sender, NavigationRequestedEventArgs e)
        {
            e.Task = Task.FromResult(true);
            e.Page.SendDisappearing();
            UiThread.Main.Post(_ => { ((NavigationPage)sender).CurrentPage?.SendAppearing(); Changed?.Invoke(); }, null);
        }

        sealed class PhoneNavigation : INavigation
        {
            readonly List<Page> stack = new List<Page>();
            public IReadOnlyList<Page> ModalStack => stack;
            public void Clear() => stack.Clear();
            public IReadOnlyList<Page> NavigationStack => Array.Empty<Page>();

            public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);
            /// <summary>
            /// Returns a finished task and runs no animation, whatever animated is.
            /// </summary>
            public Task PushModalAsync(Page modal, bool animated)
            {
                var below = stack.LastOrDefault() ?? App.MainPage;
                stack.Add(modal);
                modal.Parent = App;
                Show(modal);
                below?.SendDisappearing();
                modal.SendAppearing();
                return Task.CompletedTask;
            }
            public Task<Page> PopModalAsync() => PopModalAsync(true);
            public Task<Page> PopModalAsync(bool animated)
            {
                var modal = stack.Last();
                stack.RemoveAt(stack.Count - 1);
                modal.SendDisappearing();
                modal.Parent = null;
                (stack.LastOrDefault() ?? App.MainPage).SendAppearing();
                Changed?.Invoke();
                return Task.FromResult(modal);
            }
            public void InsertPageBefore(Page page, Page before) => throw Global();
            public Task<Page> PopAsync() => throw Global();
            public Task<Page> PopAsync(bool animated) => throw Global();
            public Task PopToRootAsync() => throw Global();
            public Task PopToRootAsync(bool animated) => throw Global();
            public Task PushAsync(Page page) => throw Global();
            public Task PushAsync(Page page, bool animated) => throw Global();
            public void RemovePage(Page page) => throw Global();
            static Exception Global() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        }
    }

    sealed class PhonePlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !UiThread.Main.IsCurrent;
        /// <summary>
        /// Always light; the Android platform reports the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => UiThread.Main.Post(_ => action(), null);
        public Ticker CreateTicker() => new PhoneTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        /// <summary>
        /// Every name gives Color.Default; the Android platform looks the name up among the
        /// system's colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Throws on every call; the Android platform returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Phone.Say("open", uri.ToString());
        public void QuitApplication() { }
        /// <summary>
        /// Every view measures 100 by 20 here, whatever the view and constraints are; the Android
        /// platform measures the native view within the given constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12,
            _ => 14
        };

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => UiThread.Main.Post(__ => { if (timer != null && !callback()) { timer.Dispose(); timer = null; } }, null), null, interval, interval);
        }
    }

    sealed class PhoneTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer() => timer = new Timer(_ => UiThread.Main.Post(__ => SendSignals(), null), null, 16, 16);
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    sealed class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// These are fixed sizes, and they differ from Xamarin.Essentials' DeviceDisplay in this
        /// library (720 by 1280, density 2). The Android platform reads these values from the
        /// device's real display.
        /// </summary>
        public override Size PixelScreenSize => new Size(480, 800);
        public override Size ScaledScreenSize => new Size(320, 533);
        public override double ScalingFactor => 1.5;
    }

    sealed class PhoneResources : ISystemResourcesProvider
    {
        /// <summary>
        /// This dictionary is empty, so Device.Styles keys such as TitleStyle find nothing here.
        /// The Android platform fills the dictionary with those styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Ignores the activity and bundle and only wires up the phone's platform services.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) => StandIns.FormsPhone.Init();
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        /// <summary>The app the activity loaded, for the phone to show.</summary>
        public static Application LoadedApplication { get; private set; }

        protected void LoadApplication(Application application)
        {
            LoadedApplication = application;
            StandIns.FormsPhone.Load(application);
        }
    }
}
