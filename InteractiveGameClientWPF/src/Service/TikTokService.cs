/*
 * Provides TikTok as an authorizable platform: it sets the platform ID and name, builds the OAuth
 * authorize URL for an app GUID, and reads gift data. GetGiftsVersion asks the app's own server
 * for a version number. GetGifts downloads the gift list directly from TikTok's webcast endpoint
 * with the library's default headers and client parameters, forces the language to English and
 * maps each entry to a Gift. Both methods return a neutral value, 0 or an empty container, on a
 * non-success status or exception instead of throwing. The gift HttpClient and its handler are
 * created on the first GetGifts call and then reused.
 */
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Service.TikTokData;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Service
{
    public class TikTokService : AuthorizablePlatform
    {
        public const string PLATFORM_ID = "tt";
        public const string PLATFORM_NAME = "TikTok";
        /// <summary>
        /// Chosen on every read from HerokuHelper.UseTestServer, so switching servers changes the
        /// key used in later auth URLs.
        /// </summary>
        protected string AppClientID => HerokuHelper.UseTestServer ? "YOUR_TIKTOK_TEST_CLIENT_KEY" : "YOUR_TIKTOK_CLIENT_KEY";
        protected string username = null;
        protected readonly string urlOAuth = "https://www.tiktok.com/v2/auth";
        private HttpClientHandler tiktokGiftHandler = null;
        private HttpClient tiktokGiftClient = null;

        public TikTokService() : base()
        {
            ID = PLATFORM_ID;
            Name = PLATFORM_NAME;
        }
        /// <summary>
        /// The literal query pieces are appended as they are, while the scope list, the redirect
        /// URI and the state go through AppendWithEncode. The state carries the GUID in the form
        /// GetEncodedGUID produces, and the redirect points at the server's redirect_from_tt route.
        /// </summary>
        protected override string GetAuthURL(string guid)
        {
            return new StringBuilder($"{urlOAuth}/authorize" +
                                     $"?client_key={AppClientID}")
                    .Append($"&response_type=code")
                    .Append($"&scope=")
                    .AppendWithEncode($"user.info.basic,user.info.profile")
                    .Append($"&redirect_uri=")
                    .AppendWithEncode($"{HerokuHelper.BaseStorageUrl}/api/oauth/redirect_from_tt")
                    .Append($"&force_verify=true")
                    .Append($"&state=")
                    .AppendWithEncode(GetEncodedGUID(guid))
                    .ToString();
        }

        /// <summary>
        /// Target of the gifts_version response. Newtonsoft matches the version key to this field
        /// by name.
        /// </summary>
        private class NetDataGiftsVersion
        {
            public int version;
        }

        /// <summary>
        /// The lang value is URL-encoded, and the status and full response body are logged. A
        /// non-success status, a body that deserializes to null, or any exception all return 0.
        /// </summary>
        public async Task<int> GetGiftsVersion(string lang = "en")
        {
            // https://{SERVER_URL}/api/app/tiktok/gifts_version?lang={LANG_ISO3}
            try
            {
                using (var client = HerokuHelper.GetHttpClient())
                {
                    var url = HerokuHelper.BaseUrl + "/api/app/tiktok/gifts_version";
                    url += $"?lang={WebUtility.UrlEncode(lang)}";
                    using (HttpResponseMessage response = await client.GetAsync(url))
                    {
                        HelperLog.LogWithConsole($"HerokuHelper GetGifts {url} response status: {response.StatusCode}");
                        string responseBody = await response.Content.ReadAsStringAsync();
                        HelperLog.LogWithConsole($"HerokuHelper GetGifts body: {responseBody}");
                        if (response.IsSuccessStatusCode)
                        {
                            var data = JsonConvert.DeserializeObject<NetDataGiftsVersion>(responseBody);
                            return data?.version ?? 0;
                        }
                        else
                            return 0;
                    }
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"TikTok GetGifts error: {e}");
                return 0;
            }
        }

        /// <summary>
        /// Builds a new container on every read, so callers can change it without affecting one
        /// another. Version 0 tells it apart from a successful download, which uses 1.
        /// </summary>
        private GiftsContainer EmptyGiftsContainer => new GiftsContainer() { gifts = new List<Gift>(), version = 0 };

        /// <summary>
        /// Only id, name, image and diamond_count (mapped to cost) are read from each gift; other
        /// JSON fields are ignored.
        /// </summary>
        private class TikTokWebcastGiftData
        {
            public string id;
            public string name;
            public TikTokWebcastImage image;


            [Newtonsoft.Json.JsonProperty("diamond_count")]
            public int cost;
        }

        private class TikTokWebcastImage
        {
            [Newtonsoft.Json.JsonProperty("url_list")]
            public string[] urls;
        }

        public async Task<GiftsContainer> GetGifts()
        {
            // https://webcast.tiktok.com/webcast/gift/list/?"
            try
            {
                var url = "https://webcast.tiktok.com/webcast/gift/list/";
                if (tiktokGiftHandler == null)
                {
                    // ~DecompressionMethods.None sets every flag bit, which enables all
                    // decompression methods. The proxy is disabled, and cookies persist across
                    // calls because the handler is reused.
                    tiktokGiftHandler = new HttpClientHandler()
                    {
                        AutomaticDecompression = ~DecompressionMethods.None,
                        Proxy = null,
                        UseProxy = false,
                        UseCookies = true
                    };
                }

                if (tiktokGiftClient == null)
                {
                    // disposeHandler is false, so disposing the client would leave the handler
                    // alive. The default headers are added only once, when the client is created.
                    tiktokGiftClient = new HttpClient(tiktokGiftHandler, false);
                    foreach (var header in TikTokLiveSharp.Client.Config.Constants.DEFAULT_HTTP_HEADERS)
                    {
                        tiktokGiftClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                    }
                }
                // we use english always!
                var clientParams = new Dictionary<string, object>();
                // The library defaults are copied into a new dictionary, so the language overrides
                // below do not change the library's own collection.
                foreach (var param in TikTokLiveSharp.Client.Config.Constants.DEFAULT_CLIENT_PARAMS)
                {
                    clientParams[param.Key] = param.Value;
                }

                // Mandatory overrides to ensure English strings
                clientParams["app_language"] = "en-US";
                clientParams["webcast_language"] = "en-US";
                // Only the values are ToString'd and URL-encoded; the keys are joined as they are.
                var paramString = string.Join("&", clientParams.Select(x =>
                    $"{x.Key}={WebUtility.UrlEncode(x.Value.ToString())}"
                ));

                using (HttpResponseMessage response = await tiktokGiftClient.GetAsync(url + "?" + paramString))
                {
                    HelperLog.LogWithConsole($"tiktokGiftClient GetGifts {url} response status: {response.StatusCode}");
                    string responseBody = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        // Expects a data.gifts array, and returns an empty container if it is
                        // missing. A body that is not JSON makes JToken.Parse throw, which the
                        // catch also turns into an empty container.
                        var jAr = JToken.Parse(responseBody)?["data"]?["gifts"];
                        if (jAr == null)
                            return EmptyGiftsContainer;
                        var list = new List<Gift>();
                        foreach (var item in jAr)
                        {
                            // Items that convert to null are skipped. The Gift url is the first
                            // entry of the image URL list, or null.
                            var webcastGift = item.ToObject<TikTokWebcastGiftData>();
                            if (webcastGift != null)
                                list.Add(new Gift()
                                {
                                    cost = webcastGift.cost,
                                    id = webcastGift.id,
                                    name = webcastGift.name,
                                    url = webcastGift.image?.urls?.FirstOrDefault()
                                });
                        }
                        // Version is 1 for any parsed response, even when the gifts array is
                        // empty.
                        return new GiftsContainer() { gifts = list, version = 1 };
                    }
                    else
                        return EmptyGiftsContainer;
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"tiktokGiftClient GetGifts error: {e}");
                return EmptyGiftsContainer;
            }
        }
    }
}
