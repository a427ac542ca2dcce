/*
 * Declares reading JSON into class instances, from a string or a file.
 */
namespace ModHelper.Interfaces
{
    public interface IJsonUtil : IJsonUtils
    {
        T FromString<T>(string s) where T : class;

        T FromFile<T>(string path) where T : class;
    }
}
