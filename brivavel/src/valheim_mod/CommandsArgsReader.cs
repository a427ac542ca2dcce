/*
 * Reads typed command arguments one at a time from a shared enumerator. Each Read call advances
 * the enumerator once and converts the current string, so passing the same enumerator again yields
 * the next argument. A null or exhausted enumerator yields the supplied default. A token that
 * fails to parse is logged and the default is returned, but the enumerator has still moved past
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace valheim_mod
{
    public static class CommandsArgsReader
    {
        public static int ReadInt(IEnumerator<string> args, int defaultValue)
        {
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }

            var result = defaultValue;
            try
            {
                // int.Parse uses the current culture, unlike ReadFloat; an input such as "abc" or
                // "3.5" throws, is logged and falls back to defaultValue.
                result = int.Parse(args.Current);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"CommandsArgsReader error: {e}");
            }
            return result;
        }

        public static float ReadFloat(IEnumerator<string> args, float defaultValue)
        {
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }

            var result = defaultValue;
            try
            {
                // The invariant culture makes "1.5" parse with a dot whatever the game's locale;
                // "1,5" fails and yields the default.
                result = float.Parse(args.Current, CultureInfo.InvariantCulture.NumberFormat);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"CommandsArgsReader error: {e}");
            }
            return result;
        }

        public static string ReadString(IEnumerator<string> args, string defaultValue = "")
        {
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }

            return args.Current;
        }

        public static bool ReadBool(IEnumerator<string> args, bool defaultValue = false)
        {
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }

            try
            {
                // Tokens such as "yes" or "1" throw here and fall through to defaultValue below.
                return bool.Parse(args.Current.ToLower());
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"CommandArgsReader: {e}");
            }
            return defaultValue;
        }
    }
}
