// Stand-in replacement of the store's back-office server: the TCP side. One request frame per
// connection, as Data/Comms.cs sends it ("xml:DTO" padded to 10, 10-digit length, XML ClientDTO),
// one reply frame back ("DTO" padded to 10, length, XML ClientDTO), both written and read with the
// app's own DTO_Serializer so the XML type names match.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using LanvaTix.Models;

namespace LanvaTix.BackOffice
{
    public partial class BackOfficeServer : IDisposable
    {
        static readonly Type DtoSerializer = typeof(ClientDTO).Assembly.GetType("LanvaTix.Data.DTO_Serializer", true);

        readonly Dictionary<string, Func<ClientDTO, List<object>>> handlers;
        TcpListener listener;

        /// <summary>The store's data. Requests are served under lock(Store); lock it too when
        /// reading or changing it while the server runs.</summary>
        public BackOfficeStore Store { get; }

        /// <summary>Files the app uploaded with SendFile, by the file name it sent.</summary>
        public Dictionary<string, string> ReceivedFiles { get; } = new();

        public int Port { get; private set; }

        public string MachineName { get; set; } = Environment.MachineName;

        /// <summary>The text whose scan connects the app to this server.</summary>
        public string ConnectText => $"CPIPWITHPORT:127.0.0.1^{MachineName}^{Port}";

        public BackOfficeServer(string storeXmlPath) : this(BackOfficeStore.Load(storeXmlPath)) { }

        public BackOfficeServer(BackOfficeStore store)
        {
            Store = store;
            handlers = new Dictionary<string, Func<ClientDTO, List<object>>>(StringComparer.Ordinal)
            {
                ["GetServerIP"] = GetServerIP,
                ["StoreInfo"] = StoreInfo,
                ["GetPricerWebSettings"] = GetPricerWebSettings,
                ["EmployeeList"] = EmployeeList,
                ["SendFile"] = SendFile,
                ["RetailLocationList"] = RetailLocationList,
                ["SeasonList"] = SeasonList,
                ["AdjustmentReasonList"] = AdjustmentReasonList,
                ["InventoryItemBySearch"] = InventoryItemBySearch,
                ["UpdateItemAndAudit"] = UpdateItemAndAudit,
                ["AddBarcodeToItemNumber"] = AddBarcodeToItemNumber,
                ["SalesHistory"] = SalesHistory,
                ["ImagesbyItemNumber"] = ImagesbyItemNumber,
                ["SaveInventoryImage"] = SaveInventoryImage,
                ["DeleteInventoryImage"] = DeleteInventoryImage,
                ["AddUpdateELabelItem"] = AddUpdateELabelItem,
                ["DeleteELabelItem"] = DeleteELabelItem,
                ["CountHeaders"] = CountHeaders,
                ["ChangeCountStatus"] = ChangeCountStatus,
                ["CountItems"] = CountItems,
                ["CountItem"] = CountItem,
                ["AddOrUpdateCountItem"] = AddOrUpdateCountItem,
                ["UpdateCPCount"] = UpdateCPCount,
                ["VendorSummariesOrdStatus"] = VendorSummariesOrdStatus,
                ["OrderSummaries"] = OrderSummaries,
                ["Orders"] = Orders,
                ["CreateProposedOrderLine"] = CreateProposedOrderLine,
                ["AddOrder"] = AddOrder,
                ["UpdateOrder"] = UpdateOrder,
                ["DeleteOrderLine"] = DeleteOrderLine,
                ["PalmItemsGroup"] = PalmItemsGroup,
                ["GetPalmItem"] = GetPalmItem,
                ["AddUpdatePalmItem"] = AddUpdatePalmItem,
                ["UpdateCPReceive"] = UpdateCPReceive,
                ["GetBuyGuideLotCount"] = GetBuyGuideLotCount,
                ["GetBuyGuideLot"] = GetBuyGuideLot,
            };
        }

        /// <summary>Listens on 127.0.0.1; port 0 takes a free port (see Port).</summary>
        public void Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = AcceptLoop(listener);
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
        }

        public void Dispose() => Stop();

        async Task AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient client;
                try { client = await l.AcceptTcpClientAsync(); }
                catch (Exception) { return; } // stopped
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = client.SendTimeout = 15000;
                    var stream = client.GetStream();
                    var header = new byte[20];
                    stream.ReadExactly(header);
                    if (Encoding.ASCII.GetString(header, 0, 10).Trim() != "xml:DTO") return;
                    var body = new byte[int.Parse(Encoding.ASCII.GetString(header, 10, 10), CultureInfo.InvariantCulture)];
                    stream.ReadExactly(body);
                    var reply = Reply((ClientDTO)Call("Deserialize", body));
                    stream.Write(Encoding.ASCII.GetBytes("DTO".PadRight(10) + reply.Length.ToString("D10", CultureInfo.InvariantCulture)));
                    stream.Write(reply);
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception) { } // a broken or foreign connection is dropped
            }
        }

        /// <summary>Answers one request and returns the serialized reply.</summary>
        byte[] Reply(ClientDTO request)
        {
            var reply = new ClientDTO
            {
                ClientRequestID = request.ClientRequestID,
                IsReply = true,
                RequestType = request.RequestType,
                EmployeeId = request.EmployeeId,
                ClientName = MachineName,
                SoftwareVersion = "BackOffice",
                TimeStamp = DateTime.Now,
                ErrorMessage = "",
            };
            lock (Store)
            {
                try
                {
                    if (!handlers.TryGetValue(request.RequestType ?? "", out var handler))
                        throw new Exception($"Unknown request type '{request.RequestType}'.");
                    reply.ResponseObjects = handler(request);
                }
                catch (Refused r)
                {
                    reply.ErrorMessage = r.Message;
                    reply.ResponseObjects = One(r.Answer);
                }
                catch (Exception e)
                {
                    reply.ErrorMessage = e.Message;
                    reply.ResponseObjects = new List<object>();
                }
                try { return (byte[])Call("SerializeToByteArray", reply); }
                catch (Exception e)
                {
                    reply.ErrorMessage = "Cannot send the reply: " + e.Message;
                    reply.ResponseObjects = new List<object>();
                    return (byte[])Call("SerializeToByteArray", reply);
                }
            }
        }

        static object Call(string method, object argument)
        {
            try { return DtoSerializer.GetMethod(method).Invoke(null, new[] { argument }); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        // Helpers for the handlers.

        static List<object> One(object o) => new List<object> { o };
        static List<object> Many<T>(IEnumerable<T> items) => items.Cast<object>().ToList();
        static List<object> None() => new List<object>();

        /// <summary>A refusal: the reply carries this message and the answer (false).</summary>
        sealed class Refused : Exception
        {
            public object Answer { get; }
            public Refused(string message, object answer) : base(message) { Answer = answer; }
        }
        static Exception No(string message) => new Refused(message, false);

        static string P(ClientDTO request, int index) => request.Parameters?.ElementAtOrDefault(index) ?? "";
        static int Int(ClientDTO request, int index) => int.Parse(P(request, index), CultureInfo.InvariantCulture);
        static double Number(ClientDTO request, int index) => double.Parse(P(request, index), CultureInfo.InvariantCulture);

        /// <summary>The object the app sent with its request.</summary>
        static T Payload<T>(ClientDTO request) where T : class =>
            request.ResponseObjects?.FirstOrDefault() as T ?? throw new Exception($"{request.RequestType}: no {typeof(T).Name} sent.");
    }
}
