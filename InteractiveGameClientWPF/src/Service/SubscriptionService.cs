/*
 * Asks the backend for the user's subscription status, payment URL and account email, and keeps a
 * cached status that drives OnSubChanged events. IsSubscribed either updates the cache silently
 * or, with fireEventOnChange, fires an event only when the value differs. Any failure counts as
 * not subscribed. StartCheckingSubStatusTask runs a background poll that fires the event once at
 * the start and again on the first change, then stops. A later start or ForceNoSubStatus cancels
 * the earlier poll through the shared CancellationTokenSource.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using static HelperIO.HelperLog;
using static HelperIO.HerokuHelper;


namespace InteractiveGameClientWPF.Service
{
    public class SubscriptionService
    {
        /// <summary>
        /// Poll interval for the first 151 checks; CHECK_LONG_PERIOD_IN_MS is used after
        /// ATTEMPTS_BEFORE_LONG_PERIOD is passed.
        /// </summary>
        const int CHECK_PERIOD_IN_MS = 2000;
        const int CHECK_LONG_PERIOD_IN_MS = 20000;
        const int ATTEMPTS_BEFORE_LONG_PERIOD = 150;
        private readonly object checkTaskLocker = new object();
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Last known status. It is compared against in FireSubChangedIfCacheNotEqual.
        /// </summary>
        public bool IsSubCachedValue { get; set; }


        /// <summary>
        /// Success returns the server's isSub. A non-success status, an exception or a null
        /// deserialization all give false. Every path updates the cache, either directly or through
        /// the change check.
        /// </summary>
        public async Task<bool> IsSubscribed(string guid, bool suppressLog = false,  bool fireEventOnChange = false)
        {
            try
            {
                using (HttpClient client = GetHttpClientWithAuth(guid))
                {
                    string url = BaseUrl + "/api/subscriptions/status?subs_platform=xsolla";
                    using (HttpResponseMessage response = await client.GetAsync(url))
                    {
                        if (!suppressLog)
                        {
                            LogWithConsole($"SubscriptionService->IsSubscribed {url} response status: {response.StatusCode}");
                        }
                        string body = await response.Content.ReadAsStringAsync();
                        // Bodies are logged only when shorter than 200 characters, which keeps
                        // large error pages out of the log.
                        if (!(body is null) && body.Length < 200 && !suppressLog)
                        {
                            LogWithConsole($"SubscriptionService->IsSubscribed body: {body}");
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            bool isSub = JsonConvert.DeserializeObject<Subscription.Data.NetDataSubStatus>(body)?.isSub ?? false;
                            if (fireEventOnChange)
                            {
                                FireSubChangedIfCacheNotEqual(isSub);
                            }
                            else
                            {
                                IsSubCachedValue = isSub;
                            }
                            return isSub;
                        }
                        else
                        {
                            if (fireEventOnChange)
                            {
                                FireSubChangedIfCacheNotEqual(false);
                            }
                            else
                            {
                                IsSubCachedValue = false;
                            }
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWithConsole($"SubscriptionService->IsUserSubscribed error: {ex}");
                if (fireEventOnChange)
                {
                    FireSubChangedIfCacheNotEqual(false);
                }
                else
                {
                    IsSubCachedValue = false;
                }
                return false;
            }
        }

        /// <summary>
        /// Fires only on a real change. For example, a cache of true and an input of false sets the
        /// cache to false and fires once; calling again with false does nothing.
        /// </summary>
        private void FireSubChangedIfCacheNotEqual(bool isSub)
        {
            if (IsSubCachedValue != isSub)
            {
                IsSubCachedValue = isSub;
                FireOnSubChangedEvent(isSub);
            }
        }

        /// <summary>
        /// Cancels any running poll first, then fires false only if the cache was true.
        /// </summary>
        public void ForceNoSubStatus()
        {
            StopExistTask();
            FireSubChangedIfCacheNotEqual(false);
        }

        /// <summary>
        /// Returns an empty string on a non-success status. Unlike IsSubscribed, network exceptions
        /// are not caught here and reach the caller.
        /// </summary>
        public async Task<string> GetPaymentURL(string guid)
        {
            using (HttpClient client = GetHttpClientWithAuth(guid))
            {
                string url = BaseUrl + "/api/subscriptions/payment_url?subs_platform=xsolla";
                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    LogWithConsole($"SubscriptionService->GetPaymentURL {url} response status: {response.StatusCode}");
                    string body = await response.Content.ReadAsStringAsync();
                    if (!(body is null) && body.Length < 200)
                    {
                        LogWithConsole($"SubscriptionService->GetPaymentURL body: {body}");
                    }

                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<Subscription.Data.NetDataPaymentURL>(body)?.url ?? "";
                    }
                    else
                    {
                        return "";
                    }
                }
            }
        }

        /// <summary>
        /// Static. The body is logged in full, and an empty string means no email or an error
        /// status.
        /// </summary>
        public static async Task<string> GetUserXsollaEmail(string guid)
        {
            using (HttpClient client = GetHttpClientWithAuth(guid))
            {
                string url = BaseUrl + "/api/subscriptions/email?subs_platform=xsolla";
                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    LogWithConsole($"SubscriptionService->GetUserXsollaEmail {url} response status: {response.StatusCode}");
                    string body = await response.Content.ReadAsStringAsync();
                    LogWithConsole($"SubscriptionService->GetUserXsollaEmail body: {body}");

                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<Subscription.Data.NetDataEmail>(body)?.email ?? "";
                    }
                    else
                    {
                        return "";
                    }
                }
            }
        }

        /// <summary>
        /// An empty email gives an empty string, so callers can use "" as "no management page".
        /// </summary>
        public async Task<string> GetManagementURL(string guid)
        {
            string email = await GetUserXsollaEmail(guid);
            if (string.IsNullOrEmpty(email))
            {
                return "";
            }

            return $"https://wallet.xsolla.com/auth?email={WebUtility.UrlEncode(email)}";
        }

        /// <summary>
        /// Read fresh from settings on each access, so the poll always uses the current GUID.
        /// </summary>
        private string GUID { get { return AppSettingsProvider.GetInstance().CommonSettings.GUID; } }

        private void FireOnSubChangedEvent(bool isSub)
        {
            ServiceProvider.GetInstance().GetEventEmitterService()
                .TriggerEvent_OnSubChanged(this, isSub);
        }

        /// <summary>
        /// Setting the source to null is what makes StartCheckingSubStatusTask create a new source
        /// instead of reusing a cancelled one.
        /// </summary>
        private void StopExistTask()
        {
            try
            {
                if (tokenSource != null)
                {
                    tokenSource.Cancel();
                    tokenSource = null;
                }
            }
            catch (Exception ex)
            {
                tokenSource = null;
                Log($"SubscriptionService->StopExistTask error: {ex}");
            }
        }

        /// <summary>
        /// The lock makes cancel-and-replace atomic between concurrent starts. Timing with the
        /// default 160: attemptsCount runs 0..160, giving at most 161 checks. Delays at counts
        /// 0..150 are 2000 ms (about 302 s) and at 151..160 are 20000 ms (200 s), about 502 s in
        /// total plus request time.
        /// </summary>
        public void StartCheckingSubStatusTask(int maxAttempts = 160)
        {
            CancellationToken token;

            lock (checkTaskLocker)
            {
                StopExistTask();

                if (tokenSource == null)
                {
                    tokenSource = new CancellationTokenSource();
                }
                token = tokenSource.Token;

                Extension.TaskExtension.RunTaskFireAndForgetSafe(Task.Run(async () =>
                {
                    bool isSub = await IsSubscribed(GUID);
                    // Cancellation is checked after every await, so a replaced or forced-off poll
                    // stops before firing an event.
                    token.ThrowIfCancellationRequested();

                    LogWithConsole($"SubscriptionService: current sub status {isSub}");
                    // Fires without comparing to the cache, so listeners always get the status at
                    // startup.
                    FireOnSubChangedEvent(isSub);

                    int attemptsCount = 0;
                    while (attemptsCount <= maxAttempts)
                    {
                        token.ThrowIfCancellationRequested();
                        // Passing the token makes a cancelled poll leave the wait at once instead
                        // of sleeping up to 20 s.
                        await Task.Delay(attemptsCount > ATTEMPTS_BEFORE_LONG_PERIOD ? CHECK_LONG_PERIOD_IN_MS : CHECK_PERIOD_IN_MS, token);

                        token.ThrowIfCancellationRequested();
                        // Only every tenth check logs, at counts 0, 10, 20 and so on.
                        var suppressLog = (attemptsCount % 10) != 0;
                        // Called without fireEventOnChange, so the cache is updated silently and
                        // this loop decides on its own when to fire.
                        var newSubStatus = await IsSubscribed(GUID, suppressLog);
                        token.ThrowIfCancellationRequested();
                        attemptsCount++;

                        // The new status is compared with the status from the start of the poll.
                        // The first difference fires an event and ends the poll.
                        if (newSubStatus != isSub)
                        {
                            LogWithConsole($"SubscriptionService: sub status changed from {isSub} to {newSubStatus}");
                            FireOnSubChangedEvent(newSubStatus);
                            break;
                        }
                    }
                }, token), LogWithConsole);
            }
        }
    }
}
