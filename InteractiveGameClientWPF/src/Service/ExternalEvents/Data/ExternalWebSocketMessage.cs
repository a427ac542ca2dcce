/*
 * Envelope for websocket traffic, pairing a type string with a data string. The data string is
 * itself JSON produced by a payload's ToJSON, so the payload is JSON nested inside the envelope's
 * JSON.
 */
using HelperIO;
using Newtonsoft.Json;
using System;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    public class ExternalWebSocketMessage
    {
        public string type = "";
        public string data = "";

        /// <summary>
        /// Json.NET uses this constructor when deserializing, matching the JSON keys type and data
        /// to the parameter names.
        /// </summary>
        [JsonConstructor]
        public ExternalWebSocketMessage(string type, string data)
        {
            this.type = type;
            this.data = data;
        }

        /// <summary>
        /// If obj is null or ToJSON throws, data keeps its initializer value, an empty string.
        /// </summary>
        public ExternalWebSocketMessage(string type, IExternalEventDataToSend obj)
        {
            this.type = type;
            if (obj != null)
            {
                try
                {
                    this.data = obj.ToJSON();
                }
                catch(Exception ex)
                {
                    HelperLog.LogWithConsole(string.Format("ExternalWebSocketMessage->ctor error: {0}", ex));
                }
            }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Never returns null. Both a failed parse and input that deserializes to null give a
        /// message whose type and data are null.
        /// </summary>
        public static ExternalWebSocketMessage FromJson(string data)
        {
            try
            {
                return JsonConvert.DeserializeObject<ExternalWebSocketMessage>(data) ?? new ExternalWebSocketMessage(null, (string)null);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(string.Format("ExternalWebSocketMessage->FromJson error: {0}", ex));
                return new ExternalWebSocketMessage(null, (string)null);
            }
        }

    }
}
