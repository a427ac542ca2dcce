/*
 * Wraps a remote backend's HTTP API in static async calls. InitUrl picks one set of base URLs from
 * static flags, and each request method then builds its URL from BaseUrl, takes an HttpClient from
 * FactoryHttpClient with a 30-second timeout unless one is given, adds an AppAuthorization header
 * carrying the caller's guid where the endpoint needs it, sends a single GET, POST or DELETE, and
 * disposes both the client and the response. On success the body is logged and deserialized with
 * Newtonsoft.Json into small nested answer classes whose field becomes the result; on failure most
 * methods fall back to an empty string, false, zero or null. The methods prefixed Safe, and a few
 * others, catch every exception, while the rest let network errors and timeouts reach the caller.
 * InitUrl must run before any request because the base URLs start out null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace HelperIO
{
    public static class HerokuHelper
    {
        /// <summary>
        /// Scheme prefixes and a shared domain suffix that InitUrl concatenates with host labels;
        /// the plain test and default branches differ only in the "test-" label.
        /// </summary>
        static readonly string protocol = "https://";
        static readonly string protocolWs = "wss://";
        static readonly string topLevelDomain = ".apphost.example";

        /// <summary>
        /// Two log sinks bound once; most calls use Log, while the chatty or frequent paths (event
        /// bodies, viewer counts, empty-guid checks) go through LogDebug instead.
        /// </summary>
        static readonly Action<string> Log = HelperLog.LogWithConsole;
        static readonly Action<string> LogDebug = HelperLog.LogConsole;

        /// <summary>
        /// The four base URLs are written only by InitUrl and stay null until it runs; every
        /// request here concatenates BaseUrl with a path, so calling a request method first yields
        /// a URL without a host.
        /// </summary>
        public static string BaseUrl { get; private set; }
        public static string BaseStorageUrl { get; private set; }
        public static string BaseSessionUrl { get; private set; }
        public static string BaseSessionWsUrl { get; private set; }
        /// <summary>
        /// These two flags and CustomServerUrl are read only inside InitUrl, so changing them later
        /// has no effect until InitUrl is called again.
        /// </summary>
        public static bool UseTestServer { get; set; }
        public static bool UseAlternativeDomain { get; set; }
        /// <summary>Set: every URL points at this server (e.g. http://127.0.0.1:5000), whatever the flags.</summary>
        public static string CustomServerUrl { get; set; }

        /// <summary>
        /// Chooses the URL set by strict precedence: CustomServerUrl first, then
        /// UseAlternativeDomain, then UseTestServer, then the default hosts, so when both flags are
        /// set the alternative domain wins and the test flag is ignored.
        /// </summary>
        public static void InitUrl()
        {
            // A non-empty custom URL short-circuits both flags; null and "" both fall through to
            // the flag checks.
            if (!string.IsNullOrEmpty(CustomServerUrl))
            {
                BaseUrl = BaseStorageUrl = BaseSessionUrl = CustomServerUrl;
                // The socket URL keeps everything from the first colon and prefixes "ws", so both
                // an http and an https custom URL become plain ws with the same host and port; a
                // value without any colon makes IndexOf return -1 and Substring throw
                // ArgumentOutOfRangeException.
                BaseSessionWsUrl = "ws" + CustomServerUrl.Substring(CustomServerUrl.IndexOf(':'));
            }
            else if (UseAlternativeDomain)
            {
                BaseUrl = protocol + "app.service.example";
                BaseStorageUrl = protocol + "auth.service.example";
                BaseSessionUrl = protocol + "session.service.example";
                BaseSessionWsUrl = protocolWs + "session.service.example";
            }
            else if (UseTestServer)
            {
                BaseUrl = protocol + "test-main" + topLevelDomain;
                BaseStorageUrl = protocol + "test-storage" + topLevelDomain;
                BaseSessionUrl = protocol + "test-sessions" + topLevelDomain;
                BaseSessionWsUrl = protocolWs + "test-sessions" + topLevelDomain;
            }
            else
            {
                BaseUrl = protocol + "main" + topLevelDomain;
                BaseStorageUrl = protocol + "storage" + topLevelDomain;
                BaseSessionUrl = protocol + "sessions" + topLevelDomain;
                BaseSessionWsUrl = protocolWs + "sessions" + topLevelDomain;
            }
        }

        /// <summary>
        /// Default client for every unauthenticated call and the base for GetHttpClientWithAuth, so
        /// all authenticated requests share this 30-second limit.
        /// </summary>
        public static HttpClient GetHttpClient()
        {
            var httpClient = FactoryHttpClient.CreateHttpClient();

            // Timeout has to be set before the client sends its first request; HttpClient rejects
            // changes afterwards, which is why it is set right after creation.
            httpClient.Timeout = TimeSpan.FromSeconds(30);

            return httpClient;
        }

        /// <summary>
        /// Only PingFinishOpen uses this overload; a timeoutInSec of zero or below gives a TimeSpan
        /// that the HttpClient.Timeout setter rejects with ArgumentOutOfRangeException.
        /// </summary>
        public static HttpClient GetHttpClient(int timeoutInSec)
        {
            var httpClient = FactoryHttpClient.CreateHttpClient();
                           
            httpClient.Timeout = TimeSpan.FromSeconds(timeoutInSec);

            return httpClient;
        }

        /// <summary>
        /// The guid acts as the credential: it is sent on every request of the returned client
        /// through a custom header rather than the standard Authorization header.
        /// </summary>
        public static HttpClient GetHttpClientWithAuth(string guid)
        {
            var httpClient = GetHttpClient();
            httpClient.DefaultRequestHeaders.Add("AppAuthorization", guid);

            return httpClient;
        }

        /// <summary>
        /// Returns true only for a 2xx answer from the ping endpoint; any exception, including the
        /// 30-second timeout surfacing as TaskCanceledException, is logged and turned into false,
        /// so callers never see a throw.
        /// </summary>
        public static async Task<bool> IsServerOnline()
        {
            try
            {
                using (var httpClient = GetHttpClient())
                {
                    using (var response = await httpClient.GetAsync(BaseUrl + "/ping"))
                    {
                        Log($"HerokuHelper IsServerOnline response status: {response.StatusCode}");
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception err)
            {
                Log($"HerokuHelper IsServerOnline false. err: {err}");
                return false;
            }
        }

        /// <summary>
        /// Yields the address reported by the server, or an empty string for a non-2xx status, a
        /// missing "ip" field or any exception.
        /// </summary>
        public static async Task<string> GetClientPublicIP()
        {
            try
            {
                using (var httpClient = GetHttpClient())
                {
                    using (var response = await httpClient.GetAsync(BaseUrl + "/device_ip"))
                    {
                        Log($"HerokuHelper GetClientPublicIP response status: {response.StatusCode}");

                        if (!response.IsSuccessStatusCode)
                        {
                            return "";
                        }

                        var body = await response.Content.ReadAsStringAsync();

                        Log(body);

                        // An empty or "null" body deserializes to null, and the resulting
                        // NullReferenceException on the next line lands in the catch below, so the
                        // caller still gets an empty string.
                        var publicIPAnswer = JsonConvert.DeserializeObject<PublicIPAnswer>(body);

                        return publicIPAnswer.IP ?? "";
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"HerokuHelper GetClientPublicIP error: {ex}");
                return "";
            }
        }

        /// <summary>
        /// Always returns a CountryData with both codes filled: whatever the server omits or
        /// whatever fails is replaced by the two fallback arguments, while ip stays null in those
        /// cases.
        /// </summary>
        public static async Task<CountryData> GetClientCountry(string countryOnError = "US", string langOnError = "en")
        {
            CountryData countryData;
            try
            {
                using (var httpClient = GetHttpClient())
                {
                    using (var response = await httpClient.GetAsync(BaseUrl + "/api/app/country"))
                    {
                        Log($"HerokuHelper GetClientCountry response status: {response.StatusCode}");

                        if (!response.IsSuccessStatusCode)
                        {
                            // A default CountryData has all three fields null, which lets the
                            // fallback step below fill both codes.
                            countryData = new CountryData();
                        }
                        else
                        {
                            var body = await response.Content.ReadAsStringAsync();

                            Log(body);

                            var countryAnswer = JsonConvert.DeserializeObject<CountryAnswer>(body);

                            // If the body deserializes to null, this constructor dereferences it
                            // and throws, and the catch then substitutes the default struct as
                            // well.
                            countryData = new CountryData(countryAnswer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"HerokuHelper GetClientCountry error: {ex}");
                countryData = new CountryData();
            }

            // Worked example: a reply carrying country_code "DE" but no lang_code gives
            // countryCode "DE" and langCode "en" with the default arguments; an empty string from
            // the server counts as missing too.
            var countryCode = string.IsNullOrEmpty(countryData.countryCode) ? countryOnError : countryData.countryCode;
            var langCode = string.IsNullOrEmpty(countryData.langCode) ? langOnError : countryData.langCode;

            // CountryData is a struct held in a local, so writing the fields back here changes
            // only this copy, which is the one returned.
            countryData.countryCode = countryCode;
            countryData.langCode = langCode;

            return countryData;
        }

        /// <summary>
        /// Blank guids are rejected locally without a request; otherwise the result is the server's
        /// "exists" flag, and false for a non-2xx status or a null deserialization.
        /// </summary>
        public static async Task<bool> IsValidGUID(string guid, string appVersion)
        {
            if (string.IsNullOrWhiteSpace(guid))
            {
                LogDebug("HerokuHelper IsValidGUID false");
                return false;
            }

            // Nothing here catches exceptions, so timeouts, DNS failures and malformed JSON
            // propagate to the caller instead of becoming false.
            using (var httpClient = GetHttpClientWithAuth(guid))
            {
                // appVersion is interpolated into the query as-is, without the encoding that the
                // ParseQueryString helpers below apply, so it has to consist of URL-safe
                // characters.
                using (var response = await httpClient.GetAsync(BaseUrl + $"/check_guid?version={appVersion}"))
                {
                    Log($"HerokuHelper IsValidGUID response status: {response.StatusCode}");
                    
                    if (response.IsSuccessStatusCode)
                    {
                        var body = await response.Content.ReadAsStringAsync();

                        Log(body);

                        var validAnswer = JsonConvert.DeserializeObject<ValidAnswer>(body);

                        return validAnswer?.Exists ?? false;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Despite the parameter name being only a guid, the server decides validity from the
        /// request itself; blank guids return false without a request, and exceptions propagate.
        /// </summary>
        public static async Task<bool> IsValidIP(string guid)
        {
            if (string.IsNullOrWhiteSpace(guid))
            {
                LogDebug("HerokuHelper->IsValidIP false");
                return false;
            }

            using (var httpClient = GetHttpClientWithAuth(guid))
            {
                using (var response = await httpClient.GetAsync(BaseUrl + "/api/app/user/validate_ip"))
                {
                    // The body is read before the status check so that the failure branch can
                    // include it in the log.
                    var validAnswerBody = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        var validIPAnswer = JsonConvert.DeserializeObject<ValidIPAnswer>(validAnswerBody);
                        return validIPAnswer?.IsValid ?? false;
                    }
                    else
                    {
                        Log($"HerokuHelper->IsValidIP fail: {response.IsSuccessStatusCode}, body {validAnswerBody}");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Shared by every GetEvents call across all callers, with no locking; it only throttles
        /// the status log line.
        /// </summary>
        private static int getEventsLogCounter = 0;
        /// <summary>
        /// Returns the deserialized page on a 2xx answer and null otherwise; exceptions propagate,
        /// and an empty body also deserializes to null, so callers have to handle null in both
        /// cases.
        /// </summary>
        public static async Task<GetEventsAnswer> GetEvents(string guid, string cursor)
        {
            // A blank cursor requests the first page with no query string; any other cursor is
            // appended unencoded, so it must already be URL-safe.
            var cursorParam = string.IsNullOrWhiteSpace(cursor) ? "" : $"?cursor={cursor}";

            using (var httpClient = GetHttpClientWithAuth(guid))
            {
                using (var response = await httpClient.GetAsync(BaseUrl + $"/get_events{cursorParam}"))
                {
                    // Logs the status only once per 21 calls: calls 1 to 20 raise the counter
                    // without logging, call 21 pushes it above 20, logs and resets it to 0, and
                    // the next log happens on call 42.
                    if (++getEventsLogCounter > 20)
                    {
                        getEventsLogCounter = 0;

                        Log($"HerokuHelper GetEvents response status: {response.StatusCode}");
                    }

                    var responseBody = await response.Content.ReadAsStringAsync();

                    LogDebug("HerokuHelper GetEvents body: " + responseBody);

                    return response.IsSuccessStatusCode 
                        ? JsonConvert.DeserializeObject<GetEventsAnswer>(responseBody)
                        : null;
                }
            }
        }

        /// <summary>
        /// Unlike GetEvents, the server sends a bare JSON array here, which is wrapped into a
        /// GetEventsAnswer so both methods hand back the same type; null means a non-2xx status.
        /// </summary>
        public static async Task<GetEventsAnswer> GetCustomEvents(string guid)
        {
            using (var httpClient = GetHttpClientWithAuth(guid))
            {
                using (var response = await httpClient.GetAsync(BaseUrl + "/custom_points/get_events"))
                {
                    var responseBody = await response.Content.ReadAsStringAsync();

                    LogDebug("HerokuHelper GetCustomEvents body: " + responseBody);

                    if (response.IsSuccessStatusCode)
                    {
                        // Each username is passed through HelperLog.ConvertToValidUTF8 before it
                        // reaches callers; a "null" body leaves eventsData null and skips the
                        // loop.
                        var eventsData = JsonConvert.DeserializeObject<EventNetData[]>(responseBody);

                        if (eventsData != null)
                        {
                            foreach (var eventNetDataItem in eventsData)
                            {
                                eventNetDataItem.Username = HelperLog.ConvertToValidUTF8(eventNetDataItem.Username);
                            }
                        }

                        // A success with a null array still produces a non-null answer whose
                        // Events is null, so callers must check both levels.
                        return new GetEventsAnswer()
                        {
                            Events = eventsData
                        };
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw response body whatever the status, so a 4xx or 5xx error body is handed
        /// back exactly like a success body; no deserialization happens here.
        /// </summary>
        public static async Task<string> GetVersionsUrl()
        {
            using (var httpClient = GetHttpClient())
            {
                using (var response = await httpClient.GetAsync(BaseUrl + "/versions_v3"))
                {
                    Log($"HerokuHelper GetVersions response status: {response.StatusCode}");
                    var responseBody = await response.Content.ReadAsStringAsync();
                    Log("HerokuHelper GetVersions body: " + responseBody);
                    return responseBody ?? "";
                }
            }
        }

        /// <summary>
        /// The platformID is placed in the URL path unencoded; the result is the "id" field or an
        /// empty string for a non-2xx status or a null answer, and exceptions propagate.
        /// </summary>
        public static async Task<string> GetUserPlatformID(string guid, string platformID)
        {
            var url = BaseUrl + $"/api/app/user/{platformID}/id";
            using (var httpClient = GetHttpClientWithAuth(guid))
            {
                using (var response = await httpClient.GetAsync(url))
                {
                    Log($"HerokuHelper GetUserPlatformID {url} response status: {response.StatusCode}");
                    var responseBody = await response.Content.ReadAsStringAsync();
                    Log("HerokuHelper GetUserPlatformID body: " + responseBody);
                    if (response.IsSuccessStatusCode)
                    {
                        var platformAnswer = JsonConvert.DeserializeObject<ValidAnswerUserPlatformID>(responseBody);
                        return platformAnswer?.ID ?? "";
                    }
                    else
                    {
                        return "";
                    }
                }
            }
        }
        /// <summary>
        /// Same request shape as GetUserPlatformID on the "name" sub-path, returning the "name"
        /// field or an empty string.
        /// </summary>
        public static async Task<string> GetPlatformUsername(string guid, string platformID)
        {
            var url = BaseUrl + $"/api/app/user/{platformID}/name";
            using (var httpClient = GetHttpClientWithAuth(guid))
            {
                using (var response = await httpClient.GetAsync(url))
                {
                    Log($"HerokuHelper GetPlatformUsername {url} response status: {response.StatusCode}");
                    var responseBody = await response.Content.ReadAsStringAsync();
                    Log("HerokuHelper GetPlatformUsername body: " + responseBody);
                    if (response.IsSuccessStatusCode)
                    {
                        var platformAnswer = JsonConvert.DeserializeObject<ValidAnswerPlatformUsername>(responseBody);
                        return platformAnswer?.Name ?? "";
                    }
                    else
                    {
                        return "";
                    }
                }
            }
        }
        /// <summary>
        /// Same request shape on the "email" sub-path, returning the "email" field or an empty
        /// string.
        /// </summary>
        public static async Task<string> GetPlatformEmail(string guid, string platformID)
        {
            var url = BaseUrl + $"/api/app/user/{platformID}/email";
            using (var httpClient = GetHttpClientWithAuth(guid))
            {
                using (var response = await httpClient.GetAsync(url))
                {
                    Log($"HerokuHelper GetPlatformEmail {url} response status: {response.StatusCode}");
                    var responseBody = await response.Content.ReadAsStringAsync();
                    Log("HerokuHelper GetPlatformEmail body: " + responseBody);
                    if (response.IsSuccessStatusCode)
                    {
                        var platformAnswer = JsonConvert.DeserializeObject<ValidAnswerPlatformEmail>(responseBody);
                        return platformAnswer?.Email ?? "";
                    }
                    else
                    {
                        return "";
                    }
                }
            }
        }

        /// <summary>
        /// Sends DELETE to the same "/id" path that GetUserPlatformID reads, and reports only
        /// whether the status was 2xx; exceptions propagate.
        /// </summary>
        public static async Task<bool> CancelAuth(string guid, string platformID)
        {
            var url = BaseUrl + $"/api/app/user/{platformID}/id";
            using (var httpClient = GetHttpClientWithAuth(guid))
            {
                using (var response = await httpClient.DeleteAsync(url))
                {
                    Log($"HerokuHelper CancelAuth {url} response status: {response.StatusCode}");
                    var responseBody = await response.Content.ReadAsStringAsync();
                    Log("HerokuHelper CancelAuth body: " + responseBody);

                    return response.IsSuccessStatusCode;
                }
            }
        }

        /// <summary>
        /// The only request sent without the auth header and with a caller-chosen timeout; its
        /// result is just logged, and failures or timeouts throw to the caller.
        /// </summary>
        public static async Task PingFinishOpen(int timeoutInSec)
        {
            using (var httpClient = GetHttpClient(timeoutInSec))
            {
                // A POST with null content sends an empty body; all data the endpoint needs has to
                // come from the request itself.
                using (var response = await httpClient.PostAsync(BaseUrl + "/app_ping", null))
                {
                    Log($"HerokuHelper ping finish open response status: {response.StatusCode}");

                    var body = await response.Content.ReadAsStringAsync();

                    Log("HerokuHelper ping finish open response body: " + body);
                }
            }
        }
        public static async Task PingFinishAuth(string guid)
        {
            using (var httpClient = GetHttpClientWithAuth(guid))
            {
                using (var response = await httpClient.PostAsync(BaseUrl + "/app_auth_ping", null))
                {
                    Log($"HerokuHelper ping finish auth response status: {response.StatusCode}");

                    var body = await response.Content.ReadAsStringAsync();

                    Log("HerokuHelper ping finish auth response body: " + body);
                }
            }
        }

        /// <summary>
        /// Wraps PingFinishAuth so that any failure is logged and swallowed; callers that need to
        /// react to an error should call PingFinishAuth directly.
        /// </summary>
        public static async Task SafePingFinishAuth(string guid)
        {
            try
            {
                await PingFinishAuth(guid);
            }
            catch (Exception ex)
            {
                Log($"HerokuHelper ping finish auth unexpected error: {ex}");
            }
        }

        /// <summary>
        /// Builds the query through HttpUtility.ParseQueryString, whose ToString URL-encodes each
        /// value; nothing here catches exceptions, so failures propagate.
        /// </summary>
        public static async Task SendAppChatSettings(string guid, string lang, bool isExtensionChatEnabled)
        {
            var query = HttpUtility.ParseQueryString(string.Empty);
            // bool.ToString yields capitalized text, so lang "en" with chat enabled produces
            // "is_chat_enabled=True&lang=en".
            query.Add("is_chat_enabled", isExtensionChatEnabled.ToString());
            query.Add("lang", lang);

            var requestUri = $"{BaseUrl}/app_configs?{query}";

            using (var httpClient = GetHttpClientWithAuth(guid))
            {
                using (var response = await httpClient.PostAsync(requestUri, null))
                {
                    Log($"HerokuHelper send app chat settings response status: {response.StatusCode}");
                }
            }
        }

        /// <summary>
        /// Reports the setting in inverted form, because the endpoint stores whether installing is
        /// disabled rather than wanted; exceptions propagate.
        /// </summary>
        public static async Task SendAppNeedAutoInstallExtSettings(string guid, bool needAutoInstall)
        {
            var query = HttpUtility.ParseQueryString(string.Empty);
            // Worked example: needAutoInstall true sends value=False, and false sends value=True.
            query.Add("value", (!needAutoInstall).ToString());

            var requestUri = $"{BaseUrl}/app_configs/is_disabled_install_ext?{query}";

			using (var httpClient = GetHttpClientWithAuth(guid))
            {
                using (var response = await httpClient.PostAsync(requestUri, null))
                {
                    Log($"HerokuHelper send app is disabled install ext response status: {response.StatusCode}");
                }
            }
        }

        /// <summary>
        /// Returns the raw response body on a 2xx status and an empty string otherwise or on any
        /// exception, so an empty result cannot tell a failure apart from an empty success body.
        /// </summary>
        public static async Task<string> SafeSetSessionState(string guid, string sessionState)
        {
            try
            {
                var query = HttpUtility.ParseQueryString(string.Empty);
                query.Add("state", sessionState);

                var requestUri = $"{BaseUrl}/api/app/session?{query}";

                using (var httpClient = GetHttpClientWithAuth(guid))
                {
                    using (var response = await httpClient.PostAsync(requestUri, null))
                    {
                        Log($"HerokuHelper set session state response status: {response.StatusCode}");

                        var body = await response.Content.ReadAsStringAsync();

                        Log("HerokuHelper set session response body: " + body);

                        return response.IsSuccessStatusCode ? body : "";
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"HerokuHelper set session state unexpected error: {ex}");
                return "";
            }
        }

        /// <summary>
        /// Looks up the clip URL for one transaction id, which is URL-encoded into the query; an
        /// empty string stands for a non-2xx status or any exception.
        /// </summary>
        public static async Task<string> SafeGetTransactionURL(string guid, string transactionID)
        {
            try
            {
                var query = HttpUtility.ParseQueryString(string.Empty);
                query.Add("transaction_id", transactionID);

                var url = $"{BaseUrl}/api/app/event/clip?{query}";

                using (var httpClient = GetHttpClientWithAuth(guid))
                {
                    using (var response = await httpClient.GetAsync(url))
                    {
                        Log($"HerokuHelper GetTransactionURL {url} response status: {response.StatusCode}");

                        var body = await response.Content.ReadAsStringAsync();

                        Log("HerokuHelper GetTransactionURL body: " + body);

                        if (response.IsSuccessStatusCode)
                        {
                            var eventURLAnswer = JsonConvert.DeserializeObject<ValidAnswerEventURL>(body);
                            // A missing "clip_url" field keeps the "" initializer of
                            // ValidAnswerEventURL; a null deserialization throws here and is
                            // caught below, also giving "".
                            return eventURLAnswer.URL;
                        }
                        else
                        {
                            return "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"HerokuHelper get event record url for {transactionID} unexpected error: {ex}");
                return "";
            }
        }

        /// <summary>
        /// Returns the viewer count, with 0 standing for a non-2xx status, a cancellation, a
        /// timeout or any other error, so 0 cannot be told apart from a real count of zero.
        /// </summary>
        public static async Task<int> SafeStreamViwersAmount(string guid, CancellationToken token)
        {
            try
            {
                var url = $"{BaseUrl}/api/app/twitch/streamer/viewer/amount";

                using (var httpClient = GetHttpClientWithAuth(guid))
                {
                    // The token cancels only the request itself; reading the body below is not
                    // tied to it.
                    using (var response = await httpClient.GetAsync(url, token))
                    {
                        // Uses LogDebug throughout, including for errors, unlike most methods
                        // here.
                        LogDebug($"HerokuHelper StreamViwersAmount {url} response status: {response.StatusCode}");

                        var body = await response.Content.ReadAsStringAsync();

                        LogDebug("HerokuHelper StreamViwersAmount body: " + body);

                        if (response.IsSuccessStatusCode)
                        {
                            var streamViwersAmountAnswer = JsonConvert.DeserializeObject<ValidAnswerStreamViewersAmount>(body);
                            return streamViwersAmountAnswer.Amount;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception ex)
            {
                LogDebug($"HerokuHelper get viewers amount unexpected error: {ex}");
            }

            // Reached only after one of the catches, since both paths inside the try return
            // directly; TaskCanceledException from cancellation or timeout is dropped without any
            // log.
            return 0;
        }

        /// <summary>
        /// Fetches a token for the caller's guid, returning an empty string for a non-2xx status or
        /// any exception, including a null deserialization of the body.
        /// </summary>
        public static async Task<string> SafeGetTwitchToken(string guid)
        {
            try
            {
                var url = $"{BaseUrl}/api/app/twitch/streamer/token";

                using (var httpClient = GetHttpClientWithAuth(guid))
                {
                    using (var response = await httpClient.GetAsync(url))
                    {
                        Console.WriteLine($"HerokuHelper GetToken {url} response status: {response.StatusCode}");

                        var body = await response.Content.ReadAsStringAsync();

                        // Writes to Console directly and logs only the body length, so the token
                        // text itself is never written out, unlike the other methods that log
                        // whole bodies.
                        Console.WriteLine("HerokuHelper GetToken body length: " + (body?.Length ?? 0));

                        if (response.IsSuccessStatusCode)
                        {
                            var getTokenAnswer = JsonConvert.DeserializeObject<ValidAnswerGetToken>(body);
                            return getTokenAnswer.Token;
                        }
                        else
                        {
                            return "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"HerokuHelper GetToken unexpected error: {ex}");
                return "";
            }
        }

        /// <summary>
        /// Wraps the reward ids under the single key "reward_id_list" and leaves the serialization
        /// and content type to FactoryHttpClient.GenerateStringContent; subscribe and unsubscribe
        /// share it, so both send the same body shape.
        /// </summary>
        private static StringContent GenerateSubPointEventsContent(ICollection<string> rewardIdList)
        {
            var subPointEventsRequest = new Dictionary<string, ICollection<string>>
            {
                { "reward_id_list", rewardIdList }
            };

            return FactoryHttpClient.GenerateStringContent(subPointEventsRequest);
        }

        /// <summary>
        /// A null or empty list returns at once without any request; all errors are logged and
        /// swallowed, and the outcome reaches the caller only through the log.
        /// </summary>
        public static async Task SafeSubToPointEvents(string guid, ICollection<string> rewardIdList)
        {
            try
            {
                // The check sits inside the try, so it also covers rewardIdList itself, though a
                // Count on a non-null collection would not normally throw.
                if (rewardIdList == null || rewardIdList.Count == 0) { return; }

                var subPointEvents = GenerateSubPointEventsContent(rewardIdList);
                var requestUri = $"{BaseUrl}/api/app/twitch/streamer/channel_points_eventsub";

                using (var httpClient = GetHttpClientWithAuth(guid))
                {
                    using (var response = await httpClient.PostAsync(requestUri, subPointEvents))
                    {
                        Log($"HerokuHelper sub from point events state response status: {response.StatusCode}");

                        var body = await response.Content.ReadAsStringAsync();

                        Log("HerokuHelper sub from point events response body: " + body);
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"HerokuHelper sub from point events unexpected error: {ex}");
            }
        }

        public static async Task SafeUnsubFromPointEvents(string guid, ICollection<string> rewardIdList)
        {
            try
            {
                if (rewardIdList == null || rewardIdList.Count == 0) { return; }

                var requestUri = $"{BaseUrl}/api/app/twitch/streamer/channel_points_eventsub";
                var subPointEvents = GenerateSubPointEventsContent(rewardIdList);

                using (var httpClient = GetHttpClientWithAuth(guid))
                {
                    // Unsubscribing targets the same URL as subscribing and sends the same body,
                    // only through DeleteAsyncWithContent, since HttpClient.DeleteAsync itself
                    // takes no content.
                    using (var response = await httpClient.DeleteAsyncWithContent(requestUri, subPointEvents))
                    {
                        Log($"HerokuHelper unsub from point events state response status: {response.StatusCode}");

                        var body = await response.Content.ReadAsStringAsync();

                        Log("HerokuHelper unsub from point events response body: " + body);
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"HerokuHelper unsub from point events unexpected error: {ex}");
            }
        }

        /// <summary>
        /// Worked example: message "x", type "y" and count 3 produce the query
        /// "message=x&amp;message_type=y&amp;count=3", each value URL-encoded; every exception is
        /// logged and swallowed.
        /// </summary>
        public static async Task SendAppStatistics(string guid, string message, string messageType, int count)
        {
            try
            {
                var query = HttpUtility.ParseQueryString(string.Empty);
                query.Add("message", message);
                query.Add("message_type", messageType);
                query.Add("count", count.ToString());

                var requestUri = $"{BaseUrl}/api/app/statistics/common?{query}";

                using (var httpClient = GetHttpClientWithAuth(guid))
                {
                    using (var response = await httpClient.PostAsync(requestUri, null))
                    {
                        // Only 200 counts as success here, so another 2xx status such as 204 is
                        // still logged as unexpected.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            Log($"HerokuHelper send app metrics unexpected response status: {response.StatusCode}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"HerokuHelper->SendAppStatistics error: {ex}");
            }
        }

        /// <summary>
        /// Plain field holder that lets callers pass the three statistics values as one object to
        /// the overload below.
        /// </summary>
        public class AppStatistics
        {
            public string message;
            public string messageType;
            public int count;
        }

        /// <summary>
        /// A null stats argument throws NullReferenceException here, before the inner method's try
        /// block is entered, so that one error does reach the caller.
        /// </summary>
        public static async Task SendAppStatistics(string guid, AppStatistics stats)
        {
            await SendAppStatistics(guid, stats.message, stats.messageType, stats.count);
        }

        /// <summary>
        /// Returns true only when the POST comes back with exactly 200; any other status, including
        /// other 2xx codes, and any exception give false.
        /// </summary>
        public static async Task<bool> SendDonAlertToken(string guid, string token)
        {
            try
            {
                var requestUri = $"{BaseUrl}/api/app/don_token";
                // The token is handed to FactoryHttpClient.GenerateStringContent, which decides
                // how it is serialized and sent as the request body.
                var requestBody = FactoryHttpClient.GenerateStringContent(token);

                using (var httpClient = GetHttpClientWithAuth(guid))
                {
                    using (var response = await httpClient.PostAsync(requestUri, requestBody))
                    {
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            Log($"HerokuHelper->SendDonAlertToken unexpected response status: {response.StatusCode}");

                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"HerokuHelper->SendDonAlertToken error: {ex}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Answer classes below use private setters; Newtonsoft.Json still fills them because each
        /// property carries a JsonProperty attribute, which makes non-public setters usable during
        /// deserialization.
        /// </summary>
        private class PublicIPAnswer
        {
            [JsonProperty(PropertyName = "status")] 
            public string Status { get; private set; }

            [JsonProperty(PropertyName = "ip")] 
            public string IP { get; private set; }
        }

        /// <summary>
        /// Public, unlike the other answer classes, because the public CountryData constructor
        /// takes it as a parameter and C# requires that parameter type to be at least as
        /// accessible.
        /// </summary>
        public class CountryAnswer
        {
            [JsonProperty(PropertyName = "status")]
            public string Status { get; private set; }
        
            [JsonProperty(PropertyName = "country_code")]
            public string CountryCode { get; private set; }
        
            [JsonProperty(PropertyName = "lang_code")]
            public string LangCode { get; private set; }
        
            [JsonProperty(PropertyName = "ip")]
            public string IP { get; private set; }
        }

        /// <summary>
        /// A value type: its default has all three fields null, which GetClientCountry relies on to
        /// detect missing data and apply its fallbacks.
        /// </summary>
        public struct CountryData
        {
            public string countryCode;
            public string langCode;
            public string ip;

            /// <summary>
            /// Copies the answer field by field; a null httpAnswer throws NullReferenceException
            /// here.
            /// </summary>
            public CountryData(CountryAnswer httpAnswer)
            {
                countryCode = httpAnswer.CountryCode;
                langCode = httpAnswer.LangCode;
                ip = httpAnswer.IP;
            }
        }

        /// <summary>
        /// A missing "exists" field leaves the default false, so an unexpected reply shape reads as
        /// "not valid".
        /// </summary>
        private class ValidAnswer
        {
            [JsonProperty(PropertyName = "exists")]
            public bool Exists { get; private set; }
        }

        /// <summary>
        /// As with ValidAnswer, a missing "is_valid" field defaults to false.
        /// </summary>
        private class ValidIPAnswer
        {
            [JsonProperty(PropertyName = "is_valid")]
            public bool IsValid { get; private set; }
        }

        private class ValidAnswerUserPlatformID
        {
            [JsonProperty(PropertyName = "id")]
            public string ID { get; private set; }
        }

        private class ValidAnswerPlatformUsername
        {
            [JsonProperty(PropertyName = "name")]
            public string Name { get; private set; }
        }

        private class ValidAnswerPlatformEmail
        {
            [JsonProperty(PropertyName = "email")]
            public string Email { get; private set; }
        }

        private class ValidAnswerEventURL
        {
            /// <summary>
            /// Initialized to "" so that a reply without "clip_url" yields an empty string rather
            /// than null.
            /// </summary>
            [JsonProperty(PropertyName = "clip_url")]
            public string URL { get; set; } = "";
        }

        private class ValidAnswerStreamViewersAmount
        {
            /// <summary>
            /// A missing "viewer_amount" field deserializes as 0, the same value used for failures.
            /// </summary>
            [JsonProperty(PropertyName = "viewer_amount")]
            public int Amount { get; set; }
        }

        private class ValidAnswerGetToken
        {
            /// <summary>
            /// Defaults to "" so that a reply without a "token" field gives the same empty result
            /// as a failed request.
            /// </summary>
            [JsonProperty(PropertyName = "token")]
            public string Token { get; set; } = "";

            [JsonProperty(PropertyName = "status")]
            public string Status { get; set; } = "";
        }
    }
}
