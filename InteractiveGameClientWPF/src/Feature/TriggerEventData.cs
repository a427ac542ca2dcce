/*
 * Pairs an event ID with the ID of its category.
 */
namespace InteractiveGameClientWPF.Feature
{
    public class TriggerEventData
    {
        public string EventID { get; set; }
        public string CategoryID { get; set; }
    }
}
