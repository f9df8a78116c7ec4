/*
 * Exercises the app end to end through AppSession, which drives a simulated phone against a back
 * office. The tests cover connecting by scanned server code, failing on a closed port, finding the
 * server by subnet sweep, and sign-in with per-employee menu rights. They also cover offline
 * sign-in and a default employee. The last test skips the UI and calls Comms directly against
 * OneReplyServer, a one-shot TCP server that reads one framed request and writes back the framed
 * reply the test builds from it.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using LanvaTix.Data;
using LanvaTix.Models;
using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>Connecting to the store server, signing in and out, barcode commands.</summary>
    public class ConnectAndSignInTests
    {
        [Fact]
        public void ScanOfTheServerCodeConnectsAndShowsTheStore()
        {
            using var app = new AppSession();
            app.Connect();
            string screen = app.Expect("120 Harbour Road");
            Assert.DoesNotContain("has not been established", screen);
        }

        [Fact]
        public void WrongPortLeavesTheServerNotEstablished()
        {
            using var app = new AppSession();
            // Binding to port 0 lets the OS pick a free port; stopping the listener right away
            // leaves nothing there, so connecting to that port is refused.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // The scanned code joins address, back-office machine name and port with ^ separators,
            // here pointing at the dead port.
            app.Run($"scan CPIPWITHPORT:127.0.0.1^{app.BackOffice.MachineName}^{port} LABEL-TYPE-QRCODE", "tap Retry");
            app.Expect("Communication with 127.0.0.1 has not been established");
        }

        [Fact]
        public void FindServerSweepsTheLocalSubnetAndConnects()
        {
            using var app = new AppSession();
            app.Run("tap Settings", "tap Settings", "tap HostPort", $"type entryDefaultValue {app.BackOffice.Port}", "tap Save");
            app.Restart();
            app.Run("wait 4", "tap Find Server"); // past the start timer's first tick (StartConnectDelay 3 s)
            // The second argument to Expect gives the sweep room to reach the back office before
            // the store name must show.
            Assert.DoesNotContain("Could not find the server", app.Expect("Lanva Hardware", 60));
        }

        [Fact]
        public void SignInFollowsTheEmployeesMenuRightsAndSignOutHidesTheWork()
        {
            using var app = new AppSession();
            app.Connect();
            app.SignIn("101", "1234");
            string screen = app.Expect("Signed in as Alice Manager");
            // Alice's rights must show all four work buttons.
            foreach (var button in new[] { "(Live Inventory)", "(Batch Inventory)", "(Receiving)", "(Edit Order)" })
                Assert.Contains(button, screen);

            app.Run("tap Sign Out");
            screen = app.Expect("Please Sign In");
            // Signing out must take the work buttons off the screen as well as the name.
            Assert.DoesNotContain("(Live Inventory)", screen);

            app.SignIn("102", "5678");
            screen = app.Expect("Signed in as Bob Clerk");
            Assert.Contains("(Stock Check)", screen);
            // Bob's rights give Stock Check but neither Receiving nor Edit Order.
            Assert.DoesNotContain("(Receiving)", screen);
            Assert.DoesNotContain("(Edit Order)", screen);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            using var app = new AppSession();
            app.Connect();
            app.SignIn("101", "9999");
            app.Expect("Please enter a valid password");
            app.Run("answer OK", "tap Cancel");
            Assert.DoesNotContain("Signed in", app.Phone.Screen());
        }

        [Fact]
        public void WithoutNetworkTheEmployeesSavedAtTheLastSignInAreOffered()
        {
            using var app = AppSession.SignedIn();
            app.Restart();
            app.Expect("(Sign In)");
            // With wifi off after a restart, sign-in can only use the employees saved at the
            // previous sign-in.
            app.Run("wifi off");
            app.SignIn("101", "1234");
            app.Expect("Signed in as Alice Manager");
        }

        [Fact]
        public void DefaultEmployeeSignsInWithoutAPassword()
        {
            using var app = new AppSession();
            app.Connect();
            // An empty setting names nobody, so signing in still asks for a password.
            app.Run("tap Settings", "tap Settings", "tap DefaultEmployee", "type entryDefaultValue", "tap Save", "tap Close");
            app.Run("tap Sign In");
            app.Expect("== SignIn ==");
            app.Run("tap Cancel");
            Assert.DoesNotContain("Signed in", app.Phone.Screen());
            // Once the setting names employee 102, Sign In goes straight to Bob with no password
            // screen.
            app.Run("tap Settings", "tap Settings", "tap DefaultEmployee", "type entryDefaultValue 102", "tap Save", "tap Close");
            app.Run("tap Sign In");
            app.Expect("Signed in as Bob Clerk");
        }

        /// <summary>A server that answers one request with the reply the test makes of it.</summary>
        static int OneReplyServer(Func<ClientDTO, ClientDTO> reply)
        {
            // The serializer is found by reflection in the assembly that holds ClientDTO and its
            // methods are invoked statically, so this server uses the app's own wire format.
            var serializer = typeof(ClientDTO).Assembly.GetType("LanvaTix.Data.DTO_Serializer");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using var client = listener.AcceptTcpClient();
                var stream = client.GetStream();
                // The header is 20 ASCII bytes: a 10-character tag, then a 10-digit body length,
                // e.g. "0000000123" gives a 123-byte body.
                var head = new byte[20];
                stream.ReadExactly(head);
                var body = new byte[int.Parse(Encoding.ASCII.GetString(head, 10, 10))];
                stream.ReadExactly(body);
                var request = (ClientDTO)serializer.GetMethod("Deserialize").Invoke(null, new object[] { body });
                var bytes = (byte[])serializer.GetMethod("SerializeToByteArray").Invoke(null, new object[] { reply(request) });
                // The reply is framed the same way: "DTO" padded to 10 characters, then the body
                // length zero-padded to 10 digits.
                stream.Write(Encoding.ASCII.GetBytes("DTO".PadRight(10) + bytes.Length.ToString().PadLeft(10, '0')));
                stream.Write(bytes);
                // The half-second pause keeps the connection open while the client reads, before
                // the listener stops and the client is disposed.
                Thread.Sleep(500);
                listener.Stop();
            });
            // The listener is already started here, so the client's connect cannot arrive before
            // it listens.
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public async Task CommsRejectsAReplyToAnotherRequestOrWithAnError()
        {
            // A fresh Guid makes the reply answer some other request, so GetObject returns null
            // and LastError names the inbound DTO.
            int port = OneReplyServer(r => new ClientDTO { ClientRequestID = Guid.NewGuid(), IsReply = true, ResponseObjects = { "127.0.0.1^x^1" } });
            var comms = new Comms("", "127.0.0.1", port);
            Assert.Null(await comms.GetObject("GetServerIP", new List<string>(), 5000));
            Assert.StartsWith("Inbound DTO", comms.LastError);

            // Here the request ID matches but ErrorMessage is set, which Comms copies into
            // LastError.
            port = OneReplyServer(r => new ClientDTO { ClientRequestID = r.ClientRequestID, IsReply = true, ErrorMessage = "No such item" });
            comms = new Comms("", "127.0.0.1", port);
            Assert.Null(await comms.GetObject("InventoryItemBySearch", new List<string> { "x" }, 5000));
            Assert.Equal("No such item", comms.LastError);
        }
    }
}
