/*
 * Maps command IDs to network command handlers and runs semicolon-separated command lines, each
 * entry pipe-separated as user name, command ID, then arguments. Registering an existing ID
 * replaces the earlier handler, and handlers with a null or empty ID are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using forest_mod.Commands.Interfaces;
using ModHelper;
using ModHelper.Interfaces;

namespace forest_server_mod.Services
{
    public class NetConsole
    {
        private readonly Dictionary<string, INetCommand> consoleCommandsDict;
        private readonly IDebugLogger logger;

        public NetConsole(IDebugLogger logger = null)
        {
            consoleCommandsDict = new Dictionary<string, INetCommand>();
            this.logger = logger;
        }

        public void RegisterCommand(INetCommand command)
        {
            if (string.IsNullOrEmpty(command?.Id))
            {
                logger?.Log("NetConsole.RegisterCommand: invalid console command");
                return;
            }

            consoleCommandsDict[command.Id] = command;
            logger?.Log($"NetConsole.RegisterCommand: {command.Id} registered");
        }

        /// <summary>
        /// Empty pieces are dropped, so "a|b;;c|d;" yields two commands.
        /// </summary>
        public string[] ParseCommandLine(string commandLine)
        {
            return commandLine.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Empty fields are kept, so "user||x" gives three parts with an empty command ID.
        /// </summary>
        public string[] ParseArgs(string command)
        {
            return command.Split(new[] {'|'});
        }

        /// <summary>
        /// Returns false only when something outside a handler throws, such as a null commandLine;
        /// a handler's own exception is logged and the loop goes on, and entries with fewer than
        /// two fields are skipped. Unknown IDs pass the whole entry to onCustomCommandNotFound when
        /// one is given.
        /// </summary>
        public bool RunCommand(string commandLine, Action<string> onCustomCommandNotFound = null)
        {
            try
            {
                var commands = ParseCommandLine(commandLine);
                foreach (var commandStr in commands)
                {
                    logger?.Log($"NetConsole.RunCommand: process '{commandStr}'");
                    var commandArgs = ParseArgs(commandStr);
                    if (commandArgs.Length < 2)
                    {
                        logger?.Log("NetConsole.RunCommand: error, invalid command args. Can't find key and version.");
                        continue;
                    }

                    var UserName = commandArgs[0];
                    var commandId = commandArgs[1];
                    if (consoleCommandsDict.ContainsKey(commandId))
                    {
                        try
                        {
                            // Passes the remaining fields as arguments, e.g. "u|id|1|2" gives user
                            // "u" and arguments "1" and "2".
                            consoleCommandsDict[commandId].NetExecute(UserName, commandArgs.Skip(2));
                        }
                        catch (Exception e)
                        {
                            logger?.Log($"NetConsole.RunCommand: execute command error {e}");
                        }
                    }
                    else
                    {
                        if (onCustomCommandNotFound != null)
                        {
                            onCustomCommandNotFound(commandStr);
                        }
                        else
                        {
                            logger?.Log($"NetConsole.RunCommand: execute command ({commandId}) not found error. \n Exists:");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger?.Log($"NetConsole.RunCommand: {e}");
                return false;
            }
            return true;
        }
    }
}
