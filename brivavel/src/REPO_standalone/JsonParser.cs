/*
 * Implements IJsonUtil with Newtonsoft.Json: FromFile reads the whole file as text, and FromString
 * deserializes that text into T.
 */
using ModHelper.Interfaces;
using Newtonsoft.Json;
using System.IO;

namespace REPO_standalone
{
    internal sealed class JsonParser : IJsonUtil
    {
        public T FromFile<T>(string path) where T : class
        {
            using (StreamReader streamReader = new StreamReader(path))
                return FromString<T>(streamReader.ReadToEnd());
        }

        public T FromString<T>(string s) where T : class
        {
            return JsonConvert.DeserializeObject<T>(s);
        }
    }
}
