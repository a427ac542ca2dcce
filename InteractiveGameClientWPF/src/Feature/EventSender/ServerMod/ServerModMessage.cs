/*
 * Holds one JSON message for the server link: an integer version, an id, a type and a data string.
 * ToString serializes it and FromJson parses it back, both through Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature.EventSender.ServerMod
{
    public class ServerModMessage
    {
        public int version;
        public string id;
        public string type;
        public string data;

        public ServerModMessage()
        {
        }

        /// <summary>
        /// Gives each new message a fresh GUID string as id, which the sender later matches against
        /// the server's reply.
        /// </summary>
        public ServerModMessage(int version, string type, string data)
        : this(version, Guid.NewGuid().ToString(), type, data)
        {
        }

        public ServerModMessage(int version, string id, string type, string data)
        {
            this.version = version;
            this.id = id;
            this.type = type;
            this.data = data;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ServerModMessage FromJson(string data)
        {
            return JsonConvert.DeserializeObject<ServerModMessage>(data);
        }
    }
}
