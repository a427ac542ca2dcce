/*
 * Read-only view of one event's five string fields; the parser leaves absent fields null.
 */
namespace EventsIO.Interfaces
{
    public interface IEventsData
    {
        string Username { get; }
        string Cost { get; }
        string EventID { get; }
        string Lang { get; }
        string ExtraInfo { get; }
    }
}
