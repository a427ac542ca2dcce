/*
 * Two-string envelope of type and data, converted to and from JSON with Newtonsoft.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Service
{
    public class WebSocketMessage
    {
        public const string TYPE_EVENT_MESSAGE = "event";
        public const string TYPE_CONFIG_MESSAGE = "config";
        public const string TYPE_PLUGIN_CONFIGS_MESSAGE = "plugin_configs";
        public string type = "";
        public string data = "";

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static WebSocketMessage FromJson(string data)
        {
            // A JSON null literal gives an empty message whose fields are "" instead of a null
            // result; malformed JSON still throws.
            return JsonConvert.DeserializeObject<WebSocketMessage>(data) ?? new WebSocketMessage();
        }
    }
}
