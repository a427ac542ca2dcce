using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Service.TwitchData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace InteractiveGameClientWPF.Service
{
    /// <summary>
    /// Provides functionality for Twitch authorization, user account management, and managing redeems.
    /// </summary>
    public class TwitchService : AuthorizablePlatform
    {
        /// <summary>
        /// Identifier for the Twitch platform.
        /// </summary>
        public const string PLATFORM_ID = "tw";

        /// <summary>
        /// Name of the Twitch platform.
        /// </summary>
        public const string PLATFORM_NAME = "Twitch";

        /// <summary>
        /// Authorization token for Twitch API access.
        /// </summary>
        protected string token;

        /// <summary>
        /// Streamer's unique identifier.
        /// </summary>
        protected string streamerID;

        /// <summary>
        /// Streamer's login.
        /// </summary>
        protected string streamerLogin;

        /// <summary>
        /// Stores the last streamer ID for reference in data recovery or session continuation.
        /// </summary>
        public static string LastStreamerID { get; set; }

        /// <summary>
        /// Unique identifier for session or specific operations, sent in the OAuth URL.
        /// </summary>
        protected string GUID { get; set; }

        /// <summary>
        /// Client ID for authenticating the application with Twitch's API.
        /// </summary>
        protected string AppClientID
        {
            get
            {
                return HerokuHelper.UseTestServer
                    ? "YOUR_TWITCH_TEST_CLIENT_ID"
                    : "YOUR_TWITCH_CLIENT_ID";
            }
        }

        /// <summary>
        /// Returns the URL for Twitch Chat Helper Panel.
        /// </summary>
        public static string TwitchExtensionURL
        {
            get
            {
                return HerokuHelper.UseTestServer
                    ? "https://dashboard.twitch.tv/extensions/YOUR_TEST_EXTENSION_ID-0.0.3"
                    : "https://dashboard.twitch.tv/extensions/YOUR_EXTENSION_ID";
            }
        }

        /// <summary>
        /// Flag to skip token validation, used in specific cases where frequent token checks might slow down the process.
        /// </summary>
        public bool NeedSkipValidateToken { get; set; } = false;

        /// <summary>
        /// Property for accessing and setting the streamer ID.
        /// </summary>
        public string StreamerID
        {
            get
            {
                return streamerID;
            }

            set
            {
                streamerID = value;
            }
        }

        /// <summary>
        /// Property for accessing and setting the streamer login.
        /// </summary>
        public string StreamerLogin
        {
            get
            {
                return streamerLogin;
            }

            set
            {
                streamerLogin = value;
            }
        }

        /// <summary>
        /// Base URL of the Twitch OAuth service.
        /// </summary>
        protected readonly string urlOAuth = "https://id.twitch.tv/oauth2";

        /// <summary>
        /// Base URL of the Twitch Helix API.
        /// </summary>
        protected readonly string urlTwitchAPI = "https://api.twitch.tv/helix";

        /// <summary>
        /// URL of the Twitch custom rewards API.
        /// </summary>
        protected readonly string urlTwitchCustomRewardsAPI = "https://api.twitch.tv/helix/channel_points/custom_rewards";

        /// <summary>
        /// Default constructor initializing base platform properties.
        /// </summary>
        public TwitchService()
        {
            ID = PLATFORM_ID;
            Name = PLATFORM_NAME;
            CanGiveAccessToUserLogin = true;
        }

        /// <summary>
        /// Constructor that accepts a GUID for operations such as session continuation.
        /// </summary>
        /// <param name="guid">Unique identifier for the specific session or operation.</param>
        public TwitchService(string guid) : this()
        {
            GUID = guid;
        }

        /// <summary>
        /// Builds the URL for OAuth authentication, including GUID to track the session.
        /// </summary>
        /// <param name="guid">GUID used to track the specific session.</param>
        /// <returns>URL for OAuth authentication with Twitch.</returns>
        protected override string GetAuthURL(string guid)
        {
            // The scope value is URL-encoded, so its spaces become part of one space-separated
            // scope list. On the test server " chat:read" is appended to that list with its
            // leading space. State carries the encoded GUID so that the redirect can be tied back
            // to this session.
            return new StringBuilder(urlOAuth + "/authorize?client_id=" + AppClientID)
                .Append("&response_type=code")
                .Append("&scope=")
                .AppendWithEncode("user:read:email user:edit:broadcast channel:manage:redemptions")
                .AppendWithEncode(HerokuHelper.UseTestServer ? " chat:read" : "") // the test app also requires chat:read
                .Append("&redirect_uri=")
                .AppendWithEncode(GetRedirectURL())
                .Append("&force_verify=true")
                .Append("&state=")
                .AppendWithEncode(GetEncodedGUID(guid))
                .ToString();
        }

        /// <summary>
        /// The redirect endpoint depends on UseAlternativeDomain. Both variants sit under
        /// BaseStorageUrl, and the same URL is sent in the authorize request.
        /// </summary>
        private string GetRedirectURL()
        {
            return HerokuHelper.UseAlternativeDomain
                ? HerokuHelper.BaseStorageUrl + "/api/oauth/redirect_from_tw_alter"
                : HerokuHelper.BaseStorageUrl + "/api/oauth/redirect_from_tw";
        }

        /// <summary>
        /// Initializes and returns an HTTP client with default configuration.
        /// </summary>
        /// <returns>An instance of HttpClient configured with default settings and extended timeout.</returns>
        protected virtual HttpClient GetHttpClient()
        {
            // Timeout is longer by default to prevent "The request was canceled due to the configured HttpClient.Timeout" exceptions
            HttpClient client = FactoryHttpClient.CreateHttpClient();
            // The 30-second timeout applies to every client built here, including the authorized
            // variants that start from this one.
            client.Timeout = TimeSpan.FromSeconds(30);

            return client;
        }

        /// <summary>
        /// Initializes and returns an HTTP client configured with default settings and authorization headers for Bearer token access.
        /// </summary>
        /// <returns>An instance of HttpClient configured with default settings, including an authorization header using the Bearer scheme.</returns>
        protected virtual HttpClient GetHttpClientWithAuth()
        {
            HttpClient client = GetHttpClient();
            // The token is copied into the header when the client is created. Each request method
            // therefore calls UpdateToken first and then builds a new client.
            client.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");

            return client;
        }

        /// <summary>
        /// Initializes and returns an HTTP client configured with default settings, including both the Bearer token and Client ID in the request headers.
        /// </summary>
        /// <returns>An instance of HttpClient configured with default settings, an Authorization header using the Bearer scheme, and a Client-Id header with the application's Client ID.</returns>
        protected virtual HttpClient GetHttpClientWithClientAuth()
        {
            HttpClient client = GetHttpClient();
            client.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
            // Helix endpoints expect the Client-Id header next to the bearer token. The validate
            // call uses only the Authorization header.
            client.DefaultRequestHeaders.Add("client-id", AppClientID);

            return client;
        }

        /// <summary>
        /// Generates a TwitchException based on the provided HTTP status code and message details.
        /// </summary>
        /// <param name="code">The HTTP status code returned by the Twitch API.</param>
        /// <param name="messageDetails">Optional message providing additional context about the error.</param>
        /// <returns>An instance of TwitchException or its derived type, corresponding to the HTTP status code.</returns>
        protected TwitchException GenerateTwitchException(HttpStatusCode code, string messageDetails = "exception", string body = "")
        {
            // For example, a 404 from DeleteCustomReward gives "NotFound DeleteCustomReward". When
            // a body is present, ", body: ..." is appended.
            string message = string.Format("{0} {1}", code, messageDetails);

            if (!string.IsNullOrEmpty(body))
            {
                message += $", body: {body}";
            }

            // Only 401, 403, 404, 400 and 500 get dedicated exception types. Any other status,
            // such as 429 or 503, becomes TwitchUnexpectedException.
            switch (code)
            {
                case HttpStatusCode.Unauthorized:
                    return new TwitchAuthException(message);
                case HttpStatusCode.Forbidden:
                    return new TwitchForbiddenException(message);
                case HttpStatusCode.NotFound:
                    return new TwitchNotFoundException(message);
                case HttpStatusCode.BadRequest:
                    // The second argument is empty because no reward title is known here.
                    // CreateCustomReward passes the title for its own 400 cases.
                    return new TwitchBadRequestException(message, "");
                case HttpStatusCode.InternalServerError:
                    return new TwitchUnvailableException(message);
                default:
                    return new TwitchUnexpectedException(message);
            }
        }

        /// <summary>
        /// Validates the current OAuth token for Twitch API access.
        /// </summary>
        /// <returns>NetDataValidateOAuthToken containing user information if the token is valid.</returns>
        /// <exception cref="TwitchAuthException">Thrown if the token is invalid or unauthorized.</exception>
        public async Task<NetDataValidateOAuthToken> ValidateToken()
        {
            using (HttpClient client = GetHttpClientWithAuth())
            {
                string url = $"{urlOAuth}/validate";

                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    string body = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        // The body is logged before throwing, because the exception is the only
                        // other place it survives.
                        HelperLog.LogWithConsole($"body: {body}");

                        throw GenerateTwitchException(response.StatusCode, nameof(ValidateToken), body);
                    }

                    return JsonConvert.DeserializeObject<NetDataValidateOAuthToken>(body);
                }
            }
        }

        /// <summary>
        /// Updates the current OAuth token and validates the user ID and login.
        /// </summary>
        /// <exception cref="TwitchAuthException">Thrown if the token validation fails or is unauthorized.</exception>
        /// <remarks>
        /// This method performs the following steps:
        /// <list type="number">
        /// <item>
        /// Checks if the current token is empty and attempts to fetch a new one using SafeGetTwitchToken.
        /// </item>
        /// <item>
        /// Validates the token and updates streamerID and streamerLogin if they are empty and validation is allowed.
        /// </item>
        /// <item>
        /// Resets streamerID, streamerLogin, and token if validation fails.
        /// </item>
        /// </list>
        /// </remarks>
        public async Task UpdateToken()
        {
            // A token is fetched from the storage server only when none is held yet. An empty
            // result is treated as a failed sign-in.
            if (string.IsNullOrEmpty(this.token))
            {
                this.token = await HerokuHelper.SafeGetTwitchToken(this.GUID);

                if (string.IsNullOrEmpty(this.token))
                {
                    throw new TwitchAuthException("UpdateToken token is empty");
                }
            }

            // Validation runs only while the streamer ID is unknown. Once it is set, later calls
            // make no validation request. NeedSkipValidateToken skips even the first validation.
            if (!NeedSkipValidateToken && string.IsNullOrEmpty(this.streamerID))
            {
                try
                {
                    NetDataValidateOAuthToken validateResult = await ValidateToken();
                    this.streamerID = validateResult.UserID;
                    this.streamerLogin = validateResult.UserLogin;
                    // LastStreamerID is static, so it is shared by all instances and keeps the
                    // last validated ID.
                    LastStreamerID = this.streamerID;
                }
                catch (Exception)
                {
                    // Clearing all three values makes the next call fetch a new token and validate
                    // again, instead of reusing a rejected one.
                    this.streamerID = "";
                    this.streamerLogin = "";
                    this.token = "";
                    throw;
                }
            }
        }

        /// <summary>
        /// Retrieves a list of custom rewards configured for the streamer.
        /// </summary>
        /// <returns>A list of custom rewards that can be managed by the application.</returns>
        /// <remarks>
        /// This method sends a GET request to the Twitch API to fetch the list of manageable rewards for the authenticated streamer.
        /// It ensures the token is updated and valid before making the request.
        /// </remarks>
        public async Task<List<NetDataCustomRewardResponse>> GetCustomRewardList()
        {
            await UpdateToken();

            using (HttpClient client = GetHttpClientWithClientAuth())
            {
                // ParseQueryString("") returns a collection whose ToString URL-encodes the pairs,
                // for example "broadcaster_id=123&only_manageable_rewards=true".
                NameValueCollection urlParams = HttpUtility.ParseQueryString("");
                urlParams.Add("broadcaster_id", this.streamerID);
                // With only_manageable_rewards, Twitch returns only the rewards created by this
                // client ID.
                urlParams.Add("only_manageable_rewards", "true");

                string url = $"{urlTwitchCustomRewardsAPI}?{urlParams}";

                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    string body = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        HelperLog.LogWithConsole($"body: {body}");

                        throw GenerateTwitchException(response.StatusCode, nameof(GetCustomRewardList), body);
                    }

                    // A null response or a missing data array gives an empty list, so callers
                    // never receive null.
                    return JsonConvert.DeserializeObject<NetDataCustomRewardArrayResponse>(body)?.Data
                        ?? new List<NetDataCustomRewardResponse>();
                }
            }
        }

        /// <summary>
        /// Deletes a custom reward from Twitch associated with the streamer's account.
        /// </summary>
        /// <param name="rewardID">The ID of the custom reward to delete.</param>
        /// <remarks>
        /// This method sends a DELETE request to the Twitch API to remove a custom reward specified by its ID.
        /// It ensures the token is updated and valid before making the request.
        /// </remarks>
        public async Task DeleteCustomReward(string rewardID)
        {
            await UpdateToken();

            using (HttpClient client = GetHttpClientWithClientAuth())
            {
                NameValueCollection urlParams = HttpUtility.ParseQueryString("");
                urlParams.Add("broadcaster_id", this.streamerID);
                urlParams.Add("id", rewardID);

                string url = $"{urlTwitchCustomRewardsAPI}?{urlParams}";

                // The DELETE response body is not read, so a failure message carries only the
                // status and the method name.
                using (HttpResponseMessage response = await client.DeleteAsync(url))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw GenerateTwitchException(response.StatusCode, nameof(DeleteCustomReward));
                    }
                }
            }
        }

        /// <summary>
        /// Updates an existing custom reward for the streamer's Twitch account.
        /// </summary>
        /// <param name="rewardID">The ID of the custom reward to update.</param>
        /// <param name="reward">The data for updating the reward, containing new settings such as title, cost, and description.</param>
        /// <returns>A response containing the updated properties of the custom reward.</returns>
        /// <remarks>
        /// This method sends a PATCH request to the Twitch API to update the settings of a specified custom reward.
        /// It ensures the token is updated and valid before making the request.
        /// </remarks>
        public async Task<NetDataCustomRewardResponse> UpdateCustomReward(string rewardID, NetDataUpdateCustomRewardRequest reward)
        {
            await UpdateToken();

            using (HttpClient client = GetHttpClientWithClientAuth())
            {
                NameValueCollection urlParams = HttpUtility.ParseQueryString("");
                urlParams.Add("broadcaster_id", this.streamerID);
                urlParams.Add("id", rewardID);

                string url = $"{urlTwitchCustomRewardsAPI}?{urlParams}";

                // The reward is serialized by FactoryHttpClient. Fields left null there decide
                // which properties the PATCH changes.
                StringContent data = FactoryHttpClient.GenerateStringContent(reward);

                using (HttpResponseMessage response = await client.PatchAsync(url, data))
                {
                    string body = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        HelperLog.LogWithConsole($"body: {body}");

                        throw GenerateTwitchException(response.StatusCode, nameof(UpdateCustomReward), body);
                    }

                    NetDataCustomRewardArrayResponse answer = JsonConvert.DeserializeObject<NetDataCustomRewardArrayResponse>(body);

                    // When the data array is empty or missing, a new empty response object is
                    // returned instead of null.
                    return answer?.Data?.Count > 0 ? answer.Data[0] : new NetDataCustomRewardResponse();
                }
            }
        }

        /// <summary>
        /// Creates a new custom reward for the streamer's Twitch account.
        /// </summary>
        /// <param name="reward">The data required to create the reward, including parameters such as the title, cost in Channel Points, and description.</param>
        /// <returns>A response containing the properties of the created custom reward.</returns>
        /// <remarks>
        /// This method sends a POST request to the Twitch API to create a new custom reward with the specified settings.
        /// It ensures the token is updated and valid before making the request.
        /// </remarks>
        public async Task<NetDataCustomRewardResponse> CreateCustomReward(NetDataCustomRewardRequest reward)
        {
            await UpdateToken();

            using (HttpClient client = GetHttpClientWithClientAuth())
            {
                NameValueCollection urlParams = HttpUtility.ParseQueryString("");
                urlParams.Add("broadcaster_id", this.streamerID);

                string url = $"{urlTwitchCustomRewardsAPI}?{urlParams}";

                StringContent data = FactoryHttpClient.GenerateStringContent(reward);

                using (HttpResponseMessage response = await client.PostAsync(url, data))
                {
                    string body = await response.Content.ReadAsStringAsync();
                    
                    if (!response.IsSuccessStatusCode)
                    {
                        HelperLog.LogWithConsole($"body: {body}");

                        // A 400 is split by error codes found in the body text. Other statuses
                        // fall through to GenerateTwitchException below.
                        if (response.StatusCode == HttpStatusCode.BadRequest && body != null)
                        {
                            if (body.Contains("CREATE_CUSTOM_REWARD_TOO_MANY_REWARDS"))
                            {
                                throw new TwitchRewardsLimitException($"{HttpStatusCode.BadRequest} {nameof(CreateCustomReward)}");
                            }
                            else if (body.Contains("CREATE_CUSTOM_REWARD_TITLE_AUTOMOD_FAILED"))
                            {
                                // The title is passed along so the caller can show which title
                                // automod rejected.
                                throw new TwitchAutomodException($"{HttpStatusCode.BadRequest} {nameof(CreateCustomReward)}", reward.Title);
                            }
                            else
                            {
                                throw new TwitchBadRequestException($"{nameof(CreateCustomReward)}: {body}", reward.Title);
                            }
                        }

                        throw GenerateTwitchException(response.StatusCode, nameof(CreateCustomReward), body);
                    }

                    NetDataCustomRewardArrayResponse answer = JsonConvert.DeserializeObject<NetDataCustomRewardArrayResponse>(body);

                    return answer?.Data?.Count > 0 ? answer.Data[0] : new NetDataCustomRewardResponse();
                }
            }
        }

        /// <summary>
        /// Any failure is logged and turned into NOT_FOUND_DISPLAYED_ID, so this method does not
        /// throw.
        /// </summary>
        public async override Task<string> GetUserPlatformAccDisplayedId(string guid)
        {
            try
            {
                return await HerokuHelper.GetPlatformUsername(guid, this.ID);
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GetUserPlatformAccDisplayedId->{this.Name} error: {e}");

                return NOT_FOUND_DISPLAYED_ID;
            }
        }
    }
}
