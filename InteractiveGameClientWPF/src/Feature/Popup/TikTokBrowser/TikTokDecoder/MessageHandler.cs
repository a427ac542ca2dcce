/*
 * Dispatches one decoded live-stream Message, by its Method name, to a handler for that type. Each
 * handler deserializes the protobuf payload, maps it to the internal readonly structs and raises
 * the matching callback field. The callbacks are plain Action fields assigned by the owner, and
 * any that are unset are skipped. Results are null when a message is handled or ignored, and an
 * error text otherwise. Exceptions thrown inside a handler are caught in HandleMessage and
 * returned as text.
 */
using InteractiveGameClientWPF.Utility;
using ProtoBuf;
using System;
using System.IO;
using System.Text.RegularExpressions;
using TikTokLiveSharp.Models.Protobuf.Messages;
using TikTokLiveSharp.Models.Protobuf.Objects;

namespace InteractiveGameClientWPF.Feature.Popup.TikTokBrowser.TikTokDecoder
{
    public class MessageHandler
    {
        /// <summary>
        /// Consumers subscribe by assigning these fields. Every raise uses ?., so a null field
        /// simply drops that event.
        /// </summary>
        internal Action<GiftMessage> onGiftMessage;
        internal Action<SubscriptionMessage> onSubMessage;
        internal Action<FollowMessage> onFollowMessage;
        internal Action<LikeMessage> onLikeMessage;
        internal Action<ShareMessage> onShareMessage;
        internal Action<JoinMessage> onJoinMessage;
        internal Action<RoomUpdateMessage> onRoomUpdateMessage;
        internal Action<StreamControlAction> onStreamControlMessage;

        // Error string contains error about all enventual actions
        // If error string is emprty that means what all if fine or even no actions were taken in this tick/time-step
        internal string HandleMessage(Message msg) 
        {
            // These null checks run first so that neither the prefix stripping nor the stream
            // constructor sees a null Method or Payload.
            if (msg == null)
                return $"HandleMessage: Message is null";

            if (msg.Method == null)
                return $"HandleMessage: Message.Method is null";

            if (msg.Payload == null)
                return $"HandleMessage: Message.Payload is null";

            // This is the length of "Webcast". For example, "WebcastGiftMessage" becomes
            // "GiftMessage", so one switch covers both prefixed and bare names.
            const int HEADER_OFFSET = 7;

            string type = msg.Method;
            if (type.StartsWith("Webcast"))
                type = type.Substring(HEADER_OFFSET);

            // One stream per message is handed to whichever handler matches. It is not disposed
            // here.
            MemoryStream ms = new MemoryStream(msg.Payload);
            try
            {
                switch (type)
                {
                    case "GiftMessage": return HandleGiftMessage(ms);
                    case "MemberMessage": return HandleViewerActionMessage(ms); // viewer subs & viewer status
                    case "LikeMessage": return HandleLikeMessage(ms);
                    case "SocialMessage": return HandleSocialMessage(ms); // stream subs & stream share count*
                    case "ControlMessage": return HandleStreamControlMessage(ms);
                    case "RoomUserSeqMessage": return HandleRoomUpdateMessage(ms);
                    // Unrecognized types return null, which the caller cannot tell apart from
                    // success.
                    default: return null;
                }
            }
            catch (Exception e)
            {
                // The reported type is the stripped name, for example "GiftMessage" rather than
                // "WebcastGiftMessage".
                return $"HandleMessage: type {type}, unexpected error {e}";
            }
        }

        private string HandleGiftMessage(MemoryStream ms) 
        {
            TikTokLiveSharp.Models.Protobuf.Messages.GiftMessage msg = Serializer.Deserialize<TikTokLiveSharp.Models.Protobuf.Messages.GiftMessage>(ms);
            if (msg == null)
                return $"HandleGiftMessage: deserialized message is null";

            User pUser = ProtoUserToDecodedUser(msg.User);
            GiftMessage dMsg;
            // A nonzero RepeatEnd maps to streakEnd. Without a Gift descriptor, cost and type fall
            // back to 0 and streakEnd is true, so IsStreakGift is false for that message.
            if (msg.Gift != null)
                dMsg = new GiftMessage(
                    pUser,
                    msg.GiftId,
                    msg.RepeatCount,
                    msg.ComboCount,
                    msg.Gift.DiamondCount,
                    msg.Gift.Name ?? "null_gift_name",
                    msg.Gift.Type,
                    msg.RepeatEnd != 0
                );
            else
                dMsg = new GiftMessage(
                    pUser,
                    msg.GiftId,
                    msg.RepeatCount,
                    msg.ComboCount,
                    0,
                    "null_gift",
                    0,
                    true
                );

            onGiftMessage?.Invoke(dMsg);
            return null;
        }

        private string HandleViewerActionMessage(MemoryStream ms) 
        {
            MemberMessage msg = Serializer.Deserialize<MemberMessage>(ms);
            if (msg == null)
                return $"HandleViewerActionMessage: deserialized message is null";

            // Only actions 1 and 3 raise callbacks. Every other action value is ignored and still
            // returns null.
            switch (msg.Action) 
            {
                // viewer joins stream
                case 1:
                    onJoinMessage?.Invoke(new JoinMessage(ProtoUserToDecodedUser(msg.User)));
                    break;

                // viewers subscribe stream
                case 3:
                    onSubMessage?.Invoke(new SubscriptionMessage(ProtoUserToDecodedUser(msg.User)));
                    break;

                default: break;
            }
            return null;
        }

        private string HandleLikeMessage(MemoryStream ms) 
        {
            TikTokLiveSharp.Models.Protobuf.Messages.LikeMessage msg = Serializer.Deserialize<TikTokLiveSharp.Models.Protobuf.Messages.LikeMessage>(ms);
            if (msg == null)
                return $"HandleLikeMessage: deserialized message is null";

            // Total is passed before Count, matching the constructor's totalCount-then-count
            // order.
            onLikeMessage?.Invoke(new LikeMessage(ProtoUserToDecodedUser(msg.User), msg.Total, msg.Count));
            return null;
        }

        private string HandleSocialMessage(MemoryStream ms)
        {
            SocialMessage msg = Serializer.Deserialize<SocialMessage>(ms);
            if (msg == null)
                return $"HandleSocialMessage: deserialized message is null";

            // TikTok provide shares count in a header text -> pm_mt_guidance_viewer_0_share
            if (CheckOnShareByHeader(msg)) 
                return null;


            // This is reached only when the header gave no share count, so a header-matched
            // message never also fires a follow or a share.
            switch (msg.Action)
            {
                // viewer new follow stream (rest follows goes like 2 -> pm_main_follow_message_viewer_2)
                case 1: 
                    onFollowMessage?.Invoke(new FollowMessage(ProtoUserToDecodedUser(msg.Sender)));
                    break;

                // viewer shares stream  (rest shares goes like 2 -> pm_mt_guidance_share)
                case 3: 
                    var pUser = ProtoUserToDecodedUser(msg.Sender);
                    // This action counts as exactly one share.
                    onShareMessage?.Invoke(new ShareMessage(pUser, 1));
                    break;

                // default
                default: 
                    // Other actions fall back to matching the header's display text key.
                    return CheckUnknownSocialAction(msg);
            }
            return null;
        }

        // Sometimes pack count of shares in displayText.key fields
        private bool CheckOnShareByHeader(SocialMessage msg)
        {
            // Null-conditional access makes a missing Header or DisplayText behave like an empty
            // key.
            var key = msg.Header?.DisplayText?.Key;
            if (string.IsNullOrEmpty(key))
               return false;

            try
            {
                // Example: the key "pm_mt_guidance_viewer_5_share" captures "5" and raises a share
                // with count 5. A number too large for Int32 fails TryParse, and the method
                // returns false.
                var MatchRx = Regex.Match(key, "pm_mt_guidance_viewer_([0-9]+)_share");
                if (MatchRx.Success == false)
                    return false;

                var str = MatchRx.Groups[1].Value;
                if (Int32.TryParse(str, out int sharesCount)) 
                {
                    // The parsed count is paired with the sender, which can map to the null_user
                    // pair when Sender is missing.
                    var pUser = ProtoUserToDecodedUser(msg.Sender);
                    onShareMessage?.Invoke(new ShareMessage(pUser, sharesCount));
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // Any failure counts as no share found, so HandleSocialMessage goes on to its
                // action switch.
                return false;
            }
        }

        private string CheckUnknownSocialAction(SocialMessage msg)
        {
            var key = msg.Header?.DisplayText?.Key;
            if (string.IsNullOrEmpty(key))
                return null;

            try
            {
                // Known keys map to callbacks. Keys not listed are ignored and return null.
                switch (key)
                {
                    case "pm_main_follow_message_viewer_2":
                        onFollowMessage?.Invoke(new FollowMessage(ProtoUserToDecodedUser(msg.Sender)));
                        break;

                    case "pm_mt_guidance_share":
                        var pUser = ProtoUserToDecodedUser(msg.Sender);
                        onShareMessage?.Invoke(new ShareMessage(pUser, 1));
                        break;

                    case "pm_mt_join_message_other_viewer":
                        var pUser2 = ProtoUserToDecodedUser(msg.Sender);
                        onJoinMessage?.Invoke(new JoinMessage(pUser2));
                        break;

                    case "pm_mt_msg_viewer":
                        // Passes totalCount -1 and count 1, unlike HandleLikeMessage, which
                        // forwards the message's own Total and Count.
                        onLikeMessage?.Invoke(new LikeMessage(ProtoUserToDecodedUser(msg.Sender), -1, 1));
                        break;

                    default:
                        break;
                }
                return null;
            }
            catch (Exception e)
            {
                return $"CheckUnknownSocialAction: unexpected error {e}";
            }
        }

        private string HandleStreamControlMessage(MemoryStream ms)
        {
            ControlMessage msg = Serializer.Deserialize<ControlMessage>(ms);
            if (msg == null)
                return $"HandleStreamControlMessage: deserialized message is null";

            // The raw Action number is cast straight to StreamControlAction, so values with no
            // named member still pass through as that enum type.
            onStreamControlMessage?.Invoke((StreamControlAction) msg.Action);
            return null;
        }

        private string HandleRoomUpdateMessage(MemoryStream ms)
        {
            RoomUserSeqMessage msg = Serializer.Deserialize<RoomUserSeqMessage>(ms);
            if (msg == null)
                return $"HandleRoomUpdateMessage: deserialized message is null";

            // Only the Total viewer figure is forwarded.
            onRoomUpdateMessage?.Invoke(new RoomUpdateMessage(msg.Total));
            return null;
        }

        private User ProtoUserToDecodedUser(TikTokLiveSharp.Models.Protobuf.Objects.User user)
        {
            // Every path returns non-null strings. A missing user becomes the fixed "null_user"
            // pair, and missing fields get their own fallback text.
            if (user == null)
                return new User("null_user", "null_user");

            return new User(user.NickName ?? "null_username", user.DisplayId ?? "null_user_id");
        }
    }
}
