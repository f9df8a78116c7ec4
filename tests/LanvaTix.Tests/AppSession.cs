using System.Reflection;
using LanvaTix.BackOffice;
using PricerServer;
using StandIns;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LanvaTix.Tests
{
    /// <summary>
    /// One run of the app as a user has it: a home folder of its own, the back office and the
    /// label service started on free loopback ports, and the phone started on the app's own
    /// MainActivity. The app keeps its data layer in a static, so each session starts a new one.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public BackOfficeServer BackOffice { get; }
        public PricerServerHost Pricer { get; }
        public PhoneDriver Phone { get; private set; }
        public string Home { get; }
        /// <summary>Device output as "[kind] text" lines.</summary>
        public List<string> Device { get; } = new();

        public AppSession(string home = null)
        {
            Home = home ?? Directory.CreateTempSubdirectory("lanvatix").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            StandIns.Phone.Output = (kind, text) => { lock (Device) Device.Add($"[{kind}] {text}"); };
            StandIns.Phone.Wifi = true;
            StandIns.Phone.Photo = null;
            StandIns.Phone.PrinterName = null;
            Pricer = new PricerServerHost();
            Pricer.Start(0);
            BackOffice = new BackOfficeServer(BackOfficeStore.DefaultPath);
            BackOffice.Store.PricerSettings.BaseURL = BackOffice.Store.PricerSettings.SecurityBaseURL = Pricer.BaseUrl;
            BackOffice.Start(0);
            StartPhone();
        }

        void StartPhone()
        {
            typeof(App).GetField("clientData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Phone = new PhoneDriver();
            Phone.Start();
        }

        /// <summary>Closes the app and starts it again on the same home folder.</summary>
        public void Restart()
        {
            Phone.Quit();
            StartPhone();
        }

        /// <summary>Runs the commands in order and returns the screen after the last.</summary>
        public string Run(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands) screen = Phone.Run(command);
            return screen;
        }

        /// <summary>Waits for the text, failing with the screen when it does not come.</summary>
        public string Expect(string text, int seconds = 15)
        {
            if (!Phone.WaitFor(text, seconds))
                throw new Xunit.Sdk.XunitException($"'{text}' not shown. Screen:\n{Phone.Screen()}");
            return Phone.Screen();
        }

        /// <summary>Waits until the back office's data meets the condition (read under its lock).</summary>
        public void ExpectServer(Func<BackOfficeStore, bool> condition, int seconds = 15)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                lock (BackOffice.Store) if (condition(BackOffice.Store)) return;
                if (DateTime.UtcNow > end) throw new Xunit.Sdk.XunitException($"The back office's data did not change as expected. Screen:\n{Phone.Screen()}");
                Thread.Sleep(100);
            }
        }

        public void Connect()
        {
            Run($"scan {BackOffice.ConnectText} LABEL-TYPE-QRCODE");
            Expect("Lanva Hardware");
            Expect("(Sign In)");
        }

        /// <summary>A new session, connected and signed in (employee 101 has every right).</summary>
        public static AppSession SignedIn(string employee = "101", string password = "1234")
        {
            var app = new AppSession();
            app.Connect();
            app.SignIn(employee, password);
            app.Expect("Signed in as");
            return app;
        }

        public void SignIn(string employee = "101", string password = "1234")
        {
            Run("tap Sign In", $"tap {employee}", $"type password {password}", "tap OK");
        }

        public void Dispose()
        {
            Phone.Quit();
            BackOffice.Dispose();
            Pricer.Dispose();
        }
    }
}
