/*
 * Keeps one session id and one write token in memory, obtained by posting to the server-side mod
 * session endpoint for a game. CreateSessionIdIfNotExists authenticates with the GUID from common
 * settings, parses the JSON answer and overwrites both fields. The getters and SessionIdExists
 * only read those fields. GetWebSocketUrl builds a separate session socket address from the game
 * id.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Service.DedicatedMods
{
    public class DedicatedModsManager
    {
        private string sessionId = null;
        private string sessionWriteToken = null;

        public string GetSessionId()
        {
            return sessionId;
        }

        public string GetSessionWriteToken(string gameId)
        {
            return sessionWriteToken;
        }

        public bool SessionIdExists()
        {
            return !string.IsNullOrEmpty(sessionId);
        }

        /// <summary>
        /// Posts on every call, without checking SessionIdExists, and replaces any stored session.
        /// It returns false only when the body parses to null or an exception is thrown.
        /// </summary>
        public async Task<bool> CreateSessionIdIfNotExists(string gameId)
        {
            try
            {
                using (var httpClient = HerokuHelper.GetHttpClientWithAuth(GetGUID()))
                {
                    string apiUrl = GetAppApiUrl(gameId, "session");
                    using (var response = await httpClient.PostAsync(apiUrl, null))
                    {
                        HelperLog.LogWithConsole($"create dedicated mod session status: {response.StatusCode}");
                        string responseStr = await response.Content.ReadAsStringAsync();
                        var sessionIdAnswer = Newtonsoft.Json.JsonConvert.DeserializeObject
                            <Data.SessionIdAnswer>(responseStr);

                        if (sessionIdAnswer == null)
                        {
                            return false;
                        }

                        // A failing status is only logged: the parsed id and token are still
                        // stored and true is returned, so an error body can leave sessionId null
                        // or empty.
                        if (!response.IsSuccessStatusCode)
                        {
                            HelperLog.LogWithConsole("CreateOrGetSessionId error status: " + sessionIdAnswer.status);
                        }

                        this.sessionId = sessionIdAnswer.session_id;
                        this.sessionWriteToken = sessionIdAnswer.write_token;

                        HelperLog.LogWithConsole("CreateOrGetSessionId got id " + this.sessionId);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole("CreateOrGetSessionId error", ex);
                return false;
            }
        }

        private string GetGUID()
        {
            var appSettigs = AppSettingsProvider.GetInstance().CommonSettings;
            var guid = appSettigs?.GUID;
            return guid;
        }

        /// <summary>
        /// With gameId "42" and urlPart "session", this yields
        /// {BaseUrl}/api/app/server_side_mod/42/session.
        /// </summary>
        private string GetAppApiUrl(string gameId, string urlPart)
        {
            // api/app/server_side_mod/{game_id}/session
            return $"{HerokuHelper.BaseUrl}/api/app/server_side_mod/{gameId}/{urlPart}";
        }

        public string GetWebSocketUrl(string gameId)
        {
            // api/app/{game_id}/ws_session
            var url = $"{HerokuHelper.BaseSessionWsUrl}/api/app/{gameId}/ws_session";
            return url;
        }
    }
}
