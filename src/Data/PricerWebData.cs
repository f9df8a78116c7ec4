/*
 * Talks to a remote pricing REST service. It builds request URLs from the configured base and API
 * paths plus the lowercased, pluralized name of the model type, sends JSON with HttpClient, and
 * turns write responses into a request id. All calls go through HttpClientPricer, which lazily
 * builds one shared client carrying either Basic credentials, when SecurityAPIURL is empty, or a
 * Bearer token from JWToken or M2MToken. Tokens are fetched by blocking on async calls and cached
 * with their creation time. RequestId records LastResponse, which LastResponeContentString reads
 * back.
 */
using Newtonsoft.Json;
using System.Net;
using System.Text;
namespace LanvaTix.Data
{
    using Models = LanvaTix.Models.Pricer;
    public class PricerWebData
    {
        /// <summary>
        /// URLs are joined by plain string concatenation, URL as BaseURL + APIURL and
        /// SecurityFullURL as SecurityBaseURL + SecurityAPIURL, so any slashes must already be
        /// present in these values.
        /// </summary>
        public string SecurityBaseURL = "";
        public string SecurityAPIURL = "";
        public string BaseURL = "";
        public string APIURL = "";

        /// <summary>
        /// Used as Basic credentials, as the JWT login credentials, or as client_id and
        /// client_secret for the M2M token request.
        /// </summary>
        public string Username = "";
        public string Password = "";
        /// <summary>
        /// Chooses the M2M token over the JWT token; it has no effect when SecurityAPIURL is empty
        /// and Basic authentication is used.
        /// </summary>
        private bool UseM2M;
        private long m2mTokenExpiresInSeconds;
        /// <summary>
        /// Starts ten days above DateTime.MinValue because M2MToken subtracts 60 seconds from it
        /// while the expiry is still 0, and DateTime.MinValue.AddSeconds(-60) would throw
        /// ArgumentOutOfRangeException; the old date still forces a fetch on first use.
        /// </summary>
        private DateTime m2mtokenBirthDate = DateTime.MinValue.AddDays(10);
        private string? m2mToken;
        private DateTime jwtokenBirthDate = DateTime.MinValue; // lets us know when to request a new token
        private string? jwToken;
        /// <summary>
        /// Shared client returned by HttpClientPricer; null means the next access builds a new one.
        /// </summary>
        private HttpClient? httpClientPricer;
        private DateTime httpClientCreatedAt = DateTime.MinValue;
        /// <summary>
        /// Set by RequestId for each write or delete response; Flash and the read methods do not
        /// update it.
        /// </summary>
        public HttpResponseMessage? LastResponse;

        /// <summary>
        /// Every setting must be non-null or ArgumentNullException is thrown. Empty strings are
        /// accepted, and an empty SecurityAPIURL switches to Basic authentication.
        /// </summary>
        public PricerWebData(Models.PricerWebSettings prcSettings)
        {
            if (prcSettings == null)
            {
                throw new ArgumentNullException(nameof(prcSettings));
            }

            SecurityBaseURL = prcSettings.SecurityBaseURL ?? throw new ArgumentNullException(nameof(SecurityBaseURL));
            SecurityAPIURL = prcSettings.SecurityAPIURL ?? throw new ArgumentNullException(nameof(SecurityAPIURL));
            BaseURL = prcSettings.BaseURL ?? throw new ArgumentNullException(nameof(prcSettings.BaseURL));
            APIURL = prcSettings.APIURL ?? throw new ArgumentNullException(nameof(prcSettings.APIURL));
            Username = prcSettings.UserName ?? throw new ArgumentNullException(nameof(prcSettings.UserName));
            Password = prcSettings.Password ?? throw new ArgumentNullException(nameof(prcSettings.Password));
            UseM2M = prcSettings.UseM2M;
        }
        /// <summary>
        /// Builds a JSON-accepting client whose Basic header is the Base64 of ASCII "uname:pw"; for
        /// example, uname "a" and pw "b" give "Basic YTpi". The returned client belongs to the
        /// caller.
        /// </summary>
        private HttpClient BasicAuthClient(string url, string uname, string pw)
        {
            HttpClient client = new HttpClient();
            client.BaseAddress = new Uri(url);
            // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(
            new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            byte[] authBytes =
            System.Text.Encoding.ASCII.GetBytes(uname + ":" + pw);
            client.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue(
            "Basic", Convert.ToBase64String(authBytes));
            return client;
        }
        /// <summary>
        /// Returns the cached M2M token and fetches a new one once fewer than 60 seconds of its
        /// lifetime remain; for example, with expires_in 3600 a token is replaced after 3540
        /// seconds.
        /// </summary>
        private string M2MToken()
        {
            if (m2mtokenBirthDate.AddSeconds(m2mTokenExpiresInSeconds - 60) < DateTime.Now) { m2mToken = null; }
            if (m2mToken == null)
            {
                // Task.Run plus .Result blocks the calling thread until the token request
                // finishes, and a failed request surfaces as an AggregateException.
                PricerAuthResponse resp = Task.Run(() => GetM2MToken(Username, Password)).Result;
                m2mToken = resp.access_token;
                m2mtokenBirthDate = DateTime.Now;
                m2mTokenExpiresInSeconds = resp.expires_in;
            }
            return m2mToken;
        }
        /// <summary>
        /// Requests a client_credentials token by posting the credentials as a form to
        /// SecurityFullURL.
        /// </summary>
        private async Task<PricerAuthResponse> GetM2MToken(string storeId, string storeSecret)
        {
            string url = SecurityFullURL;
            var postFields =
            new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("client_id", storeId),
                new KeyValuePair<string, string>("client_secret", storeSecret),
                new KeyValuePair<string, string>("grant_type", "client_credentials")
            };
            return await PostFormUrlEncoded<PricerAuthResponse>(url, postFields);
        }
        /// <summary>
        /// Uses a throwaway HttpClient, so no Authorization header is sent. A non-success status
        /// throws HttpRequestException before the body is read; otherwise the JSON body is
        /// deserialized into TResult.
        /// </summary>
        public static async Task<TResult> PostFormUrlEncoded<TResult>(
            string url, IEnumerable<KeyValuePair<string, string>> postData)
        {
            using (var httpClient = new HttpClient())
            {
                using (var content = new FormUrlEncodedContent(postData))
                {
                    content.Headers.Clear();
                    content.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

                    HttpResponseMessage response = await httpClient.PostAsync(url, content);

                    response.EnsureSuccessStatusCode();

                    string responseContent = await response.Content.ReadAsStringAsync();

                    return JsonConvert.DeserializeObject<TResult>(responseContent);
                }
            }
        }
        /// <summary>
        /// jwtokenBirthDate starts at DateTime.MinValue, so the first call always fetches a token.
        /// </summary>
        private string JWToken() // The token is renewed once it is older than 3 1/2 hours.
        {
            if (jwtokenBirthDate.AddHours(3.5) < DateTime.Now) { jwToken = null; }
            if (jwToken == null)
            {
                jwToken = Task.Run(() => GetJWToken(Username, Password)).Result;
                jwtokenBirthDate = DateTime.Now;
            }
            return jwToken;
        }
        /// <summary>
        /// The bearer token is copied into the client's headers only when the client is created.
        /// The client is therefore rebuilt hourly, and also whenever JWToken or M2MToken returns
        /// a renewed token.
        /// </summary>
        public HttpClient HttpClientPricer
        {
            get
            {
                // A token renewed before the hourly rebuild also forces a new client.
                if (httpClientCreatedAt.AddMinutes(60) < DateTime.Now) { httpClientPricer = null; } // renew once an hour
                // Outside Basic mode this compares the client's Bearer value with the current
                // token. Because M2MToken and JWToken may renew the token during this check, an
                // expired token leads straight to a fresh client.
                if (httpClientPricer != null && !UseBasic() &&
                    httpClientPricer.DefaultRequestHeaders.Authorization?.Parameter != (UseM2M ? M2MToken() : JWToken()))
                { httpClientPricer = null; }
                if (httpClientPricer == null)
                {
                    httpClientPricer = NewClient();
                    httpClientCreatedAt = DateTime.Now;
                }
                return httpClientPricer;
            }
        }
        /// <summary>
        /// Basic authentication applies whenever SecurityAPIURL is empty, and in that case no token
        /// is ever requested.
        /// </summary>
        private bool UseBasic()
        {
            return (string.IsNullOrEmpty(SecurityAPIURL));
        }
        private HttpClient NewClient()
        {
            if (UseBasic()) { return BasicAuthClient(URL, Username, Password); }
            else { return JWTAuthClient(); }
        }
        /// <summary>
        /// Creates a client whose Bearer header holds the token chosen by UseM2M, fetching one if
        /// needed.
        /// </summary>
        private HttpClient JWTAuthClient()
        {
            HttpClient client = new HttpClient();
            client.BaseAddress = new Uri(SecurityBaseURL); // JWT must use Security Server
                                                           // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(
             new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            client.DefaultRequestHeaders.Authorization =
                   new System.Net.Http.Headers.AuthenticationHeaderValue(
                   "Bearer", UseM2M ? M2MToken() : JWToken());
            return client;
        }
        /// <summary>
        /// Logs in with Basic credentials at SecurityFullURL + "login" and cuts the token out of
        /// the response text. It takes the second comma-separated field, then the part after its
        /// first colon, and strips backslashes and double quotes. Example:
        /// {"status":"ok","token":"abc","n":1} gives "token":"abc", then "abc", then abc.
        /// </summary>
        private async Task<string> GetJWToken(string uname, string pw)
        {
            using (HttpClient client = BasicAuthClient(SecurityBaseURL, uname, pw))
            {
                var response = await client.GetStringAsync(SecurityFullURL + "login");
                var tokenField = response.Split(",")[1];
                var token = tokenField.Split(":")[1].Replace(@"\", "");
                return token.Replace("\"", "");
            }

        }
        private string URL { get { return BaseURL + APIURL; } }
        private string SecurityFullURL { get { return SecurityBaseURL + SecurityAPIURL; } }

        /// <summary>
        /// Reads a list from the type's collection endpoint. Example: T named Label, projection
        /// "S", start 0 and limit 50 give URL + "labels?projection=S&amp;start=0&amp;limit=50".
        /// Start is written whenever either paging value is positive, and limit only when limit is
        /// positive.
        /// </summary>
        public async Task<IList<T>> GetObjects<T>(string projection = "S", int start = 0, int limit = 0)
        {
            string endpoint = typeof(T).Name.ToLower() + "s";
            endpoint += "?projection=" + projection;
            if (start > 0 | limit > 0)
            {
                endpoint += string.Format("&start={0}", start);
                if (limit > 0) { endpoint += string.Format("&limit={0}", limit); }
            }
            string requestURL = URL + endpoint;
            return await HttpClientPricer.GetFromJsonAsync<IList<T>>(requestURL);
        }
        /// <summary>
        /// With the default empty projection the URL still ends in "?projection="; for example, id
        /// "42" for type Item gives URL + "items/42?projection=".
        /// </summary>
        public async Task<T> GetObject<T>(string id, string projection = "")
        {
            string endpoint = typeof(T).Name.ToLower() + "s";
            endpoint += "/" + id + "?projection=" + projection;
            string requestURL = URL + endpoint;
            return await HttpClientPricer.GetFromJsonAsync<T>(requestURL);
        }
        /// <summary>
        /// An empty endPoint falls back to the pluralized type name. A supplied one replaces it
        /// entirely, and id is always appended after a slash.
        /// </summary>
        public async Task<T> GetResult<T>(string id, string endPoint = "")
        {
            if (endPoint == string.Empty)
            {
                endPoint = typeof(T).Name.ToLower() + "s";
            }
            endPoint += "/" + id;
            string requestURL = URL + endPoint;
            return await HttpClientPricer.GetFromJsonAsync<T>(requestURL);
        }
        /// <summary>
        /// Sends the object as JSON with PATCH, serialized through
        /// CamelCaseExceptDictionaryResolver, and returns the request id from RequestId. Example:
        /// type Item, id "7" and addEndPoint "links" give URL + "items/7/links"; an empty id
        /// targets URL + "items" itself. Null arguments throw ArgumentNullException.
        /// </summary>
        public async Task<int> AddUpdateObject<T>(T newObject, string id, string addEndPoint = "")
        {
            if (newObject == null)
            { throw new ArgumentNullException(nameof(newObject)); }
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                ContractResolver = new CamelCaseExceptDictionaryResolver()
            };
            var itemAsJSON = JsonConvert.SerializeObject(newObject, settings);
            var postData = new StringContent(itemAsJSON, Encoding.UTF8, "application/json");
            string Endpoint = typeof(T).Name.ToLower();
            string requestURL = URL + Endpoint + "s";
            if (id.Length > 0)
            { requestURL += "/" + id; }
            if (addEndPoint.Length > 0) { requestURL += "/" + addEndPoint; }
            var response = await HttpClientPricer.PatchAsync(requestURL, postData);
            return await RequestId(response);
        }

        /// <summary>
        /// Same PATCH as AddUpdateObject, but with indented JSON and no extra path segment.
        /// </summary>
        public async Task<int> OldAddUpdateObject<T>(T newObject, string id)
        {
            if (newObject == null)
            { throw new ArgumentNullException(nameof(newObject)); }
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented,
                ContractResolver = new CamelCaseExceptDictionaryResolver()
            };
            var itemAsJSON = JsonConvert.SerializeObject(newObject, settings);
            var postData = new StringContent(itemAsJSON, Encoding.UTF8, "application/json");
            string endpoint = typeof(T).Name.ToLower(); // need object type for URL
            string requestURL = URL + endpoint + "s";
            if (id.Length > 0)
            { requestURL += "/" + id; }
            var response = await HttpClientPricer.PatchAsync(requestURL, postData);
            return await RequestId(response);
        }
        /// <summary>
        /// Deletes URL + type name + "s/" + id. A null id throws ArgumentNullException and an empty
        /// one throws ArgumentException.
        /// </summary>
        public async Task<int> DeleteObject<T>(string id)
        {
            if (id == null)
            { throw new ArgumentNullException(nameof(id)); }
            if (id == string.Empty)
            {
                throw new ArgumentException(nameof(id));
            }
            string endpoint = typeof(T).Name.ToLower();
            string requestURL = URL + endpoint + "s/" + id;
            var response = await HttpClientPricer.DeleteAsync(requestURL);
            return await RequestId(response);
        }
        /// <summary>
        /// Deletes the U resources under one T. Example: T named Label, U named Item and id "5"
        /// give URL + "labels/5/items".
        /// </summary>
        public async Task<int> DeleteObject<T, U>(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("'id' cannot be null or empty.", nameof(id));
            }

            string endpoint = typeof(T).Name.ToLower();
            string linkResourcename = typeof(U).Name.ToLower();

            // Construct the URL to delete the linked resources
            string requestURL = URL + endpoint + "s/" + id + "/" + linkResourcename + "s";

            var response = await HttpClientPricer.DeleteAsync(requestURL);
            return await RequestId(response);
        }
        /// <summary>
        /// Sends DELETE to URL + type name + "s/" + id + "/links"; id is not checked here.
        /// </summary>
        public async Task<int> RemoveLinks<T>(string id)
        {
            string endpoint = typeof(T).Name.ToLower(); // need object type for URL
            string requestURL = URL + endpoint + "s/" + id + "/" + "links";
            var response = await HttpClientPricer.DeleteAsync(requestURL);
            return await RequestId(response);
        }
        /// <summary>
        /// POSTs the indented camel-case flash parameters to the object's flash endpoint. A blank
        /// id throws ArgumentException and null parameters throw ArgumentNullException.
        /// </summary>
        public async Task<HttpStatusCode> Flash<T>(string id, Models.FlashParams flashParams)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("'id' cannot be null or whitespace.", nameof(id));
            }
            if (flashParams == null)
            {
                throw new ArgumentNullException(nameof(flashParams));
            }

            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented,
                ContractResolver = new CamelCaseExceptDictionaryResolver()
            };
            var flashParamsAsJSON = JsonConvert.SerializeObject(flashParams, settings);
            var postData = new StringContent(flashParamsAsJSON, Encoding.UTF8, "application/json");
            string endpoint = typeof(T).Name.ToLower(); // need object type for URL
            string requestURL = URL + endpoint + "s/" + id + "/" + "flash";
            var response = await HttpClientPricer.PostAsync(requestURL, postData);

            // The status code is returned as is, without going through RequestId, so an error
            // status does not throw and LastResponse is left unchanged.
            return response.StatusCode;
        }
        /// <summary>
        /// Returns "no response" before any RequestId call, otherwise the body of the last recorded
        /// response.
        /// </summary>
        public async Task<string> LastResponeContentString()
        {
            if (LastResponse == null) { return "no response"; }
            return await LastResponse.Content.ReadAsStringAsync();
        }
        /// <summary>
        /// Records resp as LastResponse, then maps OK and Accepted to the integer in the JSON field
        /// requestId. Any other status throws an Exception built from the body.
        /// </summary>
        private async Task<int> RequestId(HttpResponseMessage? resp)
        {
            LastResponse = resp;
            if (resp == null) { throw new ArgumentNullException(nameof(resp)); }
            var data = "";
            switch (resp?.StatusCode)
            {
                case HttpStatusCode.OK: // store successfully saved
                case HttpStatusCode.Accepted: // server successfully saved

                    var template = new { requestId = "" };
                    data = await resp.Content.ReadAsStringAsync();
                    var anon = JsonConvert.DeserializeAnonymousType(data, template);
                    // A missing or non-numeric requestId, for example "abc", falls through to
                    // return 0 rather than throwing.
                    if (int.TryParse(anon?.requestId, out int _))
                    { return int.Parse(anon.requestId); }
                    break; // belt and suspenders
                case HttpStatusCode.BadRequest:
                case HttpStatusCode.NotFound:
                case HttpStatusCode.InternalServerError:
                default:
                    // see if the response string is an error.
                    try
                    {
                        data = await resp.Content.ReadAsStringAsync();
                        // A body containing both "message" and "status" is read as the service's
                        // error object and reported as "status: message". Otherwise the message is
                        // the status code followed by the raw body, for example "NotFound: ...".
                        if (data.Contains("message", StringComparison.OrdinalIgnoreCase) &&
                            data.Contains("status", StringComparison.OrdinalIgnoreCase))
                        {
                            var error = new
                            {
                                status = "",
                                message = "",
                                fieldErrors = "",
                                timestamp = ""
                            };
                            var anonError = JsonConvert.DeserializeAnonymousType(data, error);
                            throw new Exception(anonError.status + ": " + anonError.message);
                        }
                        else
                        {
                            throw new Exception($"{resp?.StatusCode}: " + data);
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
            }
            return 0;
        }
        /// <summary>
        /// Returns the raw JSON text of one object with the "L" projection, without deserializing
        /// it.
        /// </summary>
        public async Task<string> GetJSONString<T>(string id)
        {
            string endpoint = typeof(T).Name.ToLower() + "s";
            endpoint += "/" + id + "?projection=L";
            string requestURL = URL + endpoint;
            return await HttpClientPricer?.GetStringAsync(requestURL);
        }
    }
}
