/*
 * Defines the JSON request and response bodies for custom-reward and token-validation REST calls,
 * using snake_case property names. Both reward request types can be built from a CustomReward: an
 * empty title or colour falls back to a default, and each limit is split into a value and an
 * enabled flag. Their setters keep numeric fields at 1 or more and pass text through SafeTruncate,
 * so the same limits hold however the object is filled. The update variant uses nullable
 * properties, so fields that were never set are left out of the body.
 */
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Service.ChannelPoints;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Service.TwitchData
{
    #region - NetDataUpdateCustomRewardRequest -

    /// <summary>
    /// Null properties are dropped from the serialized output, so a partial update sends only what
    /// was assigned. Prompt, for one, is never set by the constructor and so is not sent.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class NetDataUpdateCustomRewardRequest
    {
        private string title;
        private long? cost;
        private string prompt;
        private int? maxPerStream;
        private int? maxPerUserPerStream;
        private int? globalCooldownSeconds;

        public NetDataUpdateCustomRewardRequest()
        {

        }

        /// <summary>
        /// reward must not be null, because its fields are read without a check.
        /// </summary>
        public NetDataUpdateCustomRewardRequest(CustomReward reward, string defaultTitle, string defaultBackground = "#8626FE")
        {
            Title = String.IsNullOrEmpty(reward.Title) ? defaultTitle : reward.Title;
            Cost = reward.Cost;
            IsEnabled = reward.IsEnabled;
            BackgroundColor = String.IsNullOrEmpty(reward.BackgroundColor) ? defaultBackground : reward.BackgroundColor;

            MaxPerStream = reward.LimitPerStream;
            // For example, LimitPerStream 0 becomes MaxPerStream 1 through the setter's clamp and
            // IsMaxPerStreamEnabled false. A disabled limit is therefore expressed by the flag,
            // not by a zero value.
            IsMaxPerStreamEnabled = reward.LimitPerStream > 0;

            MaxPerUserPerStream = reward.LimitPerUserPerStream;
            IsMaxPerUserPerStreamEnabled = reward.LimitPerUserPerStream > 0;

            GlobalCooldownSeconds = reward.GlobalCooldownSec;
            // The cooldown is split the same way: 30 gives 30 and enabled, while -5 gives 1 and
            // disabled.
            IsGlobalCooldownEnabled = reward.GlobalCooldownSec > 0;
        }

        [JsonProperty(PropertyName = "title")]
        public string Title
        {
            get { return title; }
            // Title goes through SafeTruncate with 45 and Prompt with 200. These setters run on
            // deserialization as well as on assignment.
            set { title = value.SafeTruncate(45); }
        }
        [JsonProperty(PropertyName = "cost")]
        public long? Cost
        {
            get { return cost; }
            // null is kept so the field is omitted; any other value is raised to at least 1, so 0
            // or -3 becomes 1.
            set { if (value == null) cost = null; else cost = Math.Max(1, value.Value); }
        }
        [JsonProperty(PropertyName = "prompt")]
        public string Prompt
        {
            get { return prompt; }
            set { prompt = value.SafeTruncate(200); }
        }
        [JsonProperty(PropertyName = "is_enabled")]
        public bool? IsEnabled { get; set; }
        [JsonProperty(PropertyName = "background_color")]
        public string BackgroundColor { get; set; }
        [JsonProperty(PropertyName = "is_max_per_stream_enabled")]
        public bool? IsMaxPerStreamEnabled { get; set; }
        [JsonProperty(PropertyName = "max_per_stream")]
        public int? MaxPerStream
        {
            get { return maxPerStream; }
            set { if (value == null) maxPerStream = null; else maxPerStream = Math.Max(1, value.Value); }
        }
        [JsonProperty(PropertyName = "is_max_per_user_per_stream_enabled")]
        public bool? IsMaxPerUserPerStreamEnabled { get; set; }
        [JsonProperty(PropertyName = "max_per_user_per_stream")]
        public int? MaxPerUserPerStream
        {
            get { return maxPerUserPerStream; }
            set { if (value == null) maxPerUserPerStream = null; else maxPerUserPerStream = Math.Max(1, value.Value); }
        }
        [JsonProperty(PropertyName = "is_global_cooldown_enabled")]
        public bool? IsGlobalCooldownEnabled { get; set; }
        [JsonProperty(PropertyName = "global_cooldown_seconds")]
        public int? GlobalCooldownSeconds
        {
            get { return globalCooldownSeconds; }
            set { if (value == null) globalCooldownSeconds = null; else globalCooldownSeconds = Math.Max(1, value.Value); }
        }
    };

    #endregion

    #region - NetDataValidateOAuthToken -

    /// <summary>
    /// Shape of the token validation response. Any field missing from the JSON keeps its default,
    /// such as null Scopes or ExpiresIn 0.
    /// </summary>
    public class NetDataValidateOAuthToken
    {
        [JsonProperty(PropertyName = "client_id")]
        public string ClientID { get; set; }
        [JsonProperty(PropertyName = "login")]
        public string UserLogin { get; set; }
        [JsonProperty(PropertyName = "scopes")]
        public string[] Scopes { get; set; }
        [JsonProperty(PropertyName = "user_id")]
        public string UserID { get; set; }
        [JsonProperty(PropertyName = "expires_in")]
        public long ExpiresIn { get; set; }
    };

    #endregion

    #region - NetDataCustomRewardRequest -

    /// <summary>
    /// Non-nullable counterpart used when a reward is created. Its numeric and flag fields have no
    /// null state, so they are always present in the body.
    /// </summary>
    public class NetDataCustomRewardRequest
    {
        private string title;
        private long cost;
        private string prompt;

        private int maxPerStream;

        private int maxPerUserPerStream;

        private int globalCooldownSeconds;


        [JsonProperty(PropertyName = "title")]
        public string Title
        {
            get { return title; }
            set { title = value.SafeTruncate(45); }
        }
        [JsonProperty(PropertyName = "cost")]
        public long Cost
        {
            get { return cost; }
            set { cost = Math.Max(1, value); }
        }
        [JsonProperty(PropertyName = "prompt")]
        public string Prompt
        {
            get { return prompt; }
            set { prompt = value.SafeTruncate(200); }
        }
        [JsonProperty(PropertyName = "is_enabled")]
        public bool IsEnabled { get; set; }
        [JsonProperty(PropertyName = "background_color")]
        public string BackgroundColor { get; set; }
        [JsonProperty(PropertyName = "is_max_per_stream_enabled")]
        public bool IsMaxPerStreamEnabled { get; set; }
        [JsonProperty(PropertyName = "max_per_stream")]
        public int MaxPerStream
        {
            get { return maxPerStream; }
            set { maxPerStream = Math.Max(1, value); }
        }
        [JsonProperty(PropertyName = "is_max_per_user_per_stream_enabled")]
        public bool IsMaxPerUserPerStreamEnabled { get; set; }
        [JsonProperty(PropertyName = "max_per_user_per_stream")]
        public int MaxPerUserPerStream
        {
            get { return maxPerUserPerStream; }
            set { maxPerUserPerStream = Math.Max(1, value); }
        }
        [JsonProperty(PropertyName = "is_global_cooldown_enabled")]
        public bool IsGlobalCooldownEnabled { get; set; }
        [JsonProperty(PropertyName = "global_cooldown_seconds")]
        public int GlobalCooldownSeconds
        {
            get { return globalCooldownSeconds; }
            set { globalCooldownSeconds = Math.Max(1, value); }
        }

        /// <summary>
        /// This constructor runs no setters, so cost and the limits stay 0 until assigned or
        /// deserialized. Only values that pass through a setter are clamped to 1.
        /// </summary>
        public NetDataCustomRewardRequest()
        { }

        public NetDataCustomRewardRequest(CustomReward reward, string defaultTitle
                                            , string defaultBackground = "#8626FE")
        {
            Title = string.IsNullOrEmpty(reward.Title) ? defaultTitle : reward.Title;
            // Cost is widened from int to long. Otherwise the mapping mirrors the update request,
            // with the same fallbacks and flag split.
            Cost = reward.Cost;
            IsEnabled = reward.IsEnabled;
            BackgroundColor = string.IsNullOrEmpty(reward.BackgroundColor) ? defaultBackground : reward.BackgroundColor;

            MaxPerStream = reward.LimitPerStream;
            IsMaxPerStreamEnabled = reward.LimitPerStream > 0;

            MaxPerUserPerStream = reward.LimitPerUserPerStream;
            IsMaxPerUserPerStreamEnabled = reward.LimitPerUserPerStream > 0;

            GlobalCooldownSeconds = reward.GlobalCooldownSec;
            IsGlobalCooldownEnabled = reward.GlobalCooldownSec > 0;
        }
    };

    #endregion

    #region - NetDataCustomRewardResponse -

    /// <summary>
    /// Only id and title are mapped from each reward in the response.
    /// </summary>
    public class NetDataCustomRewardResponse
    {
        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
    };

    #endregion

    #region - NetDataCustomRewardArrayResponse -

    /// <summary>
    /// Wrapper for the data array that lists rewards; Data stays null if the field is absent.
    /// </summary>
    public class NetDataCustomRewardArrayResponse
    {
        [JsonProperty(PropertyName = "data")]
        public List<NetDataCustomRewardResponse> Data { get; set; }
    };

    #endregion
}
