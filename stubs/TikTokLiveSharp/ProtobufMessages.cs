// Stand-in for the TikTokLiveSharp library (not served; TikTok is a server that can't be had): the
// protobuf-net contracts of the webcast frames the client's TikTok browser window decodes. Field
// numbers are this stand-in's own; frames made with these contracts decode with them.
using System.Collections.Generic;
using ProtoBuf;

namespace TikTokLiveSharp.Models.Protobuf.Objects
{
    [ProtoContract]
    public class User
    {
        [ProtoMember(1)] public string NickName { get; set; }
        [ProtoMember(2)] public string DisplayId { get; set; }
    }

    [ProtoContract]
    public class Text
    {
        [ProtoMember(1)] public string Key { get; set; }
    }

    [ProtoContract]
    public class Common
    {
        [ProtoMember(1)] public Text DisplayText { get; set; }
    }

    [ProtoContract]
    public class GiftStruct
    {
        [ProtoMember(1)] public string Name { get; set; }
        [ProtoMember(2)] public int Type { get; set; }
        [ProtoMember(3)] public int DiamondCount { get; set; }
    }
}

namespace TikTokLiveSharp.Models.Protobuf.Messages
{
    using TikTokLiveSharp.Models.Protobuf.Objects;

    [ProtoContract]
    public class PushFrame
    {
        [ProtoMember(1)] public string PayloadEncoding { get; set; }
        [ProtoMember(2)] public byte[] Payload { get; set; }
    }

    [ProtoContract]
    public class Response
    {
        [ProtoMember(1)] public List<Message> MessagesList { get; set; } = new List<Message>();
    }

    [ProtoContract]
    public class Message
    {
        [ProtoMember(1)] public string Method { get; set; }
        [ProtoMember(2)] public byte[] Payload { get; set; }
    }

    [ProtoContract]
    public class GiftMessage
    {
        [ProtoMember(1)] public User User { get; set; }
        [ProtoMember(2)] public GiftStruct Gift { get; set; }
        [ProtoMember(3)] public long GiftId { get; set; }
        [ProtoMember(4)] public long RepeatCount { get; set; }
        [ProtoMember(5)] public long ComboCount { get; set; }
        [ProtoMember(6)] public int RepeatEnd { get; set; }
    }

    [ProtoContract]
    public class MemberMessage
    {
        [ProtoMember(1)] public User User { get; set; }
        [ProtoMember(2)] public int Action { get; set; }
    }

    [ProtoContract]
    public class LikeMessage
    {
        [ProtoMember(1)] public User User { get; set; }
        [ProtoMember(2)] public long Count { get; set; }
        [ProtoMember(3)] public long Total { get; set; }
    }

    [ProtoContract]
    public class SocialMessage
    {
        [ProtoMember(1)] public Common Header { get; set; }
        [ProtoMember(2)] public User Sender { get; set; }
        [ProtoMember(3)] public int Action { get; set; }
    }

    [ProtoContract]
    public class ControlMessage
    {
        [ProtoMember(1)] public int Action { get; set; }
    }

    [ProtoContract]
    public class RoomUserSeqMessage
    {
        [ProtoMember(1)] public long Total { get; set; }
    }
}
