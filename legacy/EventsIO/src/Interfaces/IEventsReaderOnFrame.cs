/*
 * Contract for time-driven processing: load lines, check whether the loaded batch is finished, and
 * advance delivery each frame.
 */
namespace EventsIO.Interfaces
{
    public interface IEventsReaderOnFrame : IEventsReader
    {
        void SetEventsToProcess(string[] events);
        bool IsProcessEnd();
        void ProcessAllWithDelayOnFrame(float dt);

        void ReadAndProcessAllWithDelayOnFrame(float dt);
    }
}
