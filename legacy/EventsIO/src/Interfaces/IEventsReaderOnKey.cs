/*
 * Contract for processing given lines, or a file's lines, all at once.
 */
namespace EventsIO.Interfaces
{
    public interface IEventsReaderOnKey : IEventsReader
    {
        void ProcessAllOnKey(string[] events);
        void ReadAndProcessAllOnKey(string path, bool isClearFile = true);
    }
}
