/*
 * Reads a translation file from langsDir once, parses it into key/value strings through
 * HelperDictManager and splits each value into a Russian part and an English part. Lookups return
 * the sentinel 'trans_error' on any failure, and the three-argument overload swaps that sentinel
 * for a fallback. If loading fails, the table is left empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ModHelper.Interfaces;

namespace ModHelper
{
	public class HelperLanguages : ITranslation
	{
		readonly Dictionary<string, Text> transDict;
		readonly ILogger logger;
		readonly string errorString = "trans_error";

		public HelperLanguages(ILogger logger, string langsDir, string langsFname = "langs.data")
		{
			this.logger = logger;
			try
			{
				string path = Path.Combine(langsDir, langsFname);
				IDictManager manager = new HelperDictManager(logger);

				using (var stream = new StreamReader(path))
				{
					string jsonString = stream.ReadToEnd();
					var dict = manager.ParseDict(jsonString);
					transDict = GetTransDict(dict);
				}

				if (logger != null)
					logger.LogInfo($"HelperLanguages: found translates {transDict.Count}");
			}
			catch (Exception e)
			{
				if (logger != null)
					logger.LogError($"HelperLanguages load: {e}");
				transDict = new Dictionary<string, Text>(StringComparer.OrdinalIgnoreCase);
			}
		}


		protected Dictionary<string, Text> GetTransDict(Dictionary<string, string> source) {
			var transDict = new Dictionary<string, Text>(StringComparer.OrdinalIgnoreCase);
			foreach (var i in source) {
				// A value needs exactly one separator with text on both sides: 'a%lang%b' is kept,
				// while 'a', '%lang%b' or 'a%lang%b%lang%c' are logged and skipped.
				var items = i.Value.Split(new[] { "%lang%" }, StringSplitOptions.RemoveEmptyEntries);
				if (items == null || items.Length != 2) {
					logger?.LogError("HelperLanguages parse item: " + i.Key);
					continue;
				}

				var ru = items[0];
				var en = items[1];
				// A key that differs from an earlier one only by case throws here, and the
				// constructor then falls back to an empty table.
				transDict.Add(i.Key, new Text(ru, en));
			}
			return transDict;
		}


		public string GetTrans(string key, Languages lang)
		{
			return GetTrans(key, lang.ToString());
		}

		public string GetTrans(string key, string lang) {
			try
			{
				key = key.Trim();
				lang = lang.Trim();
				return transDict[key].GetTrans(lang);
			}
			catch (Exception e)
			{
				if (logger != null)
					logger.LogError($"HelperLanguages key {key} lang {lang}: {e}");
				return errorString;
			}
		}

		public string GetTrans(string key, string lang, string resultOnError)
		{
			string text = GetTrans(key, lang);
			return text == errorString ? resultOnError : text;
		}

		public virtual void InitFromFile(string path)
		{
			throw new NotSupportedException();
		}

		public void InitFromString(string data)
		{
			throw new NotSupportedException();
		}
	}
}
