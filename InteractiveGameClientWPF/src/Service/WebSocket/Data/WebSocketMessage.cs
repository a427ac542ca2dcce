/*
 * Socket message envelope: a type tag, normally one of the three constants, plus a data string,
 * converted to and from JSON with Json.NET.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Service.WebSocket.Data;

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
        // A JSON "null" yields an empty message with both fields "", while malformed text throws.
        return JsonConvert.DeserializeObject<WebSocketMessage>(data) ?? new WebSocketMessage();
    }
}
