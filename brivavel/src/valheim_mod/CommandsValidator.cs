/*
 * Checks command arguments with the same parsing rules CommandsArgsReader uses, so a value that
 * validates reads back identically. Each IsValid method advances the enumerator one step and
 * checks that token. A missing, unparsable or out-of-range value logs a debug error and returns
 * false. Validation consumes the enumerator, so reading the same values afterwards takes a new
 * one. isSkippable lets an absent trailing argument pass, and IsZeroArgs confirms nothing is left
 * over.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace valheim_mod
{
    public static class CommandsValidator
    {
        public static bool IsZeroArgs(IEnumerable<string> args)
        {
            // A null sequence counts as zero arguments; Count() walks the whole sequence.
            int count = args == null ? 0 : args.Count();
            if (count != 0)
            {
                LoggerFactory.Logger.LogDebugError($"wrong args count {count} (must be 0)");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when nothing remains, so calling it after the expected arguments were
        /// consumed rejects extras; if an item does remain, it is consumed.
        /// </summary>
        public static bool IsZeroArgs(IEnumerator<string> args)
        {
            if (args != null && args.MoveNext())
            {
                LoggerFactory.Logger.LogDebugError($"wrong args count (more than needed)");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when there is no next token; on false the enumerator sits on the token that
        /// the caller should check.
        /// </summary>
        private static bool IsInvalidArgsCount(IEnumerator<string> args)
        {
            if (args == null || !args.MoveNext())
            {
                return true;
            }

            return false;
        }

        public static bool IsValidInt(IEnumerator<string> args, int minValue, int maxValue, bool isSkippable = false)
        {
            if (IsInvalidArgsCount(args))
            {
                // A missing argument counts as valid only when skippable, so optional trailing
                // arguments may be left out.
                if (isSkippable)
                {
                    return true;
                }

                LoggerFactory.Logger.LogDebugError("wrong args count");
                return false;
            }

            try
            {
                // Bounds are inclusive: with min 1 and max 5, both 1 and 5 pass and 6 fails.
                var intValue = int.Parse(args.Current);
                if (intValue < minValue || intValue > maxValue)
                {
                    var msg = $"wrong integer value {intValue} (must be in range from {minValue} to {maxValue})";
                    LoggerFactory.Logger.LogDebugError(msg);
                    return false;
                }
            }
            catch (Exception)
            {
                // Format errors, overflow such as "99999999999" and a null token all end up here.
                LoggerFactory.Logger.LogDebugError($"can't parse integer value from '{args.Current}'");
                return false;
            }

            return true;
        }

        public static bool IsValidFloat(IEnumerator<string> args, float minValue, float maxValue, bool isSkippable = false)
        {
            if (IsInvalidArgsCount(args))
            {
                if (isSkippable)
                {
                    return true;
                }

                LoggerFactory.Logger.LogDebugError("wrong args count");
                return false;
            }

            try
            {
                // The bounds are inclusive here as well; NaN fails both comparisons, so it passes
                // the range check.
                var floatValue = float.Parse(args.Current, CultureInfo.InvariantCulture.NumberFormat);
                if (floatValue < minValue || floatValue > maxValue)
                {
                    var msg = $"wrong float value {floatValue} (must be in range from {minValue} to {maxValue})";
                    LoggerFactory.Logger.LogDebugError(msg);
                    return false;
                }
            }
            catch (Exception)
            {
                LoggerFactory.Logger.LogDebugError($"can't parse float value from '{args.Current}'");
                return false;
            }

            return true;
        }

        public static bool IsValidString(IEnumerator<string> args, Func<string, bool> validator, bool isSkippable = false)
        {
            if (IsInvalidArgsCount(args))
            {
                if (isSkippable)
                {
                    return true;
                }

                LoggerFactory.Logger.LogDebugError("wrong args count");
                return false;
            }

            // A null validator accepts any string that is present.
            if (validator == null)
            {
                return true;
            }

            if (validator(args.Current))
            {
                return true;
            }

            LoggerFactory.Logger.LogDebugError($"wrong string value {args.Current}");
            return false;
        }

        /// <summary>
        /// isSkippable defaults to true here, unlike the numeric checks, so a missing bool is
        /// accepted unless the caller says otherwise.
        /// </summary>
        public static bool IsValidBool(IEnumerator<string> args, bool isSkippable = true)
        {
            if (IsInvalidArgsCount(args))
            {
                if (isSkippable)
                {
                    return true;
                }

                LoggerFactory.Logger.LogDebugError("wrong args count");
                return false;
            }

            // TryParse ignores case, so "TRUE" passes just as it parses in ReadBool.
            if (bool.TryParse(args.Current, out _))
            {
                return true;
            }

            LoggerFactory.Logger.LogDebugError($"wrong bool value {args.Current}");
            return false;
        }
    }
}
