/*
 * Loads a table of named command strings from JSON text or a file through an IJsonReader, then
 * answers lookups by name. One of the Init methods must run first. It replaces the whole table
 * with a copy whose keys ignore case, or leaves the table null after any load failure. With a null
 * table every lookup returns an empty result and logs a warning. Loaded entries are echoed to the
 * logger, with long values cut short.
 */
using System;
using System.Collections.Generic;
using ModHelper.Interfaces;

namespace ModHelper
{
    public class CommandManager : ICommandManager
    {
        /// <summary>
        /// Null until a load succeeds, and null again after a failed one; GetCommandData and
        /// GetCommands test for this before using it.
        /// </summary>
        private Dictionary<string, string> commandsDict;
        private readonly ILogger logger;
    
        /// <summary>
        /// Cut length for logged values only; it never limits stored or returned commands.
        /// GetSubstringCmd reads it together with the flag below.
        /// </summary>
        public int logCommandMaxLength = 50;
        public bool useLogCommandLimit = true;
    
        public CommandManager(ILogger logger) => this.logger = logger;
        
        public virtual void InitFromFile(string path, IJsonReader reader)
        {
            try
            {
                var data = reader.FromFile<Dictionary<string, string>>(path);
                // The copy makes lookups ignore case. If the reader returns null, or two keys
                // differ only by case such as "Run" and "run", the constructor throws and the
                // catch leaves the table null.
                commandsDict = new Dictionary<string, string>(data, StringComparer.OrdinalIgnoreCase);
                PrintLoadedCommands();
            }
            catch (Exception e)
            {
                logger?.LogError($"{nameof(CommandManager)}->{nameof(InitFromFile)} load: {e}");
                commandsDict = null;
            }
        }
        
        public virtual void InitFromString(string data, IJsonReader reader)
        {
            try
            {
                var dictionary = reader.FromString<Dictionary<string, string>>(data);
                commandsDict = new Dictionary<string, string>(dictionary, StringComparer.OrdinalIgnoreCase);
                PrintLoadedCommands();
            }
            catch (Exception e)
            {
                logger?.LogError($"{nameof(CommandManager)}->{nameof(InitFromString)} load: {e}");
                commandsDict = null;
            }
        }
        
        protected virtual void PrintLoadedCommands()
        {
            if (commandsDict == null)
            {
                logger?.LogWarn($"{nameof(CommandManager)}->{nameof(PrintLoadedCommands)}: dict null");
                return;
            }
            logger?.LogInfo($"{nameof(CommandManager)}->{nameof(PrintLoadedCommands)}: found commands {commandsDict.Count}");
            foreach (var item in commandsDict)
            {
                logger?.LogDebug($"command: key={item.Key}, value={GetSubstringCmd(item.Value)}");
            }
        }
       
        protected virtual string GetSubstringCmd(string cmd)
        {
            if (cmd == null) return string.Empty;
            if (!useLogCommandLimit) return cmd;
            // With the default limit of 50, a 60-character command is logged as its first 50
            // characters plus "...", and one of exactly 50 characters is logged unchanged.
            if (cmd.Length > logCommandMaxLength)
            {
                return $"{cmd.Substring(0, logCommandMaxLength)}...";
            }
            return cmd;
        }
        
        /// <summary>
        /// Builds a fresh JsonReader that shares this manager's logger, with verbose tracing off.
        /// </summary>
        public virtual void InitFromFile(string path) => InitFromFile(path, new JsonReader(logger));

        public virtual void InitFromString(string data) => InitFromString(data, new JsonReader(logger));

        public virtual string GetCommandData(string eventKey, bool isLogError) => GetCommandData(eventKey);

        public virtual string GetCommandData(string eventKey)
        {
            if (commandsDict == null)
            {
                logger?.LogWarn($"{nameof(CommandManager)}->{nameof(GetCommandData)}: {nameof(commandsDict)} null");
                return string.Empty;
            }
    
            try
            {
                // Trimming first lets " jump " find the key "jump"; a null key throws here and
                // ends in the catch.
                eventKey = eventKey.Trim();
                // An absent key throws from the indexer, and a stored null is turned into an
                // exception, so both reach the catch and return an empty string after an error
                // log.
                return commandsDict[eventKey] ?? throw new NullReferenceException();
            }
            catch (Exception e)
            {
                logger?.LogError($"{nameof(CommandManager)}->{nameof(GetCommandData)} key {eventKey}, error: {e}");
                return string.Empty;
            }
        }

        public virtual string[] GetCommands()
        {
            if (commandsDict == null)
            {
                logger?.LogWarn($"{nameof(CommandManager)}->{nameof(GetCommands)}: {nameof(commandsDict)} null");
                return Array.Empty<string>();
            }

            // Only values are returned, in the table's enumeration order; keys are not included.
            var commands = new string[commandsDict.Count];
            int i = 0;
            foreach (var item in commandsDict)
            {
                commands[i++] = item.Value;
            }
            return commands;
        }
    }
}
