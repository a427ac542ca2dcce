/*
 * Turns any derived event object into a JSON string using Newtonsoft's default settings.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class BaseEventToSend
    {
        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
