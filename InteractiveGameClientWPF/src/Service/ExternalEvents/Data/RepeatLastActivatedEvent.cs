/*
 * Holds only the event id; it carries no payload and no serializer.
 */
namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class RepeatLastActivatedEvent
    {
        public const string EVENT_ID = "repeat_last_activated_event";
    }
}
