/*
 * Localised UI text: ExistsLangs maps two-letter JSON language keys to display names and picks a
 * starting language from the OS culture, Text holds one string per key and resolves it against
 * Lang.Instance.CurrentLangJsonKey with English as fallback, and PluralText picks one of six Text
 * forms by per-language plural rules. TextConverter stores a Text as a flat JSON object and
 * upper-cases keys when reading, so they match the upper-case keys used for lookup. The current
 * language is read from the shared Lang instance on every call, so results change as soon as it
 * switches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.HelperUI
{
    public sealed class ExistsLangs
    {
        public const string ENGLISH = "ENGLISH";
        public const string RUSSIAN = "РУССКИЙ";
        public const string ENGLISH_JSON_KEY = "EN";
        public const string RUSSIAN_JSON_KEY = "RU";
        public const string UKRAINIAN_JSON_KEY = "UK";

        /// <summary>
        /// Single source of language data; LangsList and LangToJsonKeys are both derived from it,
        /// so adding a language here is enough for them.
        /// </summary>
        private static readonly Dictionary<string, string> JsonKeysToLang = new()
        {
            [ENGLISH_JSON_KEY] = ENGLISH, // english
            [RUSSIAN_JSON_KEY] = RUSSIAN, // русский
            [UKRAINIAN_JSON_KEY] = "УКРАЇНСЬКА", // українська
            ["ES"] = "ESPAÑOL", // español
            ["DE"] = "DEUTSCH", // deutsch
            ["KO"] = "한국어", // korean
            ["JA"] = "日本語" // japanese
        };

        /// <summary>
        /// Static field initializers run in textual order, so JsonKeysToLang is already filled when
        /// this list is built.
        /// </summary>
        public static readonly List<string> LangsList = JsonKeysToLang.Values.ToList();
        /// <summary>
        /// Reverse map from display name to JSON key, filled by the static constructor after the
        /// initializers; two keys sharing a display name would leave only the later one.
        /// </summary>
        public static readonly Dictionary<string, string> LangToJsonKeys = new();

        static ExistsLangs()
        {
            foreach (var item in JsonKeysToLang)
            {
                LangToJsonKeys[item.Value] = item.Key;
            }
        }

        public static bool IsValidLang(string lang) => LangsList.Contains(lang);

        /// <summary>
        /// Searches the map's values, that is the JSON keys, with ordinal comparison: "EN" is
        /// valid, "en" is not.
        /// </summary>
        public static bool IsValidJsonKey(string key) => LangToJsonKeys.ContainsValue(key);

        private static string SystemLangKey()
        {
            try
            {
                // InstalledUICulture is the culture the OS was installed with, not the user's
                // current UI culture; "ru" becomes "RU", while the invariant culture gives "IV",
                // which SystemLang then rejects.
                return CultureInfo.InstalledUICulture.TwoLetterISOLanguageName.ToUpperInvariant();
            }
            catch (Exception ex)
            {
                // A failure is only logged, and English is used.
                HelperIO.HelperLog.LogWithConsole($"Unexpected get system lang error: {ex}");
            }
            return ENGLISH_JSON_KEY;
        }

        /// <summary>
        /// Returns a display name, not a key: a Ukrainian system gives "UK" and then "УКРАЇНСЬКА",
        /// while "FR" is not in the table and falls through to ENGLISH.
        /// </summary>
        public static string SystemLang()
        {
            var key = SystemLangKey();

            if (IsValidJsonKey(key))
            {
                foreach (var item in LangToJsonKeys)
                {
                    if (item.Value == key)
                        return item.Key;
                }
            }
            return ENGLISH;
        }
    }

    /// <summary>
    /// Forms follow the zero/one/two/few/many/other categories; a form left unset is default(Text),
    /// whose null TransValues makes Trans return Tools.Error.
    /// </summary>
    public struct PluralText
    {
        public Text zero;
        public Text one;
        public Text two;
        public Text few;
        public Text many;
        public Text other;

        public Text GetText(int numberToDetectPlural)
        {
            Plural plural;

            // int.MinValue has no positive counterpart, so Math.Abs throws OverflowException for
            // it.
            int num = Math.Abs(numberToDetectPlural);
            string langKey = Lang.Instance.CurrentLangJsonKey;

            switch (langKey)
            {
                // These languages have no grammatical plural, so every number uses the other form.
                case "JA":
                case "ZH":
                case "KO":
                case "KM":
                case "VI":
                case "TH":
                case "ID":
                case "MS":
                case "MY":
                case "LO":
                    plural = Plural.Other;
                    break;
                case "RU":
                case "UK":
                case "BE":
                    {
                        // Russian-style rule on last digits: 1, 21 and 101 are one; 2–4 and 22–24
                        // are few; 11–14, 0, 5–20 and 25 are many.
                        int num10 = num % 10;
                        int num100 = num % 100;

                        if(num10 == 1 && num100 != 11)
                        {
                            plural = Plural.One;
                        }
                        else if (num10 >= 2 && num10 <= 4 && (num100 < 12 || num100 > 14))
                        {
                            plural = Plural.Few;
                        }
                        else
                        {
                            plural = Plural.Many;
                        }
                    }
                    break;
                // Same test as Russian, but the last category is Other, so these languages need
                // other filled rather than many.
                case "BS":
                case "SR":
                case "HR":
                    {
                        int num10 = num % 10;
                        int num100 = num % 100;

                        if (num10 == 1 && num100 != 11)
                        {
                            plural = Plural.One;
                        }
                        else if (num10 >= 2 && num10 <= 4 && (num100 < 12 || num100 > 14))
                        {
                            plural = Plural.Few;
                        }
                        else
                        {
                            plural = Plural.Other;
                        }
                    }
                    break;
                case "PL":
                    {
                        int num10 = num % 10;
                        int num100 = num % 100;

                        // Only exactly 1 is one here, so 21 falls through to many, while 22 is
                        // few.
                        if (num == 1)
                        {
                            plural = Plural.One;
                        }
                        else if (num10 >= 2 && num10 <= 4 && (num100 < 12 || num100 > 14))
                        {
                            plural = Plural.Few;
                        }
                        else
                        {
                            plural = Plural.Many;
                        }
                    }
                    break;
                case "SK":
                case "CS":
                    {
                        // Uses the whole number, not its last digit: 3 is few but 23 is other.
                        if (num == 1)
                        {
                            plural = Plural.One;
                        }
                        else if (num >= 2 && num <= 4)
                        {
                            plural = Plural.Few;
                        }
                        else
                        {
                            plural = Plural.Other;
                        }
                    }
                    break;
                case "LT":
                    {
                        int num10 = num % 10;
                        int num100 = num % 100;
                        // flag marks the teens 11–19, which are never one or few; 21 is one, 25 is
                        // few, 12 and 10 are other.
                        bool flag = num100 >= 11 && num100 <= 19;

                        if (num10 == 1 && !flag)
                        {
                            plural = Plural.One;
                        }
                        else if (num10 >= 2 && !flag)
                        {
                            plural = Plural.Few;
                        }
                        else
                        {
                            plural = Plural.Other;
                        }
                    }
                    break;
                case "LV":
                    {
                        int num10 = num % 10;
                        int num100 = num % 100;

                        // Numbers ending in 0 or in 11–19 take the zero form: 0, 10 and 13 are
                        // zero, 21 is one, 22 is other.
                        if (num10 == 0 || (num100 >= 11 && num100 <= 19))
                        {
                            plural = Plural.Zero;
                        }
                        else if (num10 == 1 && num100 != 11)
                        {
                            plural = Plural.One;
                        }
                        else
                        {
                            plural = Plural.Other;
                        }
                    }
                    break;
                case "MO":
                case "RO":
                    {
                        if (num == 1)
                        {
                            plural = Plural.One;
                        }
                        else if (num == 0 || ((num % 100) >= 1 && (num % 100) <= 19))
                        {
                            plural = Plural.Few;
                        }
                        else
                        {
                            plural = Plural.Other;
                        }
                    }
                    break;
                case "SL":
                    {
                        int num100 = num % 100;

                        // Only the last two digits count: 101 is one, 102 two, 103 few, 5 and 111
                        // other.
                        if (num100 == 1)
                        {
                            plural = Plural.One;
                        }
                        else if(num100 == 2)
                        {
                            plural = Plural.Two;
                        }
                        else if (num100 == 3 || num100 == 4)
                        {
                            plural = Plural.Few;
                        }
                        else
                        {
                            plural = Plural.Other;
                        }
                    }
                    break;
                case "IW":
                case "HE":
                    {
                        // Hebrew is keyed both as "IW" and "HE"; 1 is one, 2 is two, everything
                        // else other.
                        if (num == 1)
                        {
                            plural = Plural.One;
                        }
                        else if (num == 2)
                        {
                            plural = Plural.Two;
                        }
                        else
                        {
                            plural = Plural.Other;
                        }
                    }
                    break;
                case "HY":
                case "FR":
                    {
                        // Here 0 joins 1 in the one form.
                        plural = num <= 1 ? Plural.One : Plural.Other;
                    }
                    break;

                // english, italian, german, portuguese, spanish, etc
                default: 
                    {
                        // Any key not listed above, including 0 as other, only exactly 1 is one.
                        plural = num == 1 ? Plural.One : Plural.Other;
                    }
                    break;
            }

            // Every branch above assigns one of the six listed values; the discard arm only covers
            // any other Plural value.
            return plural switch
            {
                Plural.Zero => zero,
                Plural.One => one,
                Plural.Two => two,
                Plural.Few => few,
                Plural.Many => many,
                Plural.Other => other,
                _ => Lang.ErrorText
            };
        }
    }

    /// <summary>
    /// Ties every Text to TextConverter for Json.NET, whether top-level or nested in another
    /// object.
    /// </summary>
    [JsonConverter(typeof(TextConverter))]
    public readonly struct Text
    {
        /// <summary>
        /// Keys are expected upper-case, as in "EN", to match CurrentLangJsonKey; the dictionary
        /// passed in is stored by reference, so later changes to it show through.
        /// </summary>
        public Dictionary<string, string> TransValues { get; }

        public Text(Dictionary<string, string> translations)
        {
            // Null becomes an empty map, but default(Text) never runs this constructor and keeps
            // null, which Trans checks for.
            TransValues = translations ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Always adds RU and UK, even as empty strings, so an untranslated entry shows "" instead
        /// of falling back to English; a single-argument call binds to the overload below, which C#
        /// prefers over one with unfilled optional parameters.
        /// </summary>
        public static Text GenerateTextFrom(string en = "", string ru = "", string uk = "")
        {
            Dictionary<string, string> transValues = new ()
            {
                ["EN"] = en,
                ["RU"] = ru,
                ["UK"] = uk
            };

            return new Text(transValues);
        }

        public static Text GenerateTextFrom(string en)
        {
            Dictionary<string, string> transValues = new()
            {
                ["EN"] = en
            };

            return new Text(transValues);
        }

        public string Trans
        {
            get
            {
                if (TransValues == null)
                {
                    return Tools.Error;
                }

                // Tries the current key, then English, then gives Tools.Error: current "DE" with
                // only {EN: "Start"} yields "Start".
                string curKey = Lang.Instance.CurrentLangJsonKey;

                bool hasValue = TransValues.ContainsKey(curKey);

                // fallback to english if current lang key is not found
                if (!hasValue)
                {
                    // When English itself is missing there is nothing left to fall back to.
                    if (curKey == ExistsLangs.ENGLISH_JSON_KEY)
                        return Tools.Error;

                    curKey = ExistsLangs.ENGLISH_JSON_KEY;
                    hasValue = TransValues.ContainsKey(curKey);
                }

                if (!hasValue)
                    return Tools.Error;

                return TransValues[curKey];
            }
        }

        /// <summary>
        /// "%number%" is not a substring of "%number2%", so replacing the first never breaks the
        /// second.
        /// </summary>
        private const string TEMPLATE_NUMBER = "%number%";
        private const string TEMPLATE_NUMBER2 = "%number2%";

        /// <summary>
        /// string.Replace is ordinal and treats a null replacement as empty; an error result has no
        /// placeholder and comes back unchanged.
        /// </summary>
        public string TransWithURL(string url)
            => Trans.Replace("%url%", url);

        public string TransWithDiscordURL()
            => TransWithURL(InteractiveGameClientWPF.Feature.CommonSettingsVM.DiscordInviteURL);

        public string TransWithFileName(string fname)
            => Trans.Replace("%filename%", fname);

        public string TransWithName(string name)
            => Trans.Replace("%name%", name);

        public string TransWithId(string id)
            => Trans.Replace("%id%", id);

        public string TransWithNumber(int number)
            => Trans.Replace(TEMPLATE_NUMBER, number.ToString());

        public string TransWithNumberRange(int number, int number2)
            => Trans.Replace(TEMPLATE_NUMBER, number.ToString()).Replace(TEMPLATE_NUMBER2, number2.ToString());

        /// <summary>
        /// Two keys differing only in case, or a null map, make ToDictionary throw.
        /// </summary>
        public Dictionary<string, string> GetLowerKeysTrans()
            => TransValues.ToDictionary(item => item.Key.ToLowerInvariant(), item => item.Value);
    }

    public class TextConverter : Newtonsoft.Json.JsonConverter
    {
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            // Written as a flat object such as {"EN": "...", "RU": "..."}; a default Text writes
            // {}.
            if (value is Text text)
            {
                writer.WriteStartObject();
                if(text.TransValues != null)
                {
                    foreach (var item in text.TransValues)
                    {
                        writer.WritePropertyName(item.Key);
                        // Values go through the serializer so escaping and null strings are
                        // handled as JSON.
                        serializer.Serialize(writer, item.Value);
                    }
                }
                writer.WriteEndObject();
            }
        }
        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            var transValues = new Dictionary<string, string>();

            // A null or any other non-object token is consumed whole and yields an empty Text.
            if (reader.TokenType != Newtonsoft.Json.JsonToken.StartObject)
            {
                reader.Skip();
                return new Text(transValues);
            }

            // Reads name/value pairs until a token other than a property name, normally the
            // closing EndObject, which leaves the reader where Json.NET expects after a converter.
            while (reader.Read())
            {
                if (reader.TokenType != Newtonsoft.Json.JsonToken.PropertyName)
                    break;

                // Upper-cased so "en" in a file matches the "EN" lookup key; a later duplicate key
                // overwrites an earlier one.
                var key = ((string)reader.Value).ToUpperInvariant();

                if (!reader.Read())
                    break;

                // A JSON null becomes a null entry, which Trans then returns as null rather than
                // the fallback.
                transValues[key] = serializer.Deserialize<string>(reader);
            }
            return new Text(transValues);
        }
        public override bool CanConvert(Type objectType)
        {
            return typeof(Text).IsAssignableFrom(objectType);
        }
        public override bool CanRead => true;
    }
}
