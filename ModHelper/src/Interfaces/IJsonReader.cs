namespace ModHelper.Interfaces
{
    /// <summary>
    /// Provide facilities for reading json text from string or file.
    /// </summary>
    public interface IJsonReader
    {
        /// <summary>
        /// Read json from file to specified type.
        /// </summary>
        T FromFile<T>(string path) where T : class;

        /// <summary>
        /// Read json from string to specified type.
        /// </summary>
        T FromString<T>(string s) where T : class;
    }
}
