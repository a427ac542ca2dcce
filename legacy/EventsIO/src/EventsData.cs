/*
 * Holds one event's four text fields, settable only inside the assembly, and joins them with
 * spaces for log lines; unset fields print as empty.
 */
using EventsIO.Interfaces;

namespace EventsIO
{
    public class EventsData : IEventsData
    {
        public string UserName { get; internal set; }
        public string Cost { get; internal set; }
        public string EventID { get; internal set; }
        public string Lang { get; internal set; }

        public override string ToString()
        {
            return "EventsData: " + UserName + " " + Cost + " " + EventID + " " + Lang;
        }
    }
}
