/*
 * Loads a key-to-command mapping from a text file at construction and answers lookups by event
 * key, ignoring key case. Parsing is delegated to HelperDictManager. Any failure while opening or
 * parsing leaves an empty mapping, so lookups return an empty string instead of throwing.
 * InitFromFile and InitFromString replace the mapping afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ModHelper.Interfaces;

namespace ModHelper
{
    /// <summary>
    /// This class reads a commands file from a directory
    /// and parses dictionary with command parameters.
    /// </summary>
    public class HelperCommandManager : ICommandManager
    {
        private Dictionary<string, string> commandsDict;
        private readonly IDebugLogger logger;

        private readonly string errorString = string.Empty;

        public HelperCommandManager(IDebugLogger logger, 
            string commandsDir, string commandsFname = "commands.data")
        {
            this.logger = logger;

            try
            {
                string path = Path.Combine(commandsDir, commandsFname);
                IDictManager dictManager = new HelperDictManager();
                using (var reader = new StreamReader(path))
                {
                    string data = reader.ReadToEnd();
                    var newCommandsDict = dictManager.ParseDict(data);
                    // Rewrapping with OrdinalIgnoreCase keeps lookups case-insensitive, so
                    // "Restart" finds a key loaded as "RESTART".
                    commandsDict = new Dictionary<string, string>(newCommandsDict, StringComparer.OrdinalIgnoreCase);

                    if (logger != null)
                    {
                        logger.LogInfo($"HelperCommandManager: found commands {commandsDict.Count}");
                    }
                    foreach (var item in commandsDict)
                    {
                        if (logger != null)
                        {
                            logger.LogDebugInfo("command: key=" + item.Key + ", value=" + item.Value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.LogError($"HelperCommandManager load: {e}");
                }
                // Falling back to an empty mapping keeps commandsDict non-null for GetCommandData
                // and GetCommands.
                commandsDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
        }

        public string GetCommandData(string eventKey, bool isLogError = false)
        {
            try
            {
                eventKey = eventKey.Trim();
                // A missing key throws KeyNotFoundException, and a null value is turned into an
                // exception too. Both end in the catch and return the empty errorString. A null
                // eventKey fails at Trim in the same way.
                string commandParams = commandsDict[eventKey] ?? throw new NullReferenceException();
                return commandParams;
            }
            catch (Exception e)
            {
                if (isLogError)
                {
                    logger?.LogError($"HelperCommandManager key {eventKey}: {e}");
                }
                return errorString;
            }
        }

        /// <summary>
        /// File read errors are not caught here and reach the caller; in that case the current
        /// mapping is left as it was.
        /// </summary>
        public void InitFromFile(string path) => InitFromString(File.ReadAllText(path));

        public void InitFromString(string data)
        {
            commandsDict = new Dictionary<string, string>(new HelperDictManager(logger).ParseDict(data), StringComparer.OrdinalIgnoreCase);
        }

        public string[] GetCommands()
        {
            List<string> commands = new List<string>();

            // Only the values are returned, in the dictionary's enumeration order; the keys are
            // dropped.
            foreach (var item in commandsDict)
            {
                commands.Add(item.Value);
            }
            return commands.ToArray();
        }
    }
}
