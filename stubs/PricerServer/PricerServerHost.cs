// Stand-in replacement of the Pricer electronic-shelf-label web service: HTTP on 127.0.0.1 only,
// serving exactly what LanvaTix's Data/PricerWebData.cs calls. Auth under AuthPath (Basic login ->
// token as the 2nd JSON field; client-credentials M2M token), the API under ApiPath (every request
// needs Basic user:password or a Bearer token issued here). Items, labels and links are kept in
// memory; a PATCH is applied at once and its result endpoint reports what was applied.
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PricerServer;

public sealed partial class PricerServerHost : IDisposable
{
    /// <summary>Settings SecurityAPIURL: login is AuthPath + "login", the M2M token is a POST to AuthPath.</summary>
    public const string AuthPath = "/api/public/auth/v1/";
    /// <summary>Settings APIURL: resources are ApiPath + "items", "labels", ...</summary>
    public const string ApiPath = "/api/public/core/v1/";
    public const string DefaultUser = "pricer";
    public const string DefaultPassword = "pricer";
    public const int M2MExpiresInSeconds = 3600;

    public string User { get; }
    public string Password { get; }
    public string ClientId { get; }
    public string ClientSecret { get; }
    /// <summary>"http://127.0.0.1:port", no trailing slash: the settings' BaseURL and SecurityBaseURL.</summary>
    public string BaseUrl { get; private set; }
    public int Port { get; private set; }
    /// <summary>Receives one line per request ("PATCH /api/... -> 202"); null for none.</summary>
    public Action<string> Log { get; set; }

    /// <summary>Held while a request is applied; take it to read the collections during a run.</summary>
    public object Sync { get; } = new object();
    /// <summary>Items by itemId, as the JSON the app sent (camelCase, properties dictionary), links excluded.</summary>
    public Dictionary<string, JsonObject> Items { get; } = new Dictionary<string, JsonObject>();
    /// <summary>Labels by barcode; a label is created by the first PATCH that names it (tests may add some).</summary>
    public Dictionary<string, EslLabel> Labels { get; } = new Dictionary<string, EslLabel>();
    public List<EslLink> Links { get; } = new List<EslLink>();
    /// <summary>Bearer tokens issued by login and M2M.</summary>
    public HashSet<string> Tokens { get; } = new HashSet<string>();

    readonly Dictionary<int, JsonObject> itemResults = new Dictionary<int, JsonObject>();
    readonly Dictionary<int, JsonObject> labelResults = new Dictionary<int, JsonObject>();
    int lastRequestId;
    HttpListener listener;

    static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>clientId/clientSecret (M2M) default to user/password: the app sends its UserName and
    /// Password as client_id and client_secret.</summary>
    public PricerServerHost(string user = DefaultUser, string password = DefaultPassword, string clientId = null, string clientSecret = null)
    {
        User = user ?? throw new ArgumentNullException(nameof(user));
        Password = password ?? throw new ArgumentNullException(nameof(password));
        ClientId = clientId ?? user;
        ClientSecret = clientSecret ?? password;
    }

    /// <summary>Listens on http://127.0.0.1:port/; port 0 takes a free one.</summary>
    public void Start(int port = 4097)
    {
        for (int attempt = 0; ; attempt++)
        {
            int p = port != 0 ? port : FreePort();
            var l = new HttpListener();
            l.Prefixes.Add($"http://127.0.0.1:{p}/");
            try { l.Start(); }
            catch (HttpListenerException) when (port == 0 && attempt < 5) { l.Close(); continue; }
            listener = l; Port = p; BaseUrl = $"http://127.0.0.1:{p}";
            break;
        }
        _ = Task.Run(Loop);
    }

    public void Stop()
    {
        var l = listener;
        listener = null;
        l?.Close();
    }

    public void Dispose() => Stop();

    static int FreePort()
    {
        var t = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        t.Start();
        int p = ((IPEndPoint)t.LocalEndpoint).Port;
        t.Stop();
        return p;
    }

    async Task Loop()
    {
        var l = listener;
        while (l != null && l.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await l.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Serve(ctx));
        }
    }

    record Reply(int Status, JsonNode Body);

    void Serve(HttpListenerContext ctx)
    {
        var req = ctx.Request;
        Reply reply;
        try
        {
            string body;
            using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
            lock (Sync)
                reply = Route(req.HttpMethod, req.Url.AbsolutePath, req.QueryString, req.Headers["Authorization"], req.ContentType, body);
        }
        catch (Exception e) { reply = Error(500, e.Message); }
        Log?.Invoke($"{req.HttpMethod} {req.Url.PathAndQuery} -> {reply.Status}");
        try
        {
            var res = ctx.Response;
            res.StatusCode = reply.Status;
            if (reply.Body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Body.ToJsonString(JsonOut));
                res.ContentType = "application/json; charset=utf-8";
                res.ContentLength64 = bytes.Length;
                res.OutputStream.Write(bytes, 0, bytes.Length);
            }
            res.Close();
        }
        catch (Exception) { } // client gone or listener stopped
    }

    static readonly string[] Routes =
    {
        "GET items", "GET items/{}", "PATCH items/{}", "DELETE items/{}", "DELETE items/{}/links",
        "GET items-result/{}", "PATCH labels", "GET labels/{}", "GET labels-result/{}", "POST labels/{}/flash",
    };

    Reply Route(string method, string path, NameValueCollection query, string auth, string contentType, string body)
    {
        if (path == AuthPath + "login")
            return method == "GET" ? Login(auth) : Error(405, "Method not allowed");
        if (path == AuthPath)
            return method == "POST" ? M2MToken(contentType, body) : Error(405, "Method not allowed");
        if (!path.StartsWith(ApiPath, StringComparison.Ordinal))
            return Error(404, "No such resource " + path);

        string[] seg = path.Substring(ApiPath.Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
        string id = seg.Length > 1 ? seg[1] : null;
        string shape = seg[0] + (seg.Length > 1 ? "/{}" : "") + (seg.Length > 2 ? "/" + string.Join("/", seg.Skip(2)) : "");
        if (id == "" || !Routes.Any(r => r.EndsWith(" " + shape, StringComparison.Ordinal)))
            return Error(404, "No such resource " + path);
        if (!Authorized(auth))
            return Error(401, "Full authentication is required to access this resource");

        switch (method + " " + shape)
        {
            case "GET items": return GetItems(query);
            case "GET items/{}": return GetItem(id, query["projection"]);
            case "PATCH items/{}": return PatchItem(id, body);
            case "DELETE items/{}": return DeleteItem(id);
            case "DELETE items/{}/links": return DeleteItemLinks(id);
            case "GET items-result/{}": return GetResult(itemResults, id);
            case "PATCH labels": return PatchLabels(body);
            case "GET labels/{}": return GetLabel(id, query["projection"]);
            case "GET labels-result/{}": return GetResult(labelResults, id);
            case "POST labels/{}/flash": return Flash(id, body);
            default: return Error(405, "Method not allowed");
        }
    }

    // ---- authentication ----

    bool Authorized(string auth)
    {
        if (auth == null) return false;
        if (auth.StartsWith("Bearer ", StringComparison.Ordinal)) return Tokens.Contains(auth.Substring(7).Trim());
        return BasicMatches(auth);
    }

    bool BasicMatches(string auth)
    {
        if (auth == null || !auth.StartsWith("Basic ", StringComparison.Ordinal)) return false;
        try { return Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())) == User + ":" + Password; }
        catch (FormatException) { return false; }
    }

    string NewToken()
    {
        string t = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
        Tokens.Add(t);
        return t;
    }

    /// <summary>GET AuthPath + "login" with Basic. The app takes the 2nd comma-separated field and the
    /// text after its first colon, so the token is the 2nd field and not the last one.</summary>
    Reply Login(string auth)
    {
        if (!BasicMatches(auth)) return Error(401, "Bad credentials");
        return new Reply(200, new JsonObject { ["tokenType"] = "Bearer", ["token"] = NewToken(), ["username"] = User });
    }

    /// <summary>POST AuthPath, form client_id, client_secret, grant_type=client_credentials; answers
    /// the fields of the app's PricerAuthResponse (access_token, expires_in, tokenType).</summary>
    Reply M2MToken(string contentType, string body)
    {
        if (contentType?.Split(';')[0].Trim() != "application/x-www-form-urlencoded")
            return Error(415, "Content-Type must be application/x-www-form-urlencoded");
        var form = System.Web.HttpUtility.ParseQueryString(body);
        if (form["grant_type"] != "client_credentials")
            return new Reply(400, new JsonObject { ["error"] = "unsupported_grant_type" });
        if (form["client_id"] != ClientId || form["client_secret"] != ClientSecret)
            return new Reply(401, new JsonObject { ["error"] = "invalid_client" });
        return new Reply(200, new JsonObject
        {
            ["access_token"] = NewToken(), ["expires_in"] = M2MExpiresInSeconds, ["tokenType"] = "Bearer",
        });
    }

    // ---- replies ----

    /// <summary>The app reads a requestId from a 200/202 body and int-parses it.</summary>
    Reply Accepted(int requestId) => new Reply(202, new JsonObject { ["requestId"] = requestId.ToString() });

    /// <summary>An error body the app recognises: it holds "status" and "message", and the app
    /// throws "status: message" (fieldErrors must be a string or null for the app's parser).</summary>
    static Reply Error(int code, string message) => new Reply(code, new JsonObject
    {
        ["status"] = ((HttpStatusCode)code).ToString() switch
        {
            "NotFound" => "NOT_FOUND", "BadRequest" => "BAD_REQUEST", "Unauthorized" => "UNAUTHORIZED",
            "MethodNotAllowed" => "METHOD_NOT_ALLOWED", "UnsupportedMediaType" => "UNSUPPORTED_MEDIA_TYPE",
            _ => "INTERNAL_SERVER_ERROR",
        },
        ["message"] = message,
        ["fieldErrors"] = null,
        ["timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"),
    });

    static JsonNode ParseJson(string body)
    {
        try { return JsonNode.Parse(body); }
        catch (JsonException) { return null; }
    }

    static string Str(JsonObject o, string key) => o?[key] is JsonValue v && v.TryGetValue(out string s) ? s : null;
    static int Int(JsonObject o, string key) => o?[key] is JsonValue v && v.TryGetValue(out int i) ? i : 0;
    static bool Bool(JsonObject o, string key) => o?[key] is JsonValue v && v.TryGetValue(out bool b) && b;
}
