/*
 * Payload naming a game and one of its cost presets. It is built either from a CostData object to
 * send or parsed from an incoming JSON string, after which EventData holds the result.
 */
using HelperIO;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class ChangeCostPreset : BaseEventTwoWay<ChangeCostPreset.CostData>, IExternalEventDataToSend
    {
        public const string EVENT_ID = "change_cost";

        public ChangeCostPreset(CostData costData) : base() 
        {
            data = costData;
        }

        public ChangeCostPreset(string costData) : base()
        {
            InitFromJSON(costData);
        }

        public class CostData
        {
            public string gameId;
            public string presetId;
        }
    }
}
