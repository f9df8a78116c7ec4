/*
 * Adds two HttpClient extensions: sending a PATCH request, and fetching a URL and deserializing
 * its body into T with Newtonsoft.Json. The string PatchAsync overload converts its argument to a
 * Uri and hands off to the Uri overload, which builds the request and sends it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Dynamic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace LanvaTix.Data
{
    internal static class HttpExtMethods
    {
        /// <summary>
        /// new Uri(string) needs an absolute URI, so a relative path throws UriFormatException here
        /// and is not combined with the client's BaseAddress.
        /// </summary>
        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent httpContent)
            => await client.PatchAsync(new Uri(requestUri), httpContent);

        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent httpContent)
        {
            // The request is built by hand with a custom "PATCH" HttpMethod and sent through
            // SendAsync, so whatever content the caller passes is sent unchanged.
            HttpMethod method = new HttpMethod("PATCH");
            HttpRequestMessage request = new HttpRequestMessage(method, requestUri)
            {
                Content = httpContent
            };

            return await client.SendAsync(request);
        }
        // This is a generic method to get json from a response and parse it to a typed object via HttpClient
        public static async Task<T?> GetFromJsonAsync<T>(this HttpClient client, string requestUri)
        {
            try
            {
                string stringData = await client.GetStringAsync(requestUri);
                // The ! only silences the nullable warning, so a JSON body of null still comes
                // back as null.
                return JsonConvert.DeserializeObject<T>(stringData)!;
            }
            catch (Exception ex)
            {
                // Any failure whose message text contains "404" counts as a missing resource and
                // returns default (null for reference types). Every other exception is rethrown
                // with throw;, which keeps its stack trace.
                if (ex.Message.Contains("404")) //resource not there
                {
                    return default;
                }
                throw;
            }
        }
    }
}
