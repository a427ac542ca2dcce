/*
 * Supplies one shared ITranslation, a HelperLanguagesFormatted built with the shared logger on
 * first use, and lets callers discard it so that the next access builds a fresh one.
 */
using System;
using brivavel.Command;
using ModHelper.Interfaces;
using ModHelper;

namespace brivavel.Helper {
    /// <summary>
    /// Создает объект для перевода сообщений по schema
    /// </summary>
    public static class TranslationFactory {
        private static Lazy<ITranslation> GenerateLazyObject() {
            return new Lazy<ITranslation>(() => {
                return new HelperLanguagesFormatted(LoggerFactory.Logger);
            });
        }

        private static Lazy<ITranslation> instance = TranslationFactory.GenerateLazyObject();
        public static ITranslation Instance => instance.Value;

        public static void Reinit(bool isForceCreate = true) {
            // Only a Lazy whose value already exists is swapped out; one that was never evaluated
            // will still build a fresh object on its first read.
            if(instance.IsValueCreated) {
                instance = TranslationFactory.GenerateLazyObject();
            }
            if(isForceCreate) {
                TranslationFactory.ForceCreate();
            }
        }

        public static void ForceCreate() {
            _ = TranslationFactory.Instance;
        }
    }
}
