using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
namespace ModHelper
{
    /// <summary> Основная информация для хранения переводов </summary>
    public class Text
    {
        /// <summary> Текст для русского на выходе </summary>
        public string ru;

        /// <summary> Текст для английского на выходе </summary>
        public string en;

        public Text(string ru, string en)
        {
            this.ru = ru;
            this.en = en;
        }

        public Text() { }

        /// <summary>
        /// Возвращает вариант текста для указанного языка
        /// </summary>
        public string GetTrans(Languages lang)
        {
            return lang == Languages.en ? en : ru;
        }

        /// <summary>
        /// Возвращает вариант текста для указанного языка
        /// </summary>
        public string GetTrans(string lang)
        {
            // Unlike the enum overload, any unrecognised or null language name falls back to
            // English.
            return GetLangFromAppLang(lang) == Languages.ru ? ru : en;
        }

        private Languages GetLangFromAppLang(string lang)
        {
            // Null-conditional keeps a null lang from throwing, so it reaches the English default.
            lang = lang?.Trim()?.ToLower();
            if (lang == "ru" || lang == "russian" || lang == "rus" || lang == "русский" || lang == "ру" || lang == "рус") return Languages.ru;
            return Languages.en;
        }
    }

    /// <summary> Простой класс выбора перевода на основе файла вида:
    /// ключ=текст_ru%lang%текст_en
    /// Чтобы не пускать в класс лишние зависимости, менеджер работает в <see cref="System.String"/> ключами перевода и значениями языка.
    /// </summary>
    public class HelperLanguages : ITranslation
    {
        private readonly Dictionary<string, Text> transDict;
        private readonly ILogger logger;
        private readonly string errorString = "trans_error";

        public HelperLanguages(ILogger logger, string path = "langs.data")
        {
            this.logger = logger;
            try
            {
                // Relative paths resolve under the mod data folder, e.g. "langs.data" becomes
                // "ChaosTricks_InteractiveModData/langs.data".
                path = Path.Combine(UtilitySettings.BaseFolder, path);
                IDictManager dictConverter = new HelperDictManager(logger);
                using (var fStream = new StreamReader(path))
                {
                    string data = fStream.ReadToEnd();
                    Dictionary<string, string> source = dictConverter.ParseDict(data);
                    // transDict is assigned only when parsing succeeds; any read or parse failure
                    // leaves it to the catch, which sets an empty dictionary so lookups never hit
                    // null.
                    transDict = GetTransDict(source);
                }
                if (logger != null) logger.Log(string.Format("HelperLanguages: found translates {0}", transDict.Count));
            }
            catch (Exception ex)
            {
                if (logger != null) logger.Log(string.Format("HelperLanguages load error: {0}", ex));
                transDict = new Dictionary<string, Text>(StringComparer.OrdinalIgnoreCase);
            }
        }

        private Dictionary<string, Text> GetTransDict(Dictionary<string, string> source)
        {
            Dictionary<string, Text> dict = new Dictionary<string, Text>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in source)
            {
                //%lang%
                var valuesArr = pair.Value.Split(new string[] { "%lang%" }, StringSplitOptions.RemoveEmptyEntries);
                // Exactly two parts are required: "a%lang%b" is accepted, "a%lang%b%lang%c" is
                // logged and skipped.
                if (valuesArr == null || valuesArr.Length != 2)
                {
                    if (logger != null) logger.Log(string.Format("HelperLanguages parse item error: {0}", pair));
                    continue;
                }
                string ru = valuesArr[0];
                string en = valuesArr[1];
                // Keys are case-insensitive; a duplicate differing only in case throws and aborts
                // the whole load into the catch.
                dict.Add(pair.Key, new Text(ru, en));
            }
            return dict;
        }

        /// <summary> Возвращает перевод указанного текста на указанный язык </summary>
        public string GetTrans(string key, Languages lang)
        {
            // Enum names are "ru"/"en", which the string overload recognises.
            return GetTrans(key, lang.ToString());
        }

        /// <summary> Возвращает перевод указанного текста на указанный язык </summary>
        public string GetTrans(string key, string lang)
        {
            try
            {
                // A null key or lang throws here and returns the error string.
                key = key.Trim();
                lang = lang.Trim();
                return transDict[key].GetTrans(lang);
            }
            catch (Exception ex)
            {
                if (logger != null) logger.Log(string.Format("HelperLanguages key {0} lang {1}, error: {2}", key, lang, ex));
                // Missing keys return this marker text rather than null, so callers can display it
                // directly.
                return errorString;
            }
        }
    }
}
