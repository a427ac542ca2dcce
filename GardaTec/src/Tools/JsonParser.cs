/*
 * Implements the helper library's JSON interface with Newtonsoft.Json: FromFile reads the whole
 * file as text and passes it to FromString for deserializing.
 */
using System.IO;
using Newtonsoft.Json;
using ModHelper.Interfaces;

namespace GardaTec.Tools
{
    class JsonParser : IJsonUtil
    {
        public T FromFile<T>(string path) where T : class
        {
            using (StreamReader reader = new StreamReader(path))
            {
                var s = reader.ReadToEnd();
                return FromString<T>(s);
            }
        }

        public T FromString<T>(string s) where T : class
        {
            return JsonConvert.DeserializeObject<T>(s);
        }
    }
}
