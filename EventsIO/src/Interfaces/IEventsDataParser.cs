/*
 * Turns one line of key=value pairs into an event record.
 */
namespace EventsIO.Interfaces
{
    public interface IEventsDataParser
    {
        IEventsData ParseEvent(string s);
    }
}
