using System.Linq;

namespace peak_standalone.Services
{
    /// <summary>
    /// The translation instance is created once here and stays readonly; LoadData fills it later.
    /// </summary>
    public class TranslationService
    {
        public readonly ModHelper.Interfaces.ITranslation translation;

        /// <summary>
        /// The constructor does not load text, so LoadData must run before translations are read.
        /// </summary>
        public TranslationService()
        {
            // create a new formatted ModHelper language using the mod's logger as IDebugLogger provider
            translation = new ModHelper.HelperLanguagesFormatted(Utils.logger);
        }

        /// <summary>
        /// Load the localized data for the translation service.
        /// </summary>
        public void LoadData()
        {
            // initialize the translation service from file
            translation.InitFromFile(Utils.GetRelativeModFilePath("langs.data"));
        }
    }
}
