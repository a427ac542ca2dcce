/*
 * Keeps a registry of console commands keyed by id and dispatches text command lines to them. A
 * line is split on ';' into commands, and each command is split on spaces into a name plus
 * arguments. The name selects the registered command, which receives the remaining tokens.
 * IsValidCommandLine runs each command's own argument check without executing anything. RunCommand
 * executes the commands in order and passes the events data to commands that accept it. The public
 * flags and length limits control how much of each command reaches the optional logger.
 */
using System;
using System.Collections.Generic;
using ModHelper.Interfaces;
using EventsIO.Interfaces;
using System.Linq;

namespace ModHelper
{
    /// <summary>
    /// Command system! Register custom console command with id and Execute function (which get args parameter)
    /// Then execute commands like:
    /// RESTART_GAME ;     REMOVE_PRIVILEGE_EVENTS mySuperEvent;     SET_ZOOM 2;     CAMERA_LOOK_AT 1 2 5.1 180;    AUDIO_PLAY INVASION_START;    MY_CUSTOM_COMMAND some_param 2.2 true
    /// </summary>
    public class CommandConsole
    {
        /// <summary>
        /// Keyed by IConsoleCommand.Id with the default case-sensitive comparer, so "set_zoom" does
        /// not match a command registered as "SET_ZOOM".
        /// </summary>
        private readonly Dictionary<string, IConsoleCommand> consoleCommandsDict;
        private readonly IDebugLogger logger;
        /// <summary>
        /// Names listed here pass IsValidCommandLine without any argument check, even when no
        /// command with that name is registered.
        /// </summary>
        private readonly List<string> ignoreValidationCommands;

        public bool isLogCheckCommand = true;
        public bool isLogCheckCommandParameters = true;
        public int logCheckCommandParametersMaxLength = 40;

        public bool isLogProcessCommand = true;
        public bool isLogProcessCommandParameters = true;
        public int logProcessCommandParametersMaxLength = 40;

        public CommandConsole(IDebugLogger logger = null, List<string> ignoreValidationCommands = null)
        {
            consoleCommandsDict = new Dictionary<string, IConsoleCommand>();
            this.logger = logger;
            this.ignoreValidationCommands = ignoreValidationCommands;
        }

        public void RegisterCommand(IConsoleCommand command)
        {
            // Null commands and ones with a null or empty id are logged and skipped. A command
            // whose id is already in use replaces the earlier one.
            if (string.IsNullOrEmpty(command?.Id))
            {
                logger?.LogWarning($"UtilityConsole.RegisterCommand: invalid console command");
                return;
            }
            consoleCommandsDict[command.Id] = command;
        }

        public static string[] ParseCommandLine(string commandLine)
        {
            // Empty segments are removed, but a segment of only spaces is kept: "A 1;;B" gives ["A
            // 1", "B"], while "A; ;B" gives ["A", " ", "B"].
            return commandLine.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string[] ParseArgs(string command)
        {
            // Only the space character separates arguments, and runs of spaces collapse, so
            // "SET_ZOOM  2" gives ["SET_ZOOM", "2"]. Tabs stay inside tokens.
            return command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private string GetCmdName(string cmd)
        {
            string[] args = cmd.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length >= 1)
            {
                return args[0];
            }
            return "";
        }

        private void LogCommand(string funcPrefix, string cmd, bool isLog, bool isLogParams, int maxLen)
        {
            if (logger == null || !isLog)
            {
                return;
            }

            if (string.IsNullOrEmpty(cmd))
            {
                logger.LogWarning($"{funcPrefix} null or empty");
                return;
            }

            if (isLogParams)
            {
                // For example, with maxLen 40 a 55-character command is logged as its first 40
                // characters followed by "...".
                if (cmd.Length > maxLen)
                {
                    string substr = cmd.Substring(0, maxLen);
                    logger.Log($"{funcPrefix} " + substr + "...");
                }
                else
                {
                    logger.Log($"{funcPrefix} " + cmd);
                }
            }
            else
            {
                // With parameter logging off, only the command name (the first token) is written.
                logger.Log($"{funcPrefix} " + GetCmdName(cmd));
            }
        }

        /// <summary>
        /// Check command line validness (but not execute)
        /// </summary>
        public bool IsValidCommandLine(string commandLine)
        {
            try
            {
                // Null and empty lines are rejected here. A line made only of ';' characters
                // splits into no commands and is rejected by the count check below.
                if (string.IsNullOrEmpty(commandLine))
                {
                    logger?.LogDebugError($"UtilityConsole.IsValidCommandLine: invalid command line");
                    return false;
                }

                string[] commands = ParseCommandLine(commandLine);
                if ((commands == null) || (commands.Length < 1))
                {
                    logger?.LogDebugError($"UtilityConsole.IsValidCommandLine: invalid commands count");
                    return false;
                }

                bool isValidCommands = true;

                foreach (var command in commands)
                {
                    // Trimming turns a whitespace-only segment such as " " into "". ParseArgs then
                    // returns zero arguments, which marks the line invalid.
                    string commandTrimmed = command?.Trim();

                    LogCommand("UtilityConsole.IsValidCommandLine: check command", commandTrimmed,
                        isLogCheckCommand, isLogCheckCommandParameters, logCheckCommandParametersMaxLength);

                    string[] args = ParseArgs(commandTrimmed);
                    if ((args == null) || (args.Length < 1))
                    {
                        logger?.LogDebugError($"UtilityConsole.IsValidCommandLine: invalid commands count");
                        isValidCommands = false;
                        // Checking continues after a failure so every bad command gets logged. The
                        // result stays false once any command fails.
                        continue;
                    }

                    string commandKey = args[0];
                    if (ignoreValidationCommands?.Contains(commandKey) == true)
                    {
                        logger?.LogDebugInfo($"UtilityConsole.IsValidCommandLine: validation is ignored for this command");
                        continue; //ignore validation
                    }

                    if (consoleCommandsDict.ContainsKey(commandKey))
                    {
                        // The command's validator sees only the arguments after the name; for
                        // "SET_ZOOM 2" it gets ["2"].
                        var preValidRes = consoleCommandsDict[commandKey].IsValidCommandArgs(args.Skip(1));
                        if (!preValidRes)
                        {
                            logger?.LogDebugError($"UtilityConsole.IsValidCommandLine: command with id {commandKey} is invalid");
                        }
                        isValidCommands &= preValidRes;
                    }
                    else
                    {
                        logger?.LogDebugError($"UtilityConsole.IsValidCommandLine: can't find custom command with id {commandKey}");
                        isValidCommands = false;
                    }
                }

                return isValidCommands;
            }
            catch (Exception e)
            {
                // An exception thrown by any validator makes the whole line invalid.
                logger?.LogDebugError($"UtilityConsole.IsValidCommandLine: error: {e}");
                return false;
            }
        }

        public bool RunCommand(string commandLine, IEventsData data, Action<string> onCustomCommandNotFound = null)
        {
            try
            {
                // Segments are not trimmed here. A segment of only spaces gives an empty array, so
                // args[0] throws. That ends in the outer catch, which returns false and skips the
                // remaining commands; a null line behaves the same way.
                foreach (var command in ParseCommandLine(commandLine))
                {
                    LogCommand("UtilityConsole.RunCommand: process command", command,
                        isLogProcessCommand, isLogProcessCommandParameters, logProcessCommandParametersMaxLength);

                    var args = ParseArgs(command);
                    string commandKey = args[0];
                    if (consoleCommandsDict.ContainsKey(commandKey))
                    {
                        try
                        {
                            // Commands implementing IConsoleCommandWithData receive the events
                            // data as well. All other commands receive only the arguments.
                            if (consoleCommandsDict[commandKey] is IConsoleCommandWithData cCMDWithData)
                            {
                                cCMDWithData.Execute(args.Skip(1), data);
                            }
                            else
                            {
                                consoleCommandsDict[commandKey].Execute(args.Skip(1));
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception from one command is logged and the loop continues.
                            // Later commands still run, and the method can still return true.
                            logger?.LogError($"UtilityConsole.RunCommand: execute command error {e}");
                        }
                    }
                    else
                    {
                        if (onCustomCommandNotFound != null)
                        {
                            // When a handler is given, it receives the command text instead of the
                            // error being logged.
                            onCustomCommandNotFound(command);
                        }
                        else
                        {
                            logger?.LogError($"UtilityConsole.RunCommand: execute command not found error");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger?.LogError($"UtilityConsole.RunCommand: error {e}");
                return false;
            }
            // True only means no unexpected error stopped the loop. Unknown or failing commands do
            // not change it.
            return true;
        }
    }
}
