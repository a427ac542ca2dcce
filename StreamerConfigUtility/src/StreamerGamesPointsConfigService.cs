/*
 * Sends reward event settings, keyed by reward id, to the channel_points endpoint, either one
 * reward at a time or as a whole config. A local IPointsServerConfig changes only after the server
 * answers with a success status. Requests go through a client from
 * HerokuHelper.GetHttpClientWithAuth(guid), and failures map status codes to the same four
 * exception types as StreamerGamesConfigService.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using StreamerConfigUtility.Interfaces;
using HelperIO;
using StreamerConfigUtility.Models;
using StreamerConfigUtility.Data;

namespace StreamerConfigUtility
{
    public class StreamerGamesPointsConfigService : IStreamerPointsConfigService
    {
        private string BaseURL => HerokuHelper.BaseUrl + "/api3/streamer_config/config/channel_points";

        /// <summary>
        /// Starts as an empty PointsServerConfig and is replaced or updated only in the success
        /// branches below.
        /// </summary>
        private IPointsServerConfig config = new PointsServerConfig();

        /// <exception cref="ServerNotFoundException"></exception>
        /// <exception cref="ServerAuthException"></exception>
        /// <exception cref="ServerUnvailableException"></exception>
        /// <exception cref="UnexpectedException"></exception>
        public async Task ServerSetEvent(string guid, string rewardID, ServerPointsEventData eventData)
        {
            // The event goes in the body, as each reward's entry does in ServerSetConfig.
            StringContent content = new StringContent(JsonConvert.SerializeObject(eventData));
            var query = HttpUtility.ParseQueryString(string.Empty);
            query.Add("reward_id", rewardID);
            using (var client = HerokuHelper.GetHttpClientWithAuth(guid))
            {
                using (HttpResponseMessage resp = await client.PostAsync($"{BaseURL}/event?{query}", content))
                {
                    if (resp.IsSuccessStatusCode)
                    {
                        // The cache is updated only after the server accepts the event, so a
                        // failed request leaves it unchanged. A null eventData is sent as JSON
                        // null but cached as a new default entry.
                        config.UpdateEventByRewardID(rewardID, eventData);
                        return;
                    }
                    else
                    {
                        // The guid is cut to its part after ten characters, as in the other
                        // failure messages.
                        string info = $"{guid?.Substring(10)} reward {rewardID}";
                        string debugInfo = $"ServerSetEvent error: status {resp.StatusCode}, info {info}";
                        throw resp.StatusCode switch
                        {
                            HttpStatusCode.NotFound => new ServerNotFoundException(debugInfo),
                            HttpStatusCode.Unauthorized => new ServerAuthException(debugInfo),
                            HttpStatusCode.ServiceUnavailable => new ServerUnvailableException(debugInfo),
                            _ => new UnexpectedException(debugInfo)
                        };
                    }
                }
            }
        }

        /// <exception cref="ServerNotFoundException"></exception>
        /// <exception cref="ServerAuthException"></exception>
        /// <exception cref="ServerUnvailableException"></exception>
        /// <exception cref="UnexpectedException"></exception>
        public async Task ServerSetConfig(string guid, IPointsServerConfig serverConfig)
        {
            using (var client = HerokuHelper.GetHttpClientWithAuth(guid))
            {
                // A null serverConfig sends an empty body; StringContent posts it as text/plain in
                // UTF-8.
                var content = new StringContent(serverConfig?.ConfigToJsonString() ?? string.Empty);

                // The whole config is posted to BaseURL itself, not to a sub-path.
                using (HttpResponseMessage resp = await client.PostAsync($"{BaseURL}", content))
                {
                    if (resp.IsSuccessStatusCode)
                    {
                        // The cache takes the result of serverConfig's DeepClone rather than the
                        // caller's instance.
                        config = serverConfig.DeepClone();
                        return;
                    }
                    else
                    {
                        // The failure message serializes the config again and includes all of its
                        // JSON.
                        string str = $"{guid?.Substring(10)} data {serverConfig.ConfigToJsonString()}";
                        string debugInfo = $"ServerSetConfig error: status {resp.StatusCode}, info {str}";
                        throw resp.StatusCode switch
                        {
                            HttpStatusCode.NotFound => new ServerNotFoundException(debugInfo),
                            HttpStatusCode.Unauthorized => new ServerAuthException(debugInfo),
                            HttpStatusCode.ServiceUnavailable => new ServerUnvailableException(debugInfo),
                            _ => new UnexpectedException(debugInfo),
                        };
                    }
                }
            }
        }
    }
}
