/*
 * Loads a command table from a file under UtilitySettings.BaseFolder. The file is read as a
 * JSON-style object of string keys to string values, through the helper that UtilityJson.Generate
 * returns. Entries go into a case-insensitive dictionary, and lookups trim the key and fall back
 * to an empty string. A failed load leaves the table empty rather than throwing out of the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ModHelper.Interfaces;

namespace ModHelper
{
    /// <summary>
    /// Utility class for commands management
    /// </summary>
    public class HelperCommandManagerFormatted : ICommandManager
    {
        public HelperCommandManagerFormatted(ILogger logger, string path = "commands.data")
        {
            this.logger = logger;

            try
            {
                path = Path.Combine(UtilitySettings.BaseFolder, path);

                var util = UtilityJson.Generate(logger);
                var dict = util.FromFile<Dictionary<string, string>>(path);
                // The copy throws ArgumentNullException if the reader returns null, and
                // ArgumentException if the returned dictionary holds two keys that differ only in
                // case, such as Run and run; either way the catch below leaves an empty table.
                commandsDict = new Dictionary<string, string>(dict, StringComparer.OrdinalIgnoreCase);

                if (logger != null)
                {
                    logger.Log($"{nameof(HelperCommandManagerFormatted)}: found commands {commandsDict.Count}");
                }

                foreach (var d in commandsDict)
                {
                    if (logger != null)
                    {
                        logger.Log($"command: key={d.Key}, value={d.Value}");
                    }
                }
            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.Log($"{nameof(HelperCommandManagerFormatted)} load error: {e}");
                }

                commandsDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
        }

        private readonly Dictionary<string, string> commandsDict;
        private readonly ILogger logger;

        private readonly string errorString = string.Empty;

        public string GetCommandData(string eventKey, bool isLogError = false)
        {
            try
            {
                eventKey = eventKey.Trim();
                // A missing key, a null key or a stored null all reach the catch. The catch logs
                // only when isLogError is set and returns the empty errorString.
                string s = commandsDict[eventKey];
                if (s == null)
                {
                    throw new NullReferenceException();
                }

                return s;
            }
            catch (Exception e)
            {
                if (isLogError)
                {
                    logger?.Log($"{nameof(HelperCommandManagerFormatted)} key {eventKey}, error: {e}");
                }

                return errorString;
            }
        }

        /// <summary>
        /// Lists the stored values, not the keys.
        /// </summary>
        public string[] GetCommands()
        {
            var resultList = new List<string>();
            foreach (KeyValuePair<string, string> keyValuePair in commandsDict)
            {
                resultList.Add(keyValuePair.Value);
            }

            return resultList.ToArray();
        }
    }
}
