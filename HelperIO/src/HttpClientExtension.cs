/*
 * Adds PATCH and a DELETE that carries a body to HttpClient; both build a raw HttpRequestMessage
 * with the method given by name.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace HelperIO
{
    public static class HttpClientExtension
    {
        private static async Task<HttpResponseMessage> SendAsync(HttpClient client, string method, string url, HttpContent content = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = content };
            return await client.SendAsync(request);
        }

        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, string url, HttpContent content = null)
        {
            return await SendAsync(client, "PATCH", url, content);
        }

        /// <summary>
        /// HttpClient's own DeleteAsync takes no content, which is why this separate method exists.
        /// </summary>
        public static async Task<HttpResponseMessage> DeleteAsyncWithContent(this HttpClient client, string url, HttpContent content = null)
        {
            return await SendAsync(client, "DELETE", url, content);
        }
    }
}
