/*
 * Reads console arguments in sequence. Each call advances the shared enumerator by one element and
 * parses it, so calling the readers in a fixed order maps positional arguments. A missing argument
 * returns the default. A malformed one is logged and also returns the default, but its position is
 * still consumed, so the next read gets the following argument.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace forest_mod.Helpers
{
    public static class CommandsArgsReader
    {
        /// <summary>
        /// int.Parse uses the current culture. "12" gives 12, while "abc" is logged and the default
        /// is returned.
        /// </summary>
        public static int ReadInt(IEnumerator<string> args, int defaultValue = 0)
        {
            var result = defaultValue;
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }

            try
            {
                result = int.Parse(args.Current);
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.LogDebugError($"CommandsArgsReader: {ex}");
            }

            return result;
        }

        public static float ReadFloat(IEnumerator<string> args, float defaultValue = 0f)
        {
            var result = defaultValue;
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }

            try
            {
                var nfi = CultureInfo.InvariantCulture.NumberFormat;
                // Invariant culture means the decimal separator is always '.', whatever the system
                // locale is.
                result = float.Parse(args.Current, nfi);
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.LogDebugError($"CommandsArgsReader: {ex}");
            }

            return result;
        }

        public static string ReadString(IEnumerator<string> args, string defaultValue = "")
        {
            // The value is returned as given, without trimming or checking.
            return args == null || !args.MoveNext() ? defaultValue : args.Current;
        }

        public static Vector3 ReadVector3(IEnumerator<string> args)
        {
            // Reads three consecutive elements, and any missing component becomes 0: "1 2" gives
            // (1, 2, 0).
            var x = ReadFloat(args, 0);
            var y = ReadFloat(args, 0);
            var z = ReadFloat(args, 0);

            return new Vector3(x, y, z);
        }

        public static bool ReadBool(IEnumerator<string> args, bool defaultValue)
        {
            var result = defaultValue;
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }

            try
            {
                // bool.Parse accepts "true" and "false" in any letter case. "1" is logged and
                // yields the default.
                result = bool.Parse(args.Current);
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.LogDebugError($"CommandsArgsReader: {ex}");
            }

            return result;
        }
    }
}
