/*
 * Argument checks used by the commands' IsValidCommandArgs. Like the reader, each IsValid* call
 * advances the enumerator by one, so chained calls check positional arguments in order. A failing
 * check logs its reason to the debug error log and returns false instead of throwing. Range bounds
 * are inclusive. isSkippable lets an absent argument pass but never lets a present, invalid one
 * through.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace forest_mod.Helpers
{
    public static class CommandsValidator
    {
        public static bool IsZeroArgs(IEnumerable<string> args)
        {
            // Counts the whole sequence, and a null sequence counts as zero.
            var count = args?.Count() ?? 0;
            if (count != 0)
            {
                LoggerFactory.Logger.LogDebugError($"wrong args count {count} (must be 0)");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks only whether one more element exists, and consumes it if it does. Used after the
        /// expected arguments have been read, it rejects extra ones.
        /// </summary>
        public static bool IsZeroArgs(IEnumerator<string> args)
        {
            if (args == null || !args.MoveNext())
            {
                return true;
            }

            LoggerFactory.Logger.LogDebugError("wrong args count (more than needed)");
            return false;
        }

        /// <summary>
        /// Advancing the enumerator is a side effect here. A false result leaves Current on the
        /// next argument.
        /// </summary>
        private static bool IsInvalidArgsCount(IEnumerator<string> args)
        {
            return args == null || !args.MoveNext();
        }

        public static bool IsValidInt(IEnumerator<string> args, int minValue, int maxValue, bool isSkippable = false)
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
                // int.Parse uses the current culture. Overflowing input such as "99999999999"
                // throws, and the exception is caught and reported as a parse failure.
                var param = int.Parse(args.Current);
                // The bounds are inclusive: min 1 and max 500 accept 1 and 500 and reject 0 and
                // 501.
                if (param < minValue || param > maxValue)
                {
                    var message = $"wrong integer value {param} (must be in range from {minValue} to {maxValue})";
                    LoggerFactory.Logger.LogDebugError(message);
                    return false;
                }
            }
            catch (Exception)
            {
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
                var nfi = CultureInfo.InvariantCulture.NumberFormat;
                // Uses the same invariant culture as ReadFloat, so a value that passes here parses
                // the same way when it is read.
                var param = float.Parse(args.Current, nfi);
                if (param < minValue || param > maxValue)
                {
                    var message = $"wrong float value {param} (must be in range from {minValue} to {maxValue})";
                    LoggerFactory.Logger.LogDebugError(message);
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

            // With a null validator, any present string is accepted.
            if (validator == null)
            {
                return true;
            }

            if (validator.Invoke(args.Current))
            {
                return true;
            }

            LoggerFactory.Logger.LogDebugError("wrong string value " + args.Current);
            return false;
        }
    }
}
