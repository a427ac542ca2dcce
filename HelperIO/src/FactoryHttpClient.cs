/*
 * Produces HttpClient instances that all share one lazily created handler, and wraps data as
 * request bodies: JSON from any object, or plain text from a string.
 */
using System.Net.Http;
using Newtonsoft.Json;
using System.Text;

namespace HelperIO
{
    public static class FactoryHttpClient
    {
        private static readonly object handlerCreatorLock = new object();
        private static HttpClientHandler handler;

        public static HttpClient CreateHttpClient()
        {
            // Double-checked locking: the outer test skips the lock once the handler exists, and
            // the inner test stops two threads that both saw null from each creating one.
            if (handler == null) 
            {
                lock (handlerCreatorLock)
                {
                    if (handler == null)
                        handler = new HttpClientHandler();
                }
            }

            // With disposeHandler set to false, disposing a client leaves the shared handler
            // usable for later clients.
            var client = new HttpClient(handler, false);
            return client;
        }

        public static StringContent GenerateStringContent(object data)
        {
            var jsonString = JsonConvert.SerializeObject(data);
            var content = new StringContent(jsonString, Encoding.UTF8, "application/json");
            return content;
        }

        public static StringContent GenerateStringContent(string s)
        {
            var content = new StringContent(s, Encoding.UTF8, "text/plain");
            return content;
        }
    }
}
