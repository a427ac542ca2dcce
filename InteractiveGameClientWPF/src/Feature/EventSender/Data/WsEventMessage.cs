/*
 * Plain message types converted to and from JSON with Json.NET: public fields map to JSON keys by
 * name, ToString serializes the object, and the static FromJson methods deserialize it.
 * VersionedMessage is an envelope whose data field is a string, so any message nested inside it
 * travels as an escaped JSON string.
 */
using Newtonsoft;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature.EventSender.Data
{
    /// <summary>
    /// Message from ServerMod (WebSockets) for defining random mode
    /// !! Warning! It must be the same as ModeMessage from ServerMod, which put in json
    /// </summary>
    class ModeMessage_ModesInfo
    {
        /// <summary>
        /// Is null after FromJson when the JSON has no modes key; renaming this field changes the
        /// JSON key.
        /// </summary>
        public ModeData[] modes;

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Json.NET throws on malformed JSON and returns null for the literal null.
        /// </summary>
        public static ModeMessage_ModesInfo FromJson(string data)
        {
            return JsonConvert.DeserializeObject<ModeMessage_ModesInfo>(data);
        }
    }

    /// <summary>
    /// !! Warning! It must be the same as ModeMessage from ServerMod, which put in json
    /// </summary>
    class ModeData
    {
        public string id;
        public int version;
    }

    class ConstructEventData
    {
        public string eventId;
        public string[] commands;
        public string username;
        public string notifyText;
        public int cost;

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ConstructEventData FromJson(string data)
        {
            return JsonConvert.DeserializeObject<ConstructEventData>(data);
        }
    }

    /// <summary>
    /// Unlike the other types here, it has no ToString or FromJson helpers.
    /// </summary>
    public class RawEventData
    {
        public string username;
        public int cost;
        public string eventId;
    }

    class ModeMessage_StartData
    {
        public string modeConfig;

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ModeMessage_StartData FromJson(string data)
        {
            return JsonConvert.DeserializeObject<ModeMessage_StartData>(data);
        }
    }

    public class VersionedMessage
    {
        public int version;
        public string type = "";
        public string data = "";
        public string targetMode = "";

        /// <summary>
        /// Because there is no parameterless constructor, Json.NET calls this one during FromJson
        /// and matches JSON keys to the parameter names.
        /// </summary>
        public VersionedMessage(int version, string type = "", string data = "", string targetMode = "")
        {
            this.version = version;
            this.type = type;
            this.data = data;
            this.targetMode = targetMode;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static VersionedMessage FromJson(string data)
        {
            return JsonConvert.DeserializeObject<VersionedMessage>(data);
        }
    }
}
