/*
 * The base contract reads a file into lines and can clear it. The on-key variant processes a batch
 * in one call, while the on-frame variant spreads processing over repeated calls given elapsed
 * time dt.
 */
namespace EventsIO.Interfaces
{
    public interface IEventsReader
    {
        string[] ReadAll(string path, bool isClearFile = true);
    }


    public interface IEventsReaderOnFrame : IEventsReader
    {
        void SetEventsToProcess(string[] events);
        bool IsProcessEnd();
        void ProcessAllWithDelayOnFrame(float dt);
        void ReadAndProcessAllWithDelayOnFrame(float dt);
    }

    public interface IEventsReaderOnKey : IEventsReader
    {
        void ProcessAllOnKey(string[] events);
        void ReadAndProcessAllOnKey(string path, bool isClearFile = true);
    }
}
