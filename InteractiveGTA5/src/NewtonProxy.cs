/*
 * Adapts Newtonsoft.Json to IJsonUtil: FromFile reads the whole file as text and hands it to
 * FromString, which deserializes with JsonConvert's default settings.
 */
using ModHelper.Interfaces;
using Newtonsoft.Json;
using System.IO;

namespace InteractiveGTA5
{
    class NewtonProxy : IJsonUtil
    {
        public T FromFile<T>(string path) where T : class
        {
            string txtData;
            using (StreamReader sr = new StreamReader(path))
            {
                txtData = sr.ReadToEnd();
            }
            return FromString<T>(txtData);
        }

        public T FromString<T>(string s) where T : class
        {
            return JsonConvert.DeserializeObject<T>(s);
        }
    }
}
