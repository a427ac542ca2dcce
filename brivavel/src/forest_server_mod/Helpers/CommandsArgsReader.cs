/*
 * Reads typed values one token at a time from a shared argument enumerator, so a caller reading
 * several values in sequence consumes consecutive tokens. Each reader returns its default when the
 * enumerator is null or exhausted. A token that fails to parse is still consumed, logged as a
 * debug error, and replaced by the default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace forest_server_mod.Helpers
{
    public static class CommandsArgsReader
    {
        public static bool ReadBool(IEnumerator<string> args, bool defaultValue)
        {
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }
            // With tokens "yes" and "true", the first ReadBool call returns the default and the
            // second returns true.
            bool result = defaultValue;
            try
            {
                result = bool.Parse(args.Current);
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.LogDebugError($"CommandsArgsReader: {ex}");
            }
            return result;
        }

        public static int ReadInt(IEnumerator<string> args, int defaultValue)
        {
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }
            int result = defaultValue;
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

        public static float ReadFloat(IEnumerator<string> args, float defaultValue)
        {
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }
            float result = defaultValue;
            try
            {
                // Invariant culture fixes the decimal separator to a dot, so "1.5" parses the same
                // whatever the host locale.
                result = float.Parse(
                    args.Current,
                    CultureInfo.InvariantCulture.NumberFormat
                );
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.LogDebugError($"CommandsArgsReader: {ex}");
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

        public static Vector3 ReadVector3(IEnumerator<string> args)
        {
            // Three tokens are read in x, y, z order, and any missing or bad one becomes 0, so "4
            // abc" gives (4, 0, 0).
            float x = ReadFloat(args, 0f);
            float y = ReadFloat(args, 0f);
            float z = ReadFloat(args, 0f);
            return new Vector3(x, y, z);
        }
    }
}
