/*
 * Contract for reading a file's event lines, optionally clearing the file afterwards.
 */
namespace EventsIO.Interfaces
{
    public interface IEventsReader
    {
        string[] ReadAll(string path, bool isClearFile = true);
    }
}
