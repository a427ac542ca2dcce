/*
 * Implements IJsonUtils with Newtonsoft.Json: FromFile reads the whole file as text and hands it
 * to FromString, which deserializes it into T.
 */
using ModHelper.Interfaces;
using Newtonsoft.Json;
using System.IO;

namespace brivavel {
  internal sealed class JsonParser : IJsonUtils {
    public T FromFile<T>(string path) where T : class {
      using (var reader = new StreamReader(path))
      {
        var json = reader.ReadToEnd();
        return FromString<T>(json);
      }
    }

    public T FromString<T>(string s) where T : class {
      var result = JsonConvert.DeserializeObject<T>(s);
      return result;
    }
  }
}
