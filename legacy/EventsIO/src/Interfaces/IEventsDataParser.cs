/*
 * Contract for turning one stored event line into an event object.
 */
namespace EventsIO.Interfaces
{
    public interface IEventsDataParser
    {
        IEventsData ParseEvent(string s);
    }
}
