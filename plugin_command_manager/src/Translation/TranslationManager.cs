/*
 * Loads a table from lang.json that maps each text key to a Text holding one string per language
 * code, parsed by TextConverter from a JSON object. GetTrans finds the key first, then the
 * language, falling back to English. For {"greet":{"en":"Hi","de":"Hallo"}}, GetTrans("greet"," DE
 * ") gives "Hallo" and GetTrans("greet","fr") gives "Hi". Every failure yields the string "ERROR".
 */
using System;
using System.IO;
using System.Collections.Generic;

using Newtonsoft.Json;

using utility_plugin.Interfaces;

namespace plugin_command_manager.Translation
{
    public class EventData
    {
        public string username;
        public int cost;
        public string eventId;
        public string langKey;

        public override string ToString()
        {
            return $"EventsData: username={username}, cost={cost}, eventID={eventId}, lang={langKey}";
        }
    }
    /// <summary>
    /// The attribute makes Json.NET use TextConverter wherever a Text appears, including as
    /// dictionary values.
    /// </summary>
    [JsonConverter(typeof(TextConverter))]
    struct Text
    {
        public const string ENGLISH_LANG_KEY = "en";
        public const string TEXT_ERROR = "ERROR";

        /// <summary>
        /// Null for default(Text); GetTrans then returns TEXT_ERROR.
        /// </summary>
        internal readonly Dictionary<string, string> transValues;

        public Text(Dictionary<string, string> translations)
        {
            transValues = translations;
        }

        /// <summary>
        /// The requested key is trimmed and lower-cased, with null meaning English, but stored keys
        /// are not normalised, so a JSON key "EN" never matches. A missing language falls back to
        /// English; a missing English entry or an empty value gives TEXT_ERROR.
        /// </summary>
        public string GetTrans(string langKey)
        {
            if (transValues == null)
                return TEXT_ERROR;

            var lang = langKey?.Trim()?.ToLowerInvariant() ?? ENGLISH_LANG_KEY;
            if (!transValues.ContainsKey(lang))
            {
                if (lang == ENGLISH_LANG_KEY)
                    return TEXT_ERROR;

                lang = ENGLISH_LANG_KEY;
                if (!transValues.ContainsKey(lang))
                    return TEXT_ERROR;
            }

            var text = transValues[lang];
            return string.IsNullOrEmpty(text) ? TEXT_ERROR : text;
        }
    }

    class TextConverter : JsonConverter
    {
        /// <summary>
        /// Writes one property per language; a value that is not a Text writes nothing.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is Text txt)
            {
                writer.WriteStartObject();
                if (txt.transValues != null)
                {
                    foreach (var pair in txt.transValues)
                    {
                        writer.WritePropertyName(pair.Key);
                        serializer.Serialize(writer, pair.Value);
                    }
                }
                writer.WriteEndObject();
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var trans = new Dictionary<string, string>();
            // A null or any other non-object token is consumed whole and yields an empty Text.
            if (reader.TokenType != JsonToken.StartObject)
            {
                reader.Skip();
                return new Text(trans);
            }

            // Reads name/value pairs until a token that is not a property name, normally
            // EndObject; a repeated language key keeps the last value.
            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.PropertyName)
                    break;

                var key = (string)reader.Value;
                if (!reader.Read())
                    break;

                trans[key] = serializer.Deserialize<string>(reader);
            }

            return new Text(trans);
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Text).IsAssignableFrom(objectType);
        }

        public override bool CanRead => true;
    }

    class TranslationManager : ITranslation
    {
        private Dictionary<string, Text> transDict;
        private readonly IPluginLogger logger;
        public TranslationManager(IPluginLogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// A missing file or bad JSON is logged and leaves transDict null, so every later GetTrans
        /// returns "ERROR"; JSON null content also ends there, because Count then throws.
        /// </summary>
        public void InitFromFile(string folderPath, string fname)
        {
            try
            {
                using (var fs = new StreamReader(Path.Combine(folderPath, fname)))
                {
                    var content = fs.ReadToEnd();
                    transDict = JsonConvert.DeserializeObject<Dictionary<string, Text>>(content);
                    logger.Log($"TranslationManager->InitFromFile loaded {transDict.Count} items");
                }
            }
            catch(Exception e)
            {
                logger.LogError($"TranslationManager->InitFromFile load: {e}");
                transDict = null;
            }
        }

        /// <summary>
        /// Same parsing as InitFromFile, but no count is logged on success.
        /// </summary>
        public void InitFromString(string data)
        {
            try
            {
                transDict = JsonConvert.DeserializeObject<Dictionary<string, Text>>(data);
            }
            catch (Exception e)
            {
                logger.LogError($"TranslationManager->InitFromString load: {e}");
                transDict = null;
            }
        }

        /// <summary>
        /// Returns the same "ERROR" text as Text.TEXT_ERROR, so callers cannot tell a missing key
        /// from a missing language.
        /// </summary>
        public string GetTrans(string key, string lang)
        {
            if (transDict == null)
            {
                logger.LogWarning("TranslationManager->GetTrans is null");
                return "ERROR";
            }

            if (key == null || !transDict.ContainsKey(key))
            {
                logger.LogWarning($"TranslationManager->GetTrans key {key} not found");
                return "ERROR";
            }

            return transDict[key].GetTrans(lang);
        }
    }
}
