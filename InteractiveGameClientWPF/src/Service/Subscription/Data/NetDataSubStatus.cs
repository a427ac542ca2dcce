/*
 * Subscription status response; isSub maps from the JSON key is_sub, and error maps by its own
 * name.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Service.Subscription.Data
{
    public class NetDataSubStatus
    {
        [JsonProperty("is_sub")]
        public bool isSub;
        public string error;
    }
}
