/*
 * Read-only view of an event's four text fields, as callbacks receive them.
 */
namespace EventsIO.Interfaces
{
    public interface IEventsData
    {
        string UserName { get; }
        string Cost { get; }
        string EventID { get; }
        string Lang { get; }
    }
}
