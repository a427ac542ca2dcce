/*
 * Defines immutable value types that carry decoded live-stream events from the message handler to
 * its callbacks. There is one user pair and one struct per event kind, and each struct's
 * constructor only copies its arguments into readonly fields.
 */
namespace InteractiveGameClientWPF.Feature.Popup.TikTokBrowser.TikTokDecoder
{
    // --------------- Internal ex-TikTokLiveSharp structs
    internal readonly struct User
    {
        internal readonly string username;
        internal readonly string uniqueId;
     
        internal User(string username, string uniqueId)
        {
            this.username = username;
            this.uniqueId = uniqueId;
        }
    }

    internal readonly struct GiftMessage
    {
        /// <summary>
        /// The gift type value that IsStreakGift compares against.
        /// </summary>
        internal const int STREAKABLE_TYPE = 1;

        internal readonly User user;
        internal readonly long id;
        internal readonly long repeatCount;
        internal readonly long comboCount;
        internal readonly string name;
        internal readonly int costInDiamond;
        internal readonly int type;
        internal readonly bool streakEnd;

        internal GiftMessage(
                User user,
                long id,
                long repeatCount, 
                long comboCount, 
                int costInDiamond,
                string name,
                int type,
                bool streakEnd
            )
        {
            this.user = user;
            this.id = id;
            this.repeatCount = repeatCount;
            this.comboCount = comboCount;
            this.costInDiamond = costInDiamond;
            this.name = name;
            this.type = type;
            this.streakEnd = streakEnd;
        }

        /// <summary>
        /// True only for a streakable gift whose streak has not ended. For example, type 1 with
        /// streakEnd false gives true, while type 1 with streakEnd true, or any other type, gives
        /// false.
        /// </summary>
        internal bool IsStreakGift => type == STREAKABLE_TYPE && !streakEnd;
    }

    internal readonly struct SubscriptionMessage
    {
        internal readonly User user;

        internal SubscriptionMessage(User user)
        {
            this.user = user;
        }
    }

    internal readonly struct FollowMessage
    {
        internal readonly User user;

        internal FollowMessage(User user)
        {
            this.user = user;
        }
    }

    internal readonly struct JoinMessage
    {
        internal readonly User user;

        internal JoinMessage(User user)
        {
            this.user = user;
        }
    }

    internal readonly struct LikeMessage
    {
        internal readonly User user;
        /// <summary>
        /// Holds the like message's Total, or -1 when the like was derived from a social header
        /// key.
        /// </summary>
        internal readonly long totalCount;
        internal readonly long count;

        internal LikeMessage(User user, long totalCount, long count)
        {
            this.user = user;
            this.totalCount = totalCount;
            this.count = count;
        }
    }

    internal readonly struct ShareMessage
    {
        internal readonly User user;
        /// <summary>
        /// Header-derived counts come from Int32.TryParse. Share actions and the generic share key
        /// always set 1.
        /// </summary>
        internal readonly int count;

        internal ShareMessage(User user, int count)
        {
            this.user = user;
            this.count = count;
        }
    }

    internal readonly struct RoomUpdateMessage 
    {
        /// <summary>
        /// Taken directly from RoomUserSeqMessage.Total.
        /// </summary>
        internal readonly long totalViewers;

        internal RoomUpdateMessage(long totalViewers)
        {
            this.totalViewers = totalViewers;
        }
    }
}
