/*
 * Holds a game id, a platform id, a currency and a list of event strings together.
 */
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Service.DedicatedMods.Data
{
    public class EventsBatchBody
    {
        public string game_id;
        public List<string> events;
        public string platform_id;
        public string currency;
    }
}
