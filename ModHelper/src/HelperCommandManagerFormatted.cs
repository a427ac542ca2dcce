/*
 * Holds a case-insensitive mapping from event keys to command data deserialized from JSON, read
 * from a file or from a string. Until an Init method succeeds, and after any failed load, the
 * mapping is null. Lookups then log a warning and return an empty string or an empty array instead
 * of throwing. After a successful load, each entry is logged with long values shortened. The
 * members are virtual so a subclass can change loading, logging or lookup.
 */
using System;
using System.Collections.Generic;
using ModHelper.Interfaces;

namespace ModHelper
{
    /// <summary>
    /// Loads a JSON dictionary of commands (event key to command data) from a file or a string via JsonUtils
    /// </summary>
    public class HelperCommandManagerFormatted : ICommandManager
    {
        private Dictionary<string, string> commandsDict;
        private readonly IDebugLogger logger;

        private readonly string errorString = string.Empty;

        /// <summary>
        /// Character limit for logged command values, applied only while isUseLogCommandLimit is
        /// true.
        /// </summary>
        public int logCommandMaxLength = 50;
        public bool isUseLogCommandLimit = true;

        /// <summary>
        /// Leaves the mapping null until InitFromFile or InitFromString is called.
        /// </summary>
        public HelperCommandManagerFormatted(IDebugLogger logger)
        {
            this.logger = logger;
        }

        public HelperCommandManagerFormatted(IDebugLogger logger, string path) : this(logger)
        {
            // The given path is taken relative to UtilitySettings.BaseFolder.
            InitFromFile(System.IO.Path.Combine(UtilitySettings.BaseFolder, path));
        }

        public virtual void InitFromFile(string path)
        {
            try
            {
                var initDict = JsonUtils.Generate(logger).FromFile<Dictionary<string, string>>(path);
                // If deserialization yields null, the Dictionary constructor throws
                // ArgumentNullException, and the catch then leaves a null mapping.
                commandsDict = new Dictionary<string, string>(initDict, StringComparer.OrdinalIgnoreCase);
                CheckLoadedDict();
            }
            catch (Exception e)
            {
                logger?.LogError($"HelperCommandManagerFormatted InitFromFile load: {e}");
                // A failed load discards any mapping loaded earlier instead of keeping it.
                commandsDict = null;
            }
        }

        public virtual void InitFromString(string data)
        {
            try
            {
                var initDict = JsonUtils.Generate(logger).FromString<Dictionary<string, string>>(data);
                commandsDict = new Dictionary<string, string>(initDict, StringComparer.OrdinalIgnoreCase);
                CheckLoadedDict();
            }
            catch (Exception e)
            {
                logger?.LogError($"HelperCommandManagerFormatted InitFromString load: {e}");
                commandsDict = null;
            }
        }

        protected virtual void CheckLoadedDict()
        {
            if (commandsDict == null)
            {
                logger?.LogWarning("HelperCommandManagerFormatted: commandsDict null");
                return;
            }
            logger?.LogInfo($"HelperCommandManagerFormatted: found commands {commandsDict.Count}");

            foreach (var item in commandsDict)
            {
                logger?.LogDebugInfo("command: key=" + item.Key + ", value=" + GetSubstringCmd(item.Value));
            }
        }

        /// <summary>
        /// Shortens command data for logging (if commands params are too long)
        /// </summary>
        protected virtual string GetSubstringCmd(string cmd)
        {
            if (isUseLogCommandLimit && cmd != null)
            {
                if (cmd.Length > logCommandMaxLength)
                {
                    // With the default limit of 50, a 70-character value is logged as its first 50
                    // characters plus "...". The stored value is unchanged.
                    return cmd.Substring(0, logCommandMaxLength) + "...";
                }
                return cmd;
            }
            else
            {
                return cmd;
            }
        }

        public virtual string GetCommandData(string eventKey, bool isLogError = false)
        {
            if (commandsDict == null)
            {
                logger?.LogWarning("HelperCommandManagerFormatted GetCommandData: commandsDict null");
                return "";
            }
            try
            {
                eventKey = eventKey.Trim();
                // Missing keys and null values both end in the catch and return the empty
                // errorString. The error is logged only when isLogError is set.
                string commandParams = commandsDict[eventKey] ?? throw new NullReferenceException();
                return commandParams;
            }
            catch (Exception e)
            {
                if (isLogError)
                {
                    logger?.LogError($"HelperCommandManagerFormatted key {eventKey}, error: {e}");
                }
                return errorString;
            }
        }

        public virtual string[] GetCommands()
        {
            if (commandsDict == null)
            {
                logger?.LogWarning("HelperCommandManagerFormatted GetCommands: commandsDict null");
                return new string[0];
            }

            List<string> commands = new List<string>();

            foreach (var item in commandsDict)
            {
                commands.Add(item.Value);
            }
            return commands.ToArray();
        }
    }
}
