/*
 * Turns string command arguments into typed values. Each Read method advances a shared
 * IEnumerator<string> by one item, so callers must read in argument order, and a missing item
 * yields the default. Each Convert method parses one string; on any parse failure it sends the
 * exception text to the optional warning callback and returns the default. Two methods give
 * arguments that start with "task=" special handling.
 */
using plugin_command_manager.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using utility_plugin.Interfaces;

namespace plugin_command_manager
{
    public class CommandArgsConverter
    {
        /// <summary>
        /// Optional warning sink that may be null, so every use goes through ?.Invoke, and without
        /// a logger warnings are silently dropped.
        /// </summary>
        protected Action<string> logWarning;

        private const string TASK_PARSE_COMMAND = "task=";
        /// <summary>
        /// Must equal the length of TASK_PARSE_COMMAND so that Substring drops exactly the prefix:
        /// "task=build" yields "build".
        /// </summary>
        private const int TASK_PARSE_COMMAND_LENGTH = 5;

        public CommandArgsConverter(Action<string> logWarning = null)
        {
            this.logWarning = logWarning;
        }

        public static CommandArgsConverter SafeCreateCommandArgsConverter(IPluginLogger logger)
        {
            return logger != null
                ? new CommandArgsConverter(logger.LogWarning)
                : new CommandArgsConverter();
        }

        public int ConvertToInt(string arg, int defaultValue = 0)
        {
            // int.Parse throws on null, empty, non-numeric or out-of-range text such as
            // "3000000000"; each case is caught and turns into defaultValue.
            try
            {
                return int.Parse(arg);
            }
            catch (Exception e)
            {
                logWarning?.Invoke($"CommandArgsConverter->ConvertToInt: {e}");
            }

            return defaultValue;
        }

        public int ReadInt(IEnumerator<string> args, int defaultValue = 0)
        {
            // A null or exhausted enumerator returns defaultValue without logging; an item that is
            // present but fails to convert is still consumed.
            if (args is null || !args.MoveNext())
            {
                return defaultValue;
            }
            return ConvertToInt(args.Current, defaultValue);
        }

        public float ConvertToFloat(string arg, float defaultValue = 0)
        {
            try
            {
                // Invariant culture fixes the decimal separator to a dot, so "1.5" parses the same
                // under every machine locale.
                return float.Parse(arg, CultureInfo.InvariantCulture.NumberFormat);
            }
            catch (Exception e)
            {
                logWarning?.Invoke($"CommandArgsConverter->ConvertToFloat: {e}");
            }

            return defaultValue;
        }

        public float ReadFloat(IEnumerator<string> args, float defaultValue = 0)
        {
            if (args is null || !args.MoveNext())
            {
                return defaultValue;
            }
            return ConvertToFloat(args.Current, defaultValue);
        }

        public string ReadString(IEnumerator<string> args, string defaultValue = "")
        {
            if (args is null || !args.MoveNext())
            {
                return defaultValue;
            }
            return args.Current;
        }

        public string[] ReadStringArr(IEnumerator<string> args, string[] defaultValue = null, bool isSkipEmpty = true)
        {
            if (args is null || !args.MoveNext())
            {
                return defaultValue ?? Array.Empty<string>();
            }

            List<string> result = new List<string>();
            // Takes the current item and every remaining one, draining the enumerator, so this has
            // to be the last read in a sequence.
            do
            {
                string currentStr = args.Current;
                // With isSkipEmpty, null and empty items are dropped: ["a", "", "b"] becomes ["a",
                // "b"]. If every item is dropped, the result is an empty array rather than
                // defaultValue.
                if ((isSkipEmpty && !string.IsNullOrEmpty(currentStr)) || !isSkipEmpty)
                {
                    result.Add(args.Current);
                }
            }
            while (args.MoveNext());

            return result.ToArray();
        }

        public bool ConvertToBool(string arg, bool defaultValue = false)
        {
            try
            {
                // Accepts "true" or "false" in any letter case, such as "True". A null arg throws
                // on ToLower and is caught like any other bad input.
                return bool.Parse(arg.ToLower());
            }
            catch (Exception e)
            {
                logWarning?.Invoke($"CommandArgsConverter->ConvertToBool: {e}");
            }

            return defaultValue;
        }

        public bool ReadBool(IEnumerator<string> args, bool defaultValue = false)
        {
            if (args is null || !args.MoveNext())
            {
                return defaultValue;
            }
            return ConvertToBool(args.Current, defaultValue);
        }

        public NamedParameters ReadParameters(IEnumerator<string> args)
        {
            NamedParameters result = new NamedParameters();
            if (args is null || !args.MoveNext())
            {
                return result;
            }
            return new NamedParameters(this, args.Current, logWarning);
        }

        public string ReadSubtaskIdOrCreate(IEnumerator<string> args, string taskId, Action<string, string> subtaskGenerator, string defaultValue = "")
        {
            if (args is null || !args.MoveNext())
            {
                return defaultValue;
            }
            string currentPath = args.Current;
            // With the prefix and a generator, the remainder is handed over under taskId and
            // taskId is returned: "task=a;b" with taskId "t1" calls subtaskGenerator("t1", "a;b")
            // and returns "t1". Without a generator, the raw argument, prefix included, comes
            // back.
            if(currentPath.StartsWith(TASK_PARSE_COMMAND) && subtaskGenerator != null)
            {
                subtaskGenerator(taskId, currentPath.Substring(TASK_PARSE_COMMAND_LENGTH));
                return taskId;
            }

            return currentPath;
        }

        public string ReadSubtaskIdOrCommands(IEnumerator<string> args, out bool isTaskCommands, string defaultValue = "")
        {
            if (args is null || !args.MoveNext())
            {
                isTaskCommands = false;
                return defaultValue;
            }
            string currentPath = args.Current;
            // Nothing is generated here; the prefix is stripped, and isTaskCommands tells the
            // caller whether the returned text is task commands or a plain id.
            if (currentPath.StartsWith(TASK_PARSE_COMMAND))
            {
                isTaskCommands = true;
                return currentPath.Substring(TASK_PARSE_COMMAND_LENGTH);
            }

            isTaskCommands = false;
            return currentPath;
        }
    }
}
