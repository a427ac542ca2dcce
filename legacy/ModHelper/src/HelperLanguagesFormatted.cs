using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace ModHelper
{
    /// <summary> Простой класс выбора перевода на основе json файла вида:
    /// "ключ": { "ru": "текст", "en": "text" }
    /// Менеджер работает в <see cref="System.String"/> ключами перевода и значениями языка.
    /// </summary>
    public class HelperLanguagesFormatted : ITranslation
    {
        private readonly Dictionary<string, Text> transDict;
        private readonly ILogger logger;
        private readonly string errorString = "trans_error";

        public HelperLanguagesFormatted(ILogger logger, string path = "langs.data")
        {
            this.logger = logger;
            try
            {
                path = Path.Combine(UtilitySettings.BaseFolder, path);

                // The file is read with the same json helper as settings; a missing file ends in
                // the catch with an empty table.
                var dict = UtilityJson.Generate(logger).FromFile<Dictionary<string, Text>>(path);
                // Re-wrapping makes key lookup case-insensitive; keys equal apart from case throw
                // and empty the whole table.
                transDict = new Dictionary<string, Text>(dict, StringComparer.OrdinalIgnoreCase);
                if (logger != null) logger.Log(string.Format("HelperLanguagesFormatted: found translates {0}", transDict.Count));
                // Every entry is logged on load, so large files produce long logs.
                foreach (var item in transDict)
                    if (logger != null) logger.Log($"key={item.Key}, ru={item.Value.ru}, en={item.Value.en}");
            }
            catch (Exception ex)
            {
                if (logger != null) logger.Log(string.Format("HelperLanguagesFormatted load error: {0}", ex));
                transDict = new Dictionary<string, Text>(StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary> Возвращает перевод указанного текста на указанный язык </summary>
        public string GetTrans(string key, Languages lang)
        {
            return GetTrans(key, lang.ToString());
        }

        /// <summary> Возвращает перевод указанного текста на указанный язык </summary>
        public string GetTrans(string key, string lang)
        {
            try
            {
                key = key.Trim();
                lang = lang.Trim();
                return transDict[key].GetTrans(lang);
            }
            catch (Exception ex)
            {
                if (logger != null) logger.Log(string.Format("HelperLanguagesFormatted key {0} lang {1}, error: {2}", key, lang, ex));
                return errorString;
            }
        }
    }
}
