/*
 * Exception types for the REST layer, all derived from TwitchException. One catch of the base type
 * handles every kind, while specific handlers pick out auth, not-found, forbidden, bad-request,
 * unavailable, unexpected, JSON-parse, reward-limit and automod cases. The bad-request and automod
 * types also carry the title of the reward involved.
 */
using System;
using System.Linq;

namespace InteractiveGameClientWPF.Service.TwitchData
{
    public class TwitchException : Exception
    {
        /// <summary>
        /// Error-body markers. They are matched by substring against exception messages, as
        /// IsRewardDuplicateError does.
        /// </summary>
        public const string TOO_MANY_REWARDS_BODY = "CREATE_CUSTOM_REWARD_TOO_MANY_REWARDS";
        public const string DUPLICATE_REWARD_BODY = "CREATE_CUSTOM_REWARD_DUPLICATE_REWARD";
        public const string TITLE_AUTOMOD_FAILED_BODY = "CREATE_CUSTOM_REWARD_TITLE_AUTOMOD_FAILED";
        public TwitchException(string message) : base(message)
        { }
    }

    public class TwitchAuthException : TwitchException
    {
        public TwitchAuthException(string message) : base(message)
        { }
    }

    public class TwitchNotFoundException : TwitchException
    {
        public TwitchNotFoundException(string message) : base(message)
        { }
    }

    public class TwitchForbiddenException : TwitchException
    {
        public TwitchForbiddenException(string message) : base(message)
        { }
    }

    public class TwitchBadRequestException : TwitchException
    {
        public readonly string rewardTitle;

        public TwitchBadRequestException(string message, string rewardTitle) : base(message)
        {
            this.rewardTitle = rewardTitle;
        }

        public bool IsRewardDuplicateError()
        {
            // True only if the message text contains the duplicate marker, so this works only when
            // the thrower includes the response body in the message.
            return Message.Contains(DUPLICATE_REWARD_BODY);
        }
    }

    public class TwitchUnvailableException : TwitchException
    {
        public TwitchUnvailableException(string message) : base(message)
        { }
    }

    public class TwitchUnexpectedException : TwitchException
    {
        public TwitchUnexpectedException(string message) : base(message)
        { }
    }

    public class TwitchJsonParseException : TwitchException
    {
        public TwitchJsonParseException(string message) : base(message)
        { }
    }

    public class TwitchRewardsLimitException : TwitchException
    {
        public TwitchRewardsLimitException(string message) : base(message)
        { }
    }

    public class TwitchAutomodException : TwitchException
    {
        public readonly string rewardTitle;

        /// <summary>
        /// Keeps the offending reward title apart from the message, so a handler can name the
        /// reward without parsing text.
        /// </summary>
        public TwitchAutomodException(string message, string rewardTitle) : base(message)
        {
            this.rewardTitle = rewardTitle;
        }
    }
}
