/*
 * Translation lookup by key and language, with an optional fallback, loadable from a string or a
 * file.
 */
namespace ModHelper.Interfaces
{
	public interface ITranslation
	{
		string GetTrans(string key, Languages lang);

		string GetTrans(string key, string lang);

		string GetTrans(string key, string lang, string resultOnError);

		void InitFromString(string data);

		void InitFromFile(string path);
	}
}
