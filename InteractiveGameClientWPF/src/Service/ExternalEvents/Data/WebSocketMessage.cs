/*
 * Represents a message with a type and a string payload, serialized to and from JSON with
 * Newtonsoft.Json. An object payload is stored as its own JSON text, so data carries nested JSON
 * as a string. FromJson does not throw: bad input is logged and a message with null fields is
 * returned.
 */
using HelperIO;
using Newtonsoft.Json;
using System;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class WebSocketMessage
    {
        /// <summary>
        /// JsonProperty puts these protected fields into the JSON, both when writing and when
        /// reading.
        /// </summary>
        [JsonProperty]
        protected string type = "";
        [JsonProperty]
        protected string data = "";

        /// <summary>
        /// Deserialization calls this constructor and matches its parameters by name to the type
        /// and data values.
        /// </summary>
        [JsonConstructor]
        public WebSocketMessage(string type, string data)
        {
            this.type = type;
            this.data = data;
        }

        public WebSocketMessage(string type, object obj)
        {
            this.type = type;
            // A null object, or a serialization that fails, leaves data at its initial value "".
            if(obj != null)
            {
                try
                {
                    data = JsonConvert.SerializeObject(obj);
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"WebSocketMessage->ctor error: {ex}");
                }
            }
        }

        public override string ToString()
        {
            // The result is the JSON of both fields, the same form that FromJson reads back.
            return JsonConvert.SerializeObject(this);
        }

        public static WebSocketMessage FromJson(string data)
        {
            try
            {
                return JsonConvert.DeserializeObject<WebSocketMessage>(data) ?? new WebSocketMessage(null, null);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"WebSocketMessage->FromJson error: {ex}");
                return new WebSocketMessage(null, null);
            }
        }
    }
}
