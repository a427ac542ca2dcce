/*
 * Reads typed values one at a time from a sequence of string arguments. When the input is missing,
 * exhausted or fails to parse, the reader returns a default chosen by the caller. There are two
 * parallel sets of readers. One set advances an enumerator passed in on each call. The other
 * advances the enumerator captured by the constructor, so successive calls on one instance walk
 * the arguments in order. Each read calls MoveNext before parsing, so a token that fails to parse
 * is still consumed and the next read moves on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ModHelper.Interfaces;

namespace ModHelper
{
    /// <summary>
    /// Helper for read typed parameters from args
    /// </summary>
    public class CommandArgsReader
    {
        private readonly ILogger logger;
        /// <summary>
        /// Created from the source in the first constructor and used by the overloads that take no
        /// enumerator. It stays null with the second constructor, so those overloads then fall back
        /// to their defaults.
        /// </summary>
        private readonly IEnumerator<string> args;

        public CommandArgsReader(IEnumerable<string> argsSource, ILogger logger)
        {
            this.args = argsSource.GetEnumerator();
            this.logger = logger;
        }

        /// <summary>
        /// Leaves the internal enumerator null, for callers that only use the overloads taking an
        /// explicit enumerator.
        /// </summary>
        public CommandArgsReader(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Parse next console input argument. Skip if was used.
        /// </summary>
        /// <param name="args">Command arguments iterator</param>
        /// <param name="defaultValue">Return if parse was failed</param>
        public int ReadInt(IEnumerator<string> args, int defaultValue = default(int))
        {
            // A null enumerator and an exhausted one both return the default without logging. Only
            // a token that is present but fails to parse gets logged.
            if (args == null || args.MoveNext() == false)
            {
                return defaultValue;
            }

            try
            {
                // int.Parse uses the current culture. For example "12" gives 12, while "1.5" or
                // "abc" throws and the default is returned.
                return int.Parse(args.Current);
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(CommandArgsReader)}: {e}");
                return defaultValue;
            }
        }

        public float ReadFloat(IEnumerator<string> args, float defaultValue = default(float))
        {
            if (args == null || args.MoveNext() == false)
            {
                return defaultValue;
            }
            
            try
            {
                // Invariant culture fixes the decimal point as '.', so "2.5" parses to 2.5 on any
                // machine locale.
                return float.Parse(args.Current, CultureInfo.InvariantCulture.NumberFormat);
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(CommandArgsReader)}: {e}");
                return defaultValue;
            }
        }

        public string ReadString(IEnumerator<string> args, string defaultValue = "")
        {
            if (args == null || args.MoveNext() == false)
            {
                return defaultValue;
            }
            
            return args.Current;
        }

        public bool ReadBool(IEnumerator<string> args, bool defaultValue = default(bool))
        {
            if (args == null || args.MoveNext() == false)
            {
                return defaultValue;
            }
            
            try
            {
                // Lowercasing lets "TRUE" or "True" read as true. Words such as "yes" or "1"
                // throw, and the default is returned.
                return bool.Parse(args.Current.ToLower());
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(CommandArgsReader)}: {e}");
                return defaultValue;
            }
        }

        public int ReadInt(int defaultValue = 0)
        {
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }
            try
            {
                return int.Parse(args.Current);
            }
            catch (Exception e)
            {
                // This overload set reports parse errors as warnings, whereas the
                // enumerator-parameter overloads use plain Log.
                logger?.LogWarning($"CommandArgsReader: {e}");
                return defaultValue;
            }
        }

        public float ReadFloat(float defaultValue = 0f)
        {
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }
            try
            {
                return float.Parse(args.Current, CultureInfo.InvariantCulture.NumberFormat);
            }
            catch (Exception e)
            {
                logger?.LogWarning($"CommandArgsReader: {e}");
                return defaultValue;
            }
        }

        /// <summary>
        /// Exceptions not handling
        /// </summary>
        public string ReadString(string defaultValue = "")
        {
            if ((args != null) && args.MoveNext())
            {
                return args.Current;
            }
            return defaultValue;
        }

        public bool ReadBool(bool defaultValue = false)
        {
            if (args == null || !args.MoveNext())
            {
                return defaultValue;
            }
            try
            {
                return bool.Parse(args.Current.ToLower());
            }
            catch (Exception e)
            {
                logger?.LogWarning($"CommandArgsReader: {e}");
                return defaultValue;
            }
        }

        /// <summary>
        /// Exceptions not handling
        /// Example: in: Abadaba_Ababa out: Abadaba Ababa
        /// </summary>
        public string ReadSpacedString(string defaultValue = "")
        {
            // The default also goes through the underscore replacement, so a default of "a_b"
            // comes back as "a b".
            return ParseItemPath(ReadString(defaultValue));
        }

        /// <summary>
        /// Exceptions not handling
        /// Will read all string where separator = single space
        /// </summary>
        public string ReadAllAsSingleString(string separator = " ", string defaultValue = "")
        {
            if (args == null)
            {
                return defaultValue;
            }

            var sb = new StringBuilder();
            // start is true only on the first pass, so the separator goes between tokens: "a",
            // "b", "c" with "," give "a,b,c". This consumes every remaining token, so later reads
            // return defaults.
            for (bool start = true; args.MoveNext(); start = false)
            {
                if (!start && !string.IsNullOrEmpty(separator))
                {
                    sb.Append(separator);
                }
                sb.Append(args.Current);
            }

            string stringAll = sb.ToString();
            // An empty result, from no tokens left or only empty tokens, falls back to the
            // default.
            if (!string.IsNullOrEmpty(stringAll))
            {
                return stringAll;
            }
            return defaultValue;
        }

        /// <summary>
        /// list body1|body2|body3 => list of everything between |
        /// </summary>
        public string[] ParseList(string s, string separator = "|")
        {
            if (string.IsNullOrEmpty(s))
            {
                // Null or empty input returns null rather than an empty array, so callers must
                // check for null.
                return null;
            }

            // Items are trimmed and blank ones are dropped, so "a | |b|" with separator "|" gives
            // ["a", "b"].
            return (from item in s.Split(new[] { separator }, StringSplitOptions.None)
                   select item.Trim() into item
                   where !string.IsNullOrWhiteSpace(item)
                   select item).ToArray();
        }

        public static string ParseItemPath(string path)
        {
            return path?.Replace("_", " "); //in: Abadaba_Ababa out: Abadaba Ababa
        }
    }
}
