/*
 * Sends a streamer's selected game and game cost settings to a server under BaseURL. Each method
 * builds a URL-encoded query, posts through a client from
 * HerokuHelper.GetHttpClientWithAuth(guid), and disposes the client and the response when done.
 * Success returns nothing. A failure status becomes ServerNotFoundException for 404,
 * ServerAuthException for 401, ServerUnvailableException for 503 and UnexpectedException for
 * anything else, each with a message that carries the guid from its eleventh character on.
 */
using HelperIO;
using StreamerConfigUtility.Data;
using StreamerConfigUtility.Interfaces;
using StreamerConfigUtility.Models;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace StreamerConfigUtility
{
    public class StreamerGamesConfigService : IStreamerGamesConfigService
    {
        /// <summary>
        /// Evaluated on each access, so it follows the current HerokuHelper.BaseUrl.
        /// </summary>
        private string BaseURL => HerokuHelper.BaseUrl + "/api3/streamer_config";

        /// <exception cref="ServerNotFoundException"></exception>
        /// <exception cref="ServerAuthException"></exception>
        /// <exception cref="ServerUnvailableException"></exception>
        /// <exception cref="UnexpectedException"></exception>
        public async Task SetSelectedGame(string guid, string game)
        {
            // The request carries no body; the game travels only in the query.
            StringContent emptyContent = new StringContent(string.Empty);
            // ParseQueryString on an empty string gives an empty collection whose ToString
            // URL-encodes, so a game named My Game becomes game=My+Game.
            var query = HttpUtility.ParseQueryString(string.Empty);
            query.Add("game", game);
            using (var client = HerokuHelper.GetHttpClientWithAuth(guid))
            {
                using (HttpResponseMessage resp = await client.PostAsync($"{BaseURL}/selected_game?{query}", emptyContent))
                {
                    if (resp.IsSuccessStatusCode)
                    {
                        return;
                    }
                    else
                    {
                        // guid?.Substring(10) keeps only the part after the first ten characters,
                        // and a null guid prints as nothing.
                        string info = $"SetSelectedGame error: status {resp.StatusCode}, info {guid?.Substring(10)} game {game}";
                        // The switch picks the exception type from the status; for example, 503
                        // gives ServerUnvailableException with this message.
                        throw resp.StatusCode switch
                        {
                            HttpStatusCode.NotFound => new ServerNotFoundException(info),
                            HttpStatusCode.Unauthorized => new ServerAuthException(info),
                            HttpStatusCode.ServiceUnavailable => new ServerUnvailableException(info),
                            _ => new UnexpectedException(info),
                        };
                    }
                }
            };
        }

        /// <exception cref="ServerNotFoundException"></exception>
        /// <exception cref="ServerAuthException"></exception>
        /// <exception cref="ServerUnvailableException"></exception>
        /// <exception cref="UnexpectedException"></exception>
        public async Task SetEventCost(string guid, string game, string category, string eventID, int cost)
        {
            // All four values go in the query to the /config endpoint with an empty body, for
            // example game=g&category=c&event=e&cost=5.
            StringContent emptyContent = new StringContent(string.Empty);
            var query = HttpUtility.ParseQueryString(string.Empty);
            query.Add("game", game);
            query.Add("category", category);
            query.Add("event", eventID);
            query.Add("cost", cost.ToString());
            using (var client = HerokuHelper.GetHttpClientWithAuth(guid))
            {
                using (HttpResponseMessage resp = await client.PostAsync($"{BaseURL}/config?{query}", emptyContent))
                {
                    if (resp.IsSuccessStatusCode)
                    {
                        return;
                    }
                    else
                    {
                        // The message lists every value that was sent, so a failed call can be
                        // matched to its inputs.
                        string info = $"{guid?.Substring(10)} game {game} category {category} eventID {eventID} cost {cost}";
                        string debugInfo = $"SetEventCost error: status {resp.StatusCode}, info {info}";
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

        /// <exception cref="ServerNotFoundException"></exception>
        /// <exception cref="ServerAuthException"></exception>
        /// <exception cref="ServerUnvailableException"></exception>
        /// <exception cref="UnexpectedException"></exception>
        public async Task SetGameConfig(string guid, string game, IGameConfig data)
        {
            // Here emptyContent holds the config's JSON, or an empty body when data is null. A
            // JsonParseException from ConfigToJsonString is thrown before any request is made.
            StringContent emptyContent = new StringContent(data?.ConfigToJsonString() ?? string.Empty);
            var query = HttpUtility.ParseQueryString(string.Empty);
            query.Add("game", game);
            using (var client = HerokuHelper.GetHttpClientWithAuth(guid))
            {
                // Uses the same /config path as SetEventCost, but with only game in the query and
                // the whole config in the body.
                using (HttpResponseMessage resp = await client.PostAsync($"{BaseURL}/config?{query}", emptyContent))
                {
                    if (resp.IsSuccessStatusCode)
                    {
                        return;
                    }
                    else
                    {
                        string info = $"{guid?.Substring(10)} game {game}";
                        string debugInfo = $"SetGameConfig error: status {resp.StatusCode}, info: {info}";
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
