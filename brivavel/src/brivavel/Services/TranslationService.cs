/*
 * Wraps a formatted-language translation object using the shared logger; LoadData must be called
 * to fill it from the mod's langs.data file.
 */
using ModHelper;
using ModHelper.Interfaces;

namespace brivavel.Services
{
    public class TranslationService
    {
        public readonly ITranslation translation;

        public TranslationService()
        {
            translation = new HelperLanguagesFormatted(Utils.logger);
        }

        public void LoadData()
        {
            translation.InitFromFile(Utils.GetRelativeModFilePath("langs.data"));
        }
    }
}
