/*
 * Keeps a table of console commands by Id and runs lines of them. A line holds commands separated
 * by ';'; each command is a name followed by space-separated arguments, and the name selects the
 * registered command that receives the rest. IsValidCommandLine asks each command to check its
 * arguments, while RunCommand executes them in order, passing event data to commands that accept
 * it and sending unknown ones to a callback. Commands must be registered before either method can
 * find them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EventsIO.Interfaces;
using ModHelper.Interfaces;

namespace ModHelper
{
    /// <summary>
    /// Utility class for console commands logic
    /// </summary>
    public class UtilityConsole
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"> Logger </param>
        /// <param name="ignoreValidationCommands"> ids to ignore in validation </param>
        public UtilityConsole(IDebugLogger logger = null, List<string> ignoreValidationCommands = null)
        {
            // Lookups use the default, case-sensitive comparer, so a command name must match its
            // Id exactly.
            consoleCommandsDict = new Dictionary<string, IConsoleCommand>();
            this.logger = logger;
            this.ignoreValidationCommands = ignoreValidationCommands;
        }
        
        private readonly Dictionary<string, IConsoleCommand> consoleCommandsDict;
        private readonly IDebugLogger logger;
        private readonly List<string> ignoreValidationCommands;

        /// <summary> Register new console command </summary>
        /// <param name="command"></param>
        public void RegisterCommand(IConsoleCommand command)
        {
            var commandId = command?.Id;
            if (string.IsNullOrEmpty(commandId))
            {
                logger?.Log($"{nameof(UtilityConsole)}.{nameof(RegisterCommand)}: invalid console command");
                return;
            }

            // A later command with the same Id replaces the earlier one.
            consoleCommandsDict[commandId] = command;
        }

        /// <summary> Parse command data from line. </summary>
        /// <param name="commandLine"></param>
        public static string[] ParseCommandLine(string commandLine)
        {
            // Empty pieces are dropped, so a;;b; gives two commands, but a piece made only of
            // spaces is kept.
            return commandLine.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary> Parse command args from string</summary>
        /// <param name="command"> One command string </param>
        public static string[] ParseArgs(string command)
        {
            // Splits on the space character only and drops empty entries, so ' give  5' gives give
            // and 5; tabs stay inside arguments.
            return command.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool IsValidCommandLine(string commandLine)
        {
            try
            {
                if (string.IsNullOrEmpty(commandLine))
                {
                    logger?.LogDebugError($"{nameof(UtilityConsole)}.{nameof(IsValidCommandLine)}: invalid command line");
                    return false;
                }

                string[] commands = ParseCommandLine(commandLine);
                if (commands == null || commands.Length < 1)
                {
                    logger?.LogDebugError($"{nameof(UtilityConsole)}.{nameof(IsValidCommandLine)}: invalid commands count");
                    return false;
                }

                bool isCommandsValid = true;
                foreach (var cmd in commands)
                {
                    // A piece made only of spaces trims to empty and yields no arguments, which
                    // makes the whole line invalid; for example, 'spawn 3; ' fails.
                    string s = cmd?.Trim();
                    logger?.Log($"{nameof(UtilityConsole)}.{nameof(IsValidCommandLine)}: check command {s}");
                    var cmdArgs = ParseArgs(s);
                    if (cmdArgs == null || cmdArgs.Length < 1)
                    {
                        logger?.LogDebugError($"{nameof(UtilityConsole)}.{nameof(IsValidCommandLine)}: invalid commands count");
                        isCommandsValid = false;
                        continue;
                    }

                    var commandName = cmdArgs[0];
                    // Names on this list count as valid without a registered command or an
                    // argument check.
                    if (ignoreValidationCommands?.Contains(commandName) == true)
                    {
                        logger?.LogDebugInfo($"{nameof(UtilityConsole)}.{nameof(IsValidCommandLine)}: validation is ignored for this command");
                        continue;
                    }
                    
                    if (consoleCommandsDict.ContainsKey(commandName))
                    {
                        // The &= operator evaluates its right side every time, so each command's
                        // check still runs and logs after an earlier one has failed.
                        isCommandsValid &= consoleCommandsDict[commandName]
                            .IsValidCommandArgs(cmdArgs.Skip(1));
                    }
                    else
                    {
                        logger?.LogDebugError($"{nameof(UtilityConsole)}.{nameof(IsValidCommandLine)}: can't find custom command with id {commandName}");
                        isCommandsValid = false;
                    }
                }

                // True only if every piece named an ignored command or a registered one whose
                // arguments passed.
                return isCommandsValid;
            }
            catch (Exception e)
            {
                logger?.LogDebugError($"{nameof(UtilityConsole)}.{nameof(IsValidCommandLine)}: error: {e}");
                // An exception from any command's check makes the whole line invalid.
                return false;
            }
        }

        /// <summary>
        /// Run registered console commands. Can be called when data isn't read.
        /// </summary>
        /// <param name="commandLine">Commands data</param>
        /// <param name="data">Optional events data for commands</param>
        /// <param name="onCustomCommandNotFound">Handler: custom command not found</param>
        public bool RunCommand(string commandLine, IEventsData data, Action<string> onCustomCommandNotFound = null)
        {
            try
            {
                var commands = ParseCommandLine(commandLine);
                foreach (var c in commands)
                {
                    logger?.Log($"{nameof(UtilityConsole)}.{nameof(RunCommand)}: process '{c}'");
                    var cmdArgs = ParseArgs(c);
                    // A piece made only of spaces yields no arguments, so this index throws and
                    // the outer catch returns false; commands before it have already run, and
                    // later ones never run. A null line also ends in that catch.
                    var commandName = cmdArgs[0];
                    if (consoleCommandsDict.ContainsKey(commandName))
                    {
                        try
                        {
                            // Commands that implement IConsoleCommandWithData get the event data
                            // as well as the arguments; others get only the arguments.
                            if (consoleCommandsDict[commandName] is IConsoleCommandWithData commandWithData)
                            {
                                commandWithData.Execute(cmdArgs.Skip(1), data);
                            }
                            else
                            {
                                consoleCommandsDict[commandName].Execute(cmdArgs.Skip(1));
                            }
                            continue;
                        }
                        catch (Exception e)
                        {
                            // A failing command is logged, and the loop goes on with the next one.
                            logger?.Log($"{nameof(UtilityConsole)}.{nameof(RunCommand)}: execute command error {e}");
                            continue;
                        }
                    }

                    if (onCustomCommandNotFound != null)
                    {
                        // The callback receives the whole untrimmed piece, name and arguments
                        // together.
                        onCustomCommandNotFound.Invoke(c);
                    }
                    else
                    {
                        logger?.Log($"{nameof(UtilityConsole)}.{nameof(RunCommand)}: execute command not found error");
                    }
                }
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(UtilityConsole)}.{nameof(RunCommand)}: error {e}");
                return false;
            }

            // True means the line was processed, not that every command was found or succeeded.
            return true;
        }
    }
}
