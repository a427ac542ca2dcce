/*
 * Holds one string in Russian and English and picks between them by language enum or by a
 * free-form language name.
 */
using System;

namespace ModHelper
{
	/// <summary>
	/// Класс-обертка для хранения переведенных строк. Методы необходимы для возможного расширения функционала класса.
	/// </summary>
	public class Text
	{
		public string ru;
		public string en;

		public Text(string ru, string en)
		{
			this.ru = ru;
			this.en = en;
		}

		public Text() { }

		public string GetTrans(Languages lang)
		{
			return lang != Languages.en ? ru : en;
		}

		public string GetTrans(string lang)
		{
			return GetLangFromAppLang(lang) == Languages.ru ? ru : en;
		}

		private Languages GetLangFromAppLang(string lang)
		{
			// Russian is chosen for 'ru', 'russian', 'rus' and their Cyrillic forms after trimming
			// and lowercasing; anything else, including null, gives English.
			lang = lang?.Trim()?.ToLower();
			return lang == "ru" || lang == "russian" || lang == "rus" || lang == "русский" || lang == "ру" || lang == "рус" ? Languages.ru : Languages.en;
		}
	}
}
