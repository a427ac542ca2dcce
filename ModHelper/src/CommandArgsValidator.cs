/*
 * Checks command arguments one at a time and logs a warning for each rejected value, returning
 * false instead of throwing. Each check that takes an IEnumerator advances it by one element with
 * MoveNext and inspects Current. A caller therefore validates positional arguments by calling the
 * checks in argument order on the same enumerator, and can finish with IsZeroArgs to reject
 * leftovers. The checks only validate and return no parsed values, so callers must parse again. A
 * null logger is allowed and silences the warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using ModHelper.Interfaces;

namespace ModHelper
{
    public class CommandArgsValidator
    {
        private readonly ILogger logger;

        public CommandArgsValidator(ILogger logger)
        {
            this.logger = logger;
        }

        public bool IsZeroArgs(IEnumerable<string> args)
        {
            // A null sequence counts as zero arguments.
            int count = args != null ? args.Count() : 0;
            if (count != 0) {
                logger?.LogWarning($"{nameof(CommandArgsValidator)} wrong args count {count} (must be 0)");
                return false;
            }
            return true;
        }

        public bool IsZeroArgs(IEnumerator<string> args)
        {
            // Advances the enumerator and returns true when no element remains, so after all
            // expected arguments are consumed it confirms nothing extra was passed.
            if (args == null || !args.MoveNext()) {
                return true;
            }
            logger?.LogWarning($"{nameof(CommandArgsValidator)} wrong args count (more than needed)");
            return false;
        }

        private bool IsInvalidArgsCount(IEnumerator<string> args)
        {
            // This moves to the next argument as a side effect, which every check relies on to
            // reach its own value.
            return args == null || !args.MoveNext();
        }

        public bool IsValidInt(IEnumerator<string> args, int minValue, int maxValue, bool isSkippable = false)
        {
            if (IsInvalidArgsCount(args)) {
                // An absent argument passes only when it is marked optional.
                if (isSkippable) {
                    return true;
                }
                logger?.LogWarning($"{nameof(CommandArgsValidator)} wrong args count");
                return false;
            }

            try {
                // Parses with the current culture. The range check is inclusive: with 0 to 10, the
                // value 10 passes and 11 fails. Text beyond the int range throws
                // OverflowException, which is caught below.
                int value = int.Parse(args.Current);
                if (value < minValue || value > maxValue) {
                    string m = $"{nameof(CommandArgsValidator)} wrong integer value {value} (must be in range from {minValue} to {maxValue})";
                    logger?.LogWarning(m);
                    return false;
                }
            } catch (Exception ex) {
                logger?.LogWarning($"{nameof(CommandArgsValidator)} can't parse integer value from '{args.Current}', {ex}");
                return false;
            }
            
            return true;
        }

        public bool IsValidFloat(IEnumerator<string> args, float minValue, float maxValue, bool isSkippable = false)
        {
            if (IsInvalidArgsCount(args)) {
                if (isSkippable) {
                    return true;
                }
                logger?.LogWarning($"{nameof(CommandArgsValidator)} wrong args count");
                return false;
            }

            try {
                // Uses the invariant culture, so 1.5 is read with a dot as the decimal separator
                // whatever the system locale.
                float value = float.Parse(args.Current, CultureInfo.InvariantCulture.NumberFormat);
                if (value < minValue || value > maxValue) {
                    string m = $"{nameof(CommandArgsValidator)} wrong float value {value} (must be in range from {minValue} to {maxValue})";
                    logger?.LogWarning(m);
                    return false;
                }
            } catch (Exception ex) {
                logger?.LogWarning($"{nameof(CommandArgsValidator)} can't parse float value from '{args.Current}', {ex}");
                return false;
            }

            return true;
        }

        public bool IsValidString(IEnumerator<string> args, Func<string, bool> validator, bool isSkippable = false)
        {
            if (IsInvalidArgsCount(args)) {
                if (isSkippable) {
                    return true;
                }
                logger?.LogWarning($"{nameof(CommandArgsValidator)} wrong args count");
                return false;
            }

            // A null validator accepts any present string.
            if (validator == null || validator(args.Current)) {
                return true;
            }

            logger?.LogWarning($"{nameof(CommandArgsValidator)} wrong string value {args.Current}");
            return false;
        }

        public bool IsValidBool(IEnumerator<string> args, bool isSkippable = false)
        {
            if (IsInvalidArgsCount(args)) {
                if (isSkippable) {
                    return true;
                }
                logger?.LogWarning($"{nameof(CommandArgsValidator)} wrong args count");
                return false;
            }

            try {
                // bool.Parse accepts only true or false, ignoring case and surrounding whitespace,
                // so 1 or yes is rejected.
                bool.Parse(args.Current.ToLower());
            } catch (Exception ex) {
                logger?.LogWarning($"{nameof(CommandArgsValidator)} can't parse bool value from '{args.Current}', {ex}");
                return false;
            }

            return true;
        }
    }
}
