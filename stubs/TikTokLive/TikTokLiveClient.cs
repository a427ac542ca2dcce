// Stand-in for the TikTokLive client library (not served; TikTok is a server that can't be had):
// the client, events, messages and errors the client's TikTokController uses. RunAsync reaches no
// server: it fails with HostNotOnlineException, as the library does when the stream is not live.
using System;
using System.Threading;
using System.Threading.Tasks;
using TikTokLive.Errors;
using TikTokLive.Events;
using TikTokLive.Proto;

namespace TikTokLive
{
    public class TikTokLiveClient
    {
        public TikTokLiveClient(string username)
        {
            Username = username;
        }

        public string Username { get; }
        public TimeSpan ConnectTimeout { get; private set; }
        public int RetryLimit { get; private set; }
        public TimeSpan StaleAfter { get; private set; }

        public event Action<string> OnConnected;
        public event Action OnDisconnected;
        public event Action<ReconnectInfo> OnReconnecting;
        public event Action<WebcastControlMessage> OnLiveEnded;
        public event Action<WebcastRoomUserSeqMessage> OnRoomUserSeq;
        public event Action<WebcastGiftMessage> OnGift;
        public event Action<WebcastLikeMessage> OnLike;
        public event Action<WebcastSocialMessage> OnFollow;
        public event Action<WebcastSocialMessage> OnShare;
        public event Action<WebcastMemberMessage> OnJoin;
        public event Action<TikTokLiveEvent> OnEvent;
        public event Action<WebcastChatMessage> OnChat;

        public TikTokLiveClient Timeout(TimeSpan timeout)
        {
            ConnectTimeout = timeout;
            return this;
        }

        public TikTokLiveClient MaxRetries(int retries)
        {
            RetryLimit = retries;
            return this;
        }

        public TikTokLiveClient StaleTimeout(TimeSpan timeout)
        {
            StaleAfter = timeout;
            return this;
        }

        public Task RunAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            return Task.FromException(new HostNotOnlineException($"{Username}: no TikTok server is reachable from this stand-in"));
        }

        public Task StopAsync()
        {
            OnDisconnected?.Invoke();
            return Task.CompletedTask;
        }
    }
}

namespace TikTokLive.Events
{
    public enum TikTokLiveEventType
    {
        SubNotify
    }

    public class TikTokLiveEvent
    {
        public TikTokLiveEvent(TikTokLiveEventType type, object message)
        {
            Type = type;
            Message = message;
        }

        public TikTokLiveEventType Type { get; }
        public object Message { get; }

        public T As<T>() where T : class
        {
            return Message as T;
        }
    }

    public class ReconnectInfo
    {
        public int Attempt { get; set; }
        public int MaxRetries { get; set; }
        public int DelaySecs { get; set; }
    }
}

namespace TikTokLive.Proto
{
    public class User
    {
        public string Nickname { get; set; }
        public string UniqueId { get; set; }
    }

    public class GiftDetails
    {
        public long Id { get; set; }
        public string GiftName { get; set; }
        public int GiftType { get; set; }
        public int DiamondCount { get; set; }
    }

    public class WebcastGiftMessage
    {
        public User User { get; set; }
        public GiftDetails GiftDetails { get; set; }
        public int RepeatEnd { get; set; }
        public int RepeatCount { get; set; }
        public int ComboCount { get; set; }
    }

    public class WebcastLikeMessage
    {
        public User User { get; set; }
        public int LikeCount { get; set; }
        public int TotalLikeCount { get; set; }
    }

    public class WebcastSocialMessage
    {
        public User User { get; set; }
        public int ShareCount { get; set; }
    }

    public class WebcastMemberMessage
    {
        public User User { get; set; }
    }

    public class WebcastSubNotifyMessage
    {
        public User Sender { get; set; }
    }

    public class WebcastRoomUserSeqMessage
    {
        public int ViewerCount { get; set; }
    }

    public class WebcastChatMessage
    {
        public User User { get; set; }
        public string Comment { get; set; }
    }

    public class WebcastControlMessage
    {
    }
}

namespace TikTokLive.Errors
{
    public class TikTokLiveException : Exception
    {
        public TikTokLiveException(string message) : base(message) { }
    }

    public class AgeRestrictedException : TikTokLiveException
    {
        public AgeRestrictedException(string message) : base(message) { }
    }

    public class DeviceBlockedException : TikTokLiveException
    {
        public DeviceBlockedException(string message) : base(message) { }
    }

    public class HostNotOnlineException : TikTokLiveException
    {
        public HostNotOnlineException(string message) : base(message) { }
    }

    public class ProtocolException : TikTokLiveException
    {
        public ProtocolException(string message) : base(message) { }
    }

    public class TikTokBlockedException : TikTokLiveException
    {
        public TikTokBlockedException(string message) : base(message) { }
    }

    public class UserNotFoundException : TikTokLiveException
    {
        public UserNotFoundException(string message) : base(message) { }
    }
}
