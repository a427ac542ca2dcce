/*
 * Sends usage metrics as bodiless POST requests to the backend's /api/app/metric/<name> endpoint,
 * with every value in the query string. Each public sender builds its parameters, and most return
 * early when custom metrics are off. The request then runs on a background task, so callers
 * neither wait nor see errors. A request identifies the machine by a pcid value alone or uses the
 * user's GUID as authorization: the auth senders let SendMetricAutoDetect choose, and the mod and
 * integration senders use the GUID path. Two static flags make each first-event metric fire at
 * most once per process run.
 */
using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Utility;

namespace InteractiveGameClientWPF.Service.SMM
{
    static class ServiceSMM
    {
        /// <summary>
        /// Read once in the static constructor, so later changes to those settings do not reach
        /// this class for the life of the process.
        /// </summary>
        private static readonly bool useMetric;
        private static readonly string metricId;
        /// <summary>
        /// Set on the first free or paid event and never reset, which makes those two metrics
        /// one-shot.
        /// </summary>
        private static bool isFreeEventGot;
        private static bool isPaymentEventGot;

        static ServiceSMM()
        {
            useMetric = AppContentSettings.UseCustomMetrics;
            metricId = AppContentSettings.CustomMetricData;
        }

        private static string GetGUID()
        {
            return AppSettingsProvider.GetInstance().CommonSettings?.GUID;
        }

        /// <summary>
        /// A null id or any exception yields an empty pcid value instead of failing the metric.
        /// </summary>
        private static string GetUniquePCID()
        {
            try
            {
                return EncryptHelper.GetPCID() ?? "";
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GetGUID type m, error: {e}");
                return "";
            }
        }

        /// <summary>
        /// Adds pcid and metric_id to the caller's collection, then posts without authorization.
        /// The collection comes from HttpUtility.ParseQueryString, so its ToString renders
        /// URL-encoded key=value pairs joined by &amp;. The task is not awaited; it is handed to
        /// FireAndForgetSafeAsync with the console logger.
        /// </summary>
        private static void SendMetricWithUniquePCID(string url, NameValueCollection queryParams)
        {
            queryParams.Add("pcid", GetUniquePCID());
            queryParams.Add("metric_id", metricId);
            Task.Run(async () =>
            {
                using (var client = HerokuHelper.GetHttpClient())
                {
                    string finalURL = null;
                    finalURL = $"{url}?{queryParams}";
                    using (HttpResponseMessage r = await client.PostAsync(finalURL, null))
                    {
                        HelperLog.LogDebugWithConsole($"SendMetricWithUniquePCID {finalURL} response status: {r.StatusCode}");
                    }
                }
            }).FireAndForgetSafeAsync(HelperLog.LogWithConsole);
        }

        /// <summary>
        /// Adds only metric_id, not pcid, and authenticates the client with the GUID read when the
        /// background task runs.
        /// </summary>
        private static void SendMetricWithGUID(string url, NameValueCollection queryParams)
        {
            queryParams.Add("metric_id", metricId);
            Task.Run(async () =>
            {
                using (var client = HerokuHelper.GetHttpClientWithAuth(GetGUID()))
                {
                    string finalURL = null;
                    finalURL = $"{url}?{queryParams}";
                    using (HttpResponseMessage r = await client.PostAsync(finalURL, null))
                    {
                        HelperLog.LogDebugWithConsole($"SendMetricWithGUID {finalURL} response status: {r.StatusCode}");
                    }
                }
            }).FireAndForgetSafeAsync(HelperLog.LogWithConsole);
        }

        /// <summary>
        /// Without a GUID the request is anonymous with pcid. With a GUID, pcid is added before the
        /// GUID path, so both branches carry it. For example, SendAuthStarted("x") with a GUID
        /// sends the query platform_id=x&amp;pcid=...&amp;metric_id=... with GUID auth.
        /// </summary>
        private static void SendMetricAutoDetect(string url, NameValueCollection queryParams)
        {
            if (string.IsNullOrEmpty(GetGUID()))
            {
                SendMetricWithUniquePCID(url, queryParams);
            }
            else
            {
                queryParams.Add("pcid", GetUniquePCID());
                SendMetricWithGUID(url, queryParams);
            }
        }

        private static string GetMetricURL(string metricName)
        {
            return HerokuHelper.BaseUrl + "/api/app/metric/" + metricName;
        }

        /// <summary>
        /// lang must not be null, since it is lowercased without a null check; the app version is
        /// read at the moment the metric is sent.
        /// </summary>
        public static void SendAppLaunched(string lang)
        {
            if (!useMetric)
            {
                return;
            }
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("lang", lang.ToLowerInvariant());
            queryParams.Add("app_version", AppSettingsProvider.GetInstance().AppVersion.Version);
            SendMetricAutoDetect(GetMetricURL("app_launched"), queryParams);
        }

        /// <summary>
        /// The four auth senders differ only in metric name: each sends platform_id through
        /// SendMetricAutoDetect when metrics are on.
        /// </summary>
        public static void SendAuthStarted(string platformId)
        {
            if (!useMetric)
            {
                return;
            }
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("platform_id", platformId);
            SendMetricAutoDetect(GetMetricURL("auth_started"), queryParams);
        }

        public static void SendAuthFailed(string platformId)
        {
            if (!useMetric)
            {
                return;
            }
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("platform_id", platformId);
            SendMetricAutoDetect(GetMetricURL("auth_failed"), queryParams);
        }

        public static void SendAuthCompleted(string platformId)
        {
            if (!useMetric)
            {
                return;
            }
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("platform_id", platformId);
            SendMetricAutoDetect(GetMetricURL("auth_completed"), queryParams);
        }

        public static void SendAuthCanceled(string platformId)
        {
            if (!useMetric)
            {
                return;
            }
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("platform_id", platformId);
            SendMetricAutoDetect(GetMetricURL("auth_canceled"), queryParams);
        }

        /// <summary>
        /// This sender has no useMetric check, so it posts whenever it is called, and it uses the
        /// GUID path with no pcid.
        /// </summary>
        public static void SendTryInstallMod(GameNames gameId, string modVersion = "")
        {
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("game_id", gameId.ToString());
            // A null modVersion stays null rather than throwing, and an omitted one is an empty
            // string.
            queryParams.Add("mod_version", modVersion?.ToLowerInvariant());
            SendMetricWithGUID(GetMetricURL("try_install_mod"), queryParams);
        }

        public static void SendModInstalled(GameNames gameId, string modVersion = "")
        {
            if (!useMetric)
            {
                return;
            }
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("game_id", gameId.ToString());
            queryParams.Add("mod_version", modVersion?.ToLowerInvariant());
            SendMetricWithGUID(GetMetricURL("mod_installed"), queryParams);
        }

        public static void SendTryUninstallMod(GameNames gameId, string modVersion = "")
        {
            if (!useMetric)
            {
                return;
            }
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("game_id", gameId.ToString());
            queryParams.Add("mod_version", modVersion?.ToLowerInvariant());
            SendMetricWithGUID(GetMetricURL("try_uninstall_mod"), queryParams);
        }

        public static void SendModUninstalled(GameNames gameId, string modVersion = "")
        {
            if (!useMetric)
            {
                return;
            }
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("game_id", gameId.ToString());
            queryParams.Add("mod_version", modVersion?.ToLowerInvariant());
            SendMetricWithGUID(GetMetricURL("mod_uninstalled"), queryParams);
        }

        /// <summary>
        /// info is sent as given, without lowercasing.
        /// </summary>
        public static void SendTryStartIntegration(GameNames gameId, string info)
        {
            if (!useMetric)
            {
                return;
            }
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("game_id", gameId.ToString());
            queryParams.Add("info", info);
            SendMetricWithGUID(GetMetricURL("try_start_integration"), queryParams);
        }

        public static void SendIntegrationStarted(GameNames gameId, string modVersion = "")
        {
            if (!useMetric)
            {
                return;
            }
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("game_id", gameId.ToString());
            queryParams.Add("mod_version", modVersion?.ToLowerInvariant());
            SendMetricWithGUID(GetMetricURL("integration_started"), queryParams);
        }

        public static void SendTryStopIntegration(GameNames gameId, string modVersion = "")
        {
            if (!useMetric)
            {
                return;
            }
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("game_id", gameId.ToString());
            queryParams.Add("mod_version", modVersion?.ToLowerInvariant());
            SendMetricWithGUID(GetMetricURL("try_stop_integration"), queryParams);
        }

        /// <summary>
        /// The flag is set before the request is built, so even a failed send uses up the single
        /// first-payment metric, and later calls return early.
        /// </summary>
        public static void SendFirstPaymentEventGot(GameNames gameId, string modVersion, string eventId, int cost, string currency)
        {
            if (!useMetric)
            {
                return;
            }
            
            if (isPaymentEventGot)
            {
                return;
            }

            isPaymentEventGot = true;
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("game_id", gameId.ToString());
            queryParams.Add("mod_version", modVersion?.ToLowerInvariant());
            queryParams.Add("event_id", eventId);
            queryParams.Add("cost", cost.ToString());
            queryParams.Add("currency", currency);
            SendMetricWithGUID(GetMetricURL("first_payment_event"), queryParams);
        }

        /// <summary>
        /// Mirrors the payment metric without the cost, and is guarded by its own flag so the first
        /// free and first paid events are reported independently.
        /// </summary>
        public static void SendFirstFreeEventGot(GameNames gameId, string modVersion, string eventId, string currency)
        {
            if (!useMetric)
            {
                return;
            }
            
            if (isFreeEventGot)
            {
                return;
            }

            isFreeEventGot = true;
            
            var queryParams = HttpUtility.ParseQueryString("");
            queryParams.Add("game_id", gameId.ToString());
            queryParams.Add("mod_version", modVersion?.ToLowerInvariant());
            queryParams.Add("event_id", eventId);
            // Unlike in the payment metric, the currency here is lowercased, and a null currency
            // stays null.
            queryParams.Add("currency", currency?.ToLowerInvariant());
            SendMetricWithGUID(GetMetricURL("first_free_event"), queryParams);
        }
    }
}
