/*
 * Holds bilingual Text entries deserialized through JsonUtils, loaded by InitFromFile or
 * InitFromString into a case-insensitive table that subclasses can reach. A failed load sets the
 * table to null, and lookups then return the sentinel 'trans_error' with a warning until a later
 * load succeeds. After each successful load, CheckLoadedDict logs the count and, if item logging
 * is enabled, every entry.
 */
using System;
using System.Collections.Generic;
using ModHelper.Interfaces;

namespace ModHelper
{
	public class HelperLanguagesFormatted : ITranslation
	{
		protected Dictionary<string, Text> transDict;
		protected readonly IDebugLogger logger;
		protected readonly string errorString = "trans_error";
		/// <summary>
		/// Matters only when item logging is on: true logs just the English text of each entry.
		/// </summary>
		public bool isLogOnlyEnItems = false;
		/// <summary>
		/// Defaults to true, so loaded entries are not listed one by one.
		/// </summary>
		public bool isSuppressLogItems = true;

		public HelperLanguagesFormatted(IDebugLogger logger = null)
		{
			this.logger = logger;
		}

		/// <summary>
		/// A relative path is resolved against UtilitySettings.BaseFolder before loading.
		/// </summary>
		public HelperLanguagesFormatted(IDebugLogger logger, string path) : this(logger)
		{
			InitFromFile(System.IO.Path.Combine(UtilitySettings.BaseFolder, path));
		}

		public virtual void InitFromFile(string path) {
			try
			{
				var dict = JsonUtils.Generate(logger).FromFile<Dictionary<string, Text>>(path);
				// Copying re-keys the parsed table so keys ignore case; a null result or keys that
				// differ only by case throw, and the table becomes null.
				transDict = new Dictionary<string, Text>(dict, StringComparer.OrdinalIgnoreCase);
				CheckLoadedDict();
			}
			catch (Exception e)
			{
				logger?.LogError($"HelperLanguagesFormatted InitFromFile load: {e}");
				transDict = null;
			}
		}

		public virtual void InitFromString(string data) {
			try
			{
				var dict = JsonUtils.Generate(logger).FromString<Dictionary<string, Text>>(data);
				transDict = new Dictionary<string, Text>(dict, StringComparer.OrdinalIgnoreCase);
				CheckLoadedDict();
			}
			catch (Exception e)
			{
				logger?.LogError($"HelperLanguagesFormatted InitFromString load: {e}");
				transDict = null;
			}
		}


		protected virtual void CheckLoadedDict() {
			if (transDict == null)
			{
				logger?.LogWarning($"HelperLanguagesFormatted: transDict null");
				return;
			}

			logger?.LogInfo($"HelperLanguagesFormatted: found translates {transDict.Count}");

			if(!isSuppressLogItems && logger != null) {
				foreach (var i in transDict) {
					if (isLogOnlyEnItems) {
						logger.LogDebugInfo("key=" + i.Key + ", en=" + i.Value.en);
					}
					else { 
						logger.LogDebugInfo("key=" + i.Key + ", ru=" + i.Value.ru + ", en=" + i.Value.en);
					}
				}
			}
		}

		public virtual string GetTrans(string key, Languages lang) {
			return GetTrans(key, lang.ToString());
		}

		public virtual string GetTrans(string key, string lang) {
			if (transDict == null) {
				logger?.LogWarning($"HelperLanguagesFormatted transDict is null");
				return errorString;
			}

			try
			{
				key = key.Trim();
				lang = lang.Trim();
				// A missing key throws, is logged as an error and yields the sentinel.
				return transDict[key].GetTrans(lang);
			}
			catch (Exception e)
			{
				logger?.LogError($"HelperLanguagesFormatted key {key} lang {lang}, error: {e}");
				return errorString;
			}
		}

		public virtual string GetTrans(string key, string lang, string resultOnError) {
			string text = GetTrans(key, lang);
			return text == errorString ? resultOnError : text;
		}

	}
}
