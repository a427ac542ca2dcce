/*
 * Holds one lazily created translation helper, built from langs.data with the shared logger; Init
 * rebuilds it, replacing any earlier instance.
 */
using ModHelper;
using ModHelper.Interfaces;

namespace forest_mod.Helpers
{
    public static class TranslationFactory
    {
        private static ITranslation instance;
        public static ITranslation Instance { get {
                // Reading before Init ever ran builds it here.
                if(instance == null)
                {
                    Init();
                }
                return instance;
            }
        }

        public static void Init()
        {
            instance = new HelperLanguagesFormatted(LoggerFactory.Logger, "langs.data");
        }
    }
}
