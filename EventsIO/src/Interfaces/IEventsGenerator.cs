/*
 * Callers set each field of an event, then Generate returns the serialized line.
 */
namespace EventsIO.Interfaces
{
    public interface IEventsGenerator
    {
        void SetUsername(string s);
        void SetEventID(string s);
        void SetCost(string s);
        void SetLang(string s);
        void SetExtraInfo(string s);
        string Generate();
    }
}
