/*
 * Hands out SettingsData from a registered provider and falls back to defaults.
 */
namespace brivavel.Helper
{
    using System;

    public class SettingsFactory
    {
        private static Func<SettingsData> getSettings;
        /// <summary>
        /// Calls the provider on every read. With no provider, or when it returns null, a fresh
        /// default SettingsData is returned.
        /// </summary>
        public static SettingsData Data => getSettings?.Invoke() ?? new SettingsData();

        public static void SetSettingsProvider(Func<SettingsData> provider)
        {
            // A null provider is logged and ignored, and any previous provider stays in place.
            if (provider == null)
            {
                LoggerFactory.Logger.Log("SettingsFactory error: provider is null");
                return;
            }

            getSettings = () => {
                // Provider exceptions are logged and replaced by default settings.
                try
                {
                    return provider.Invoke();
                }
                catch (System.Exception ex)
                {
                    LoggerFactory.Logger.Log(string.Format("SettingsFactory error: {0}", ex));
                    return new SettingsData();
                }
            };
        }
    }
}
