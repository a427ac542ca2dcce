/*
 * Loads a command table from a file under UtilitySettings.BaseFolder and answers lookups from it.
 * The constructor reads the whole file, parses it into key/value pairs with HelperDictManager, and
 * copies them into a case-insensitive dictionary. GetCommandData looks up a trimmed key, and
 * GetCommands lists the stored values. Any load failure leaves the table empty, so later lookups
 * return the empty error string instead of throwing.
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
    public class HelperCommandManager : ICommandManager
    {
        public HelperCommandManager(ILogger logger, string path = "commands.data")
        {
            this.logger = logger;

            try
            {
                path = Path.Combine(UtilitySettings.BaseFolder, path);

                // Created without a logger, so lines that ParseDict rejects are dropped without
                // any log entry; only the count and the entries below are logged.
                IDictManager dictManager = new HelperDictManager();
                using (StreamReader sr = new StreamReader(path))
                {
                    var data = sr.ReadToEnd();
                    var dict = dictManager.ParseDict(data);
                    commandsDict = new Dictionary<string, string>(dict, StringComparer.OrdinalIgnoreCase);

                    if (logger != null)
                    {
                        logger.Log($"{nameof(HelperCommandManager)}: found commands {commandsDict.Count}");
                    }

                    foreach (var d in commandsDict)
                    {
                        if (logger != null)
                        {
                            logger.Log($"command: key={d.Key}, value={d.Value}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.Log($"{nameof(HelperCommandManager)} load error: {e}");
                }

                // A missing or unreadable file, or any other exception above, ends here; the table
                // stays usable but holds nothing.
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
                // A missing key makes the indexer throw KeyNotFoundException, and a null key makes
                // Trim throw. Both, like a stored null value, end in the catch and return
                // errorString.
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
                    logger?.Log($"{nameof(HelperCommandManager)} key {eventKey}, error: {e}");
                }

                return errorString;
            }
        }

        /// <summary>
        /// Returns the values, not the keys, in the dictionary's enumeration order.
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
