/*
 * Loads a two-level table, text key to language code to text, from JSON through an IJsonReader and
 * returns the text for a key in a requested language. Outer keys ignore case. A language missing
 * for a key falls back to "en". If "en" is also missing, or the key, table or arguments cannot be
 * used, the caller's resultOnError comes back. One of the Init methods must run first; a failed
 * load leaves the table null, and every lookup then returns resultOnError with an error log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModHelper.Interfaces;

namespace ModHelper
{
    public class TranslationManager : ITranslation
    {
        protected Dictionary<string, Dictionary<string, string>> transDict;
        protected readonly ILogger logger;
        public bool isLogOnlyEnItems = false;
        public bool isSuppressLogItems = true;
    
        public TranslationManager(ILogger logger) => this.logger = logger;
        
        public virtual void InitFromFile(string path, IJsonReader reader)
        {
            try
            {
                var loadedData = reader.FromFile<Dictionary<string, Dictionary<string, string>>>(path);
                // Only the outer dictionary gets the case-insensitive comparer; the inner
                // per-language dictionaries stay as the reader built them.
                transDict = new Dictionary<string, Dictionary<string, string>>(loadedData, StringComparer.OrdinalIgnoreCase);
                PrintLoadedTexts();
            }
            catch (Exception e)
            {
                logger?.LogError($"{nameof(TranslationManager)}->{nameof(InitFromFile)} load: {e}");
                transDict = null;
            }
        }
        
        public virtual void InitFromString(string data, IJsonReader reader)
        {
            try
            {
                var loadedData = reader.FromString<Dictionary<string, Dictionary<string, string>>>(data);
                transDict = new Dictionary<string, Dictionary<string, string>>(loadedData, StringComparer.OrdinalIgnoreCase);
                PrintLoadedTexts();
            }
            catch (Exception e)
            {
                logger?.LogError($"{nameof(TranslationManager)}->{nameof(InitFromString)} load: {e}");
                transDict = null;
            }
        }

        protected virtual void PrintLoadedTexts()
        {
            if (transDict == null)
            {
                logger?.LogWarn($"{nameof(TranslationManager)}->{nameof(PrintLoadedTexts)}: {nameof(transDict)} null");
                return;
            }
            logger?.LogInfo($"{nameof(TranslationManager)}->{nameof(PrintLoadedTexts)}: found translates {transDict.Count}");
            // With the default of true only the count is logged; set it to false to list each key
            // at debug level.
            if (isSuppressLogItems) return;
            if(logger == null) return;
            foreach (var item in transDict)
            {
                if (isLogOnlyEnItems)
                {
                    // A key that has only "de" logs en=-- missed --.
                    logger.LogDebug($"key={item.Key}, en={GetTransValue(item.Value, "en", "-- missed --")}");
                }
                else
                {
                    var values = item.Value.Select(i => $"{i.Key}={i.Value}");
                    logger.LogDebug($"key={item.Key}, translations: {string.Join(",", values)}");
                }
            }
        }
        
        public virtual void InitFromFile(string path) => InitFromFile(path, new JsonReader(logger));

        public virtual void InitFromString(string data) => InitFromString(data, new JsonReader(logger));

        /// <summary>
        /// The enum member's name is used as the language code, and GetTransValue lower-cases it.
        /// </summary>
        public virtual string GetTrans(string key, Languages lang) => GetTrans(key, lang.ToString());

        public virtual string GetTrans(string key, string lang) => GetTrans(key, lang, "missed_text");

        public virtual string GetTrans(string key, string lang, string resultOnError = "missed_text")
        {
            try
            {
                key = key.Trim();
                lang = lang.Trim();
                // An unknown key, a null table, or a null key or lang throws here and is logged as
                // an error before resultOnError is returned.
                return GetTransValue(transDict[key], lang, resultOnError);
            }
            catch (Exception e)
            {
                logger?.LogError($"{nameof(TranslationManager)}->{nameof(GetTrans)} key {key} lang {lang}, error: {e}");
                return resultOnError;
            }
        }
        
        protected virtual string GetTransValue(Dictionary<string, string> values, string lang, string resultOnError)
        {
            if (values == null)
            {
                return resultOnError;
            }
            // Because of this lower-casing, an inner key is only found if it is lower-case or the
            // inner dictionary ignores case; ToLower here uses the current culture.
            lang = lang?.Trim()?.ToLower();
            if (lang == "en")
            {
                if (!values.ContainsKey(lang))
                {
                    return resultOnError; // no default values
                }
                return values[lang];
            }
            else
            {
                // For values {"en":"Hi"}, lang "de" returns "Hi". For {"fr":"Salut"}, it recurses
                // with "en", finds nothing and returns resultOnError. The recursion goes at most
                // one level deep, because the "en" branch never recurses.
                if (lang == null || !values.ContainsKey(lang))
                {
                    return GetTransValue(values, "en", resultOnError);
                }
                return values[lang];
            }
        }
    }
}
