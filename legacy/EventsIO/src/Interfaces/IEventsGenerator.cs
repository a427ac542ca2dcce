/*
 * Contract for collecting an event's four fields, then producing one stored line.
 */
namespace EventsIO.Interfaces
{
    public interface IEventsGenerator
    {
        void SetUserName(string s);
        void SetEventID(string s);
        void SetCost(string s);
        void SetLang(string s);

        string Generate();
    }
}
