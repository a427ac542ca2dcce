/*
 * Wraps a HelperLanguagesFormatted translation built with the mod logger; LoadData fills it from
 * langs.data in the mod folder.
 */
using ModHelper.Interfaces;

namespace REPO_standalone.Services
{
	public class TranslationService
	{
		public readonly ITranslation translation;

		public TranslationService()
		{
			translation = new ModHelper.HelperLanguagesFormatted(Utils.logger);
		}

		public void LoadData()
		{
			translation.InitFromFile(Utils.GetRelativeModFilePath("langs.data"));
		}
	}
}
