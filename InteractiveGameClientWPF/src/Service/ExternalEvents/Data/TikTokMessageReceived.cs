/*
 * Payload for the tiktok_message_received event: the constructor copies its five values into
 * JsonProperty fields that the inherited ToJSON serializes.
 */
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Service.SMM;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class TikTokMessageReceived : BaseEventToSend, IExternalEventDataToSend
    {
        public const string EVENT_ID = "tiktok_message_received";
        [JsonProperty] protected string triggerType;
        [JsonProperty] protected int cost;
        [JsonProperty] protected int count;
        [JsonProperty] protected string username;
        [JsonProperty] protected string text;

        /// <summary>
        /// Text is optional; when it is omitted it stays null, and Newtonsoft's default settings
        /// still write it as a null field.
        /// </summary>
        public TikTokMessageReceived(string triggerType, int cost, int count, string username, string text = null)
        {
            this.triggerType = triggerType;
            this.cost = cost;
            this.count = count;
            this.username = username;
            this.text = text;
        }
    }
}
