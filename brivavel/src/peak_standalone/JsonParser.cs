using Newtonsoft.Json;
using System.IO;

namespace peak_standalone
{
    /// <summary>
    /// Deserializes with Newtonsoft defaults; the class constraint means a "null" JSON document
    /// yields null rather than throwing.
    /// </summary>
    internal sealed class JsonParser : ModHelper.Interfaces.IJsonUtils
    {
        /// <summary>
        /// Reads the whole file into memory before parsing; a missing file throws before any
        /// deserialization.
        /// </summary>
        public T FromFile<T>(string path) where T: class
        {
            // open a StreamReader of the file
            using (var stream = new StreamReader(path))
            {
                // deserialize the JSON
                return FromString<T>(stream.ReadToEnd());
            }
        }

        public T FromString<T>(string s) where T : class
        {
            // deserialize the JSON with the given type
            return JsonConvert.DeserializeObject<T>(s);
        }
    }
}
