/*
 * Builds a debug settings object from the process command line, filling its properties by
 * reflection from '--name value' pairs. The parse runs lazily, once, on the first GetSettings
 * call, and every later caller shares that same object. The '--debug' switch takes no value and
 * sets the IsDebug flag only as a side effect of that parse, so IsDebug reads false until
 * GetSettings has run. Parsing never throws: bad input is logged and leaves properties at their
 * defaults.
 */
using HelperIO;
using System;
using System.Reflection;

namespace InteractiveGameClientWPF.Utility
{
    public static class DebugSettingsFactory
    {
        public class Settings
        {
            public bool SkipCreatingTikTokWebClient { get; set; }
            public bool DisableAutoUpdate { get; set; }
            public bool StopCheckUpdates { get; set; }
            public bool ShowDebugCosts { get; set; }
            public bool ShowOnlyPopularGifts { get; set; }
            public bool UseTestServer { get; set; }
            public bool UseAlternativeServer { get; set; }
            public bool PreventCheckAnotherInstances { get; set; }
            public bool HideDonationAlertsAuthorize { get; set; }
            public bool IgnorePluginValidation { get; set; }
            public bool ForceAutoEnablingDeckSocket { get; set; }
            public string CustomDeckSocketIP { get; set; }
            public int CustomDeckSocketPort { get; set; }
            public string CustomServerUrl { get; set; }

            public bool UseOnlyTikTokDelegatedTasks { get; set; }
        }

        /// <summary>
        /// Lazy in its default mode runs ParseSettings at most once, even when several threads make
        /// the first call at the same time.
        /// </summary>
        private static readonly Lazy<Settings> settings = new Lazy<Settings>(ParseSettings);

        private static bool isDebug;

        public static Settings GetSettings()
        {
            return settings.Value;
        }

        public static bool IsDebug
        {
            get { return isDebug; }
        }

        private static Settings ParseSettings()
        {
            var settingsObj = new Settings();
            try
            {
                var args = Environment.GetCommandLineArgs();
                // Starts at 1 because the first entry returned by GetCommandLineArgs is the
                // program itself.
                for (int i = 1; i < args.Length; i++)
                {
                    var arg = args[i];
                    HelperLog.LogWithConsole($"DebugSettings parse arg '{arg}'");
                    if (!arg.StartsWith("--") || arg.Length <= 2)
                    {
                        HelperLog.LogWithConsole($"DebugSettings warning, wrong arg format");
                        continue;
                    }
                    arg = arg.Substring(2);
                    if (arg == "debug")
                    {
                        isDebug = true;
                        HelperLog.LogWithConsole($"DebugSettings debug is enabled");
                        continue;
                    }
                    // A name in last position has no value to take, so parsing stops there and
                    // keeps whatever was already set.
                    if (i + 1 == args.Length)
                    {
                        HelperLog.LogWithConsole($"DebugSettings warning, can't get value for arg '{arg}'");
                        break;
                    }
                    // The value is consumed even if no property matches the name, so an unknown
                    // '--name x' skips both tokens. Example: '--debug --CustomDeckSocketPort 8080'
                    // sets IsDebug and sets CustomDeckSocketPort to 8080.
                    var value = args[++i];
                    var props = typeof(Settings).GetProperties();
                    foreach (var prop in props)
                    {
                        // Names match case-insensitively, so '--usetestserver true' sets
                        // UseTestServer.
                        if (!string.Equals(prop.Name, arg, StringComparison.InvariantCultureIgnoreCase))
                            continue;
                        if (prop.PropertyType == typeof(bool))
                        {
                            prop.SetValue(settingsObj, ParseBoolArg(value));
                        }
                        else if (prop.PropertyType == typeof(int))
                        {
                            prop.SetValue(settingsObj, ParseIntArg(value));
                        }
                        else if (prop.PropertyType == typeof(string))
                        {
                            prop.SetValue(settingsObj, value);
                        }
                        else
                        {
                            HelperLog.LogWithConsole($"DebugSettings warning, unknown arg type (arg '{arg}', type '{prop.PropertyType}')");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"DebugSettings error {e}");
            }
            return settingsObj;
        }

        private static bool ParseBoolArg(string s)
        {
            // A failed parse leaves res at false, so values like 'yes' or '1' turn a flag off
            // rather than on; ParseIntArg likewise falls back to 0.
            _ = bool.TryParse(s, out var res);
            return res;
        }

        private static int ParseIntArg(string s)
        {
            _ = int.TryParse(s, out var res);
            return res;
        }
    }
}
