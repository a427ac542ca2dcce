/*
 * Payload for the dashboard_info event carrying a bit count and a donator name, both serialized
 * through their JsonProperty fields by the inherited ToJSON.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class DashboardInfo : BaseEventToSend, IExternalEventDataToSend
    {
        public const string EVENT_ID = "dashboard_info";

        [JsonProperty] protected int bits;
        [JsonProperty] protected string donator;

        public DashboardInfo(int bits, string donator)
        {
            this.bits = bits;
            this.donator = donator;
        }
    }
}
