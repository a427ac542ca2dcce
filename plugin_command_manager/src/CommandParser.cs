/*
 * Turns command script text into command objects. ParseCommands strips comments, then repeatedly
 * reads a command name with GetNextWord. Ids registered as group commands have their arguments
 * read by GetNextGroupArgs, and all other ids by GetNextArgs. The resulting name and argument
 * pairs are mapped to ICommand objects by GenerateCommands and wrapped in a CommandBlock. Each
 * reader returns how many characters it consumed from its start index, and callers move their own
 * index by that count. Nested calls whose id belongs to a parser command are evaluated in place,
 * and ParseSubtasks separately collects create_task blocks as id and body pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using jalterix;
using plugin_command_manager.Commands;
using plugin_command_manager.Data;
using utility_plugin.Interfaces;
using Object = System.Object;

namespace plugin_command_manager
{
    //Commands are:
    //delay(float seconds)
    //echo(string text)
    //random(a,b,c,d...)
    //ramdom_command_line(){ command1 \n command2 \n command3}
    //random_group(){ echo(a)\necho(b)\n}
    //random_group_with_weight(){a1.5;b1.5;c1;d2;e1}
    //resume_sound(soundId)
    //repeat(3){random(a,b,c)}
    public class CommandParser
    {
        //get list of all parser command IDs
        public String[] ParserCommandIdArray => parserCommands?.Select(item => item.Id).ToArray();

        /// <summary>
        /// Prototype parser commands built with null args; they are only consulted for their Id and
        /// to compute a value from argument lists found inside other commands' arguments.
        /// </summary>
        public readonly List<IParserCommand> parserCommands;

        /// <summary>
        /// Filled by AddCustomAlert, which each CustomAlertCommand receives as its callback; each
        /// entry is a command-type Subtask whose only arg is the alert data.
        /// </summary>
        public readonly Queue<Subtask> commandCustomAlerts = new Queue<Subtask>();

        /// <summary>
        /// logger and isDebug are stored before parserCommands is built because the config var
        /// prototypes are given this.logger.
        /// </summary>
        public CommandParser(IPluginLogger logger = null, bool isDebug = false)
        {
            this.logger = logger;
            this.isDebug = isDebug;

            // Ids in this set have their arguments read as a body ending at '<id>_end' instead of
            // a bracketed list; RegisterGroupCommandId can add more.
            groupCommands = new HashSet<string>()
            {
                "random_command_line",
                "random_group",
                "random_group_with_weight",
                "repeat",
                "custom_alert"
            };

            parserCommands = new List<IParserCommand>()
            {
                GenerateRandomCommand(null),
                GenerateRandomRangeIntCommand(null),
                GenerateRandomRangeFloatCommand(null),
                new ConfigVarCommand(null, this.logger),
                new ConfigVarIntToMsCommand(null, this.logger),
                new ConfigVarFloatToMsCommand(null, this.logger),
                new ConfigVarDivideIntCommand(null, this.logger),
                new ConfigVarMultIntCommand(null, this.logger),
                new ConfigVarMultIntToMsCommand(null, this.logger)
            };
        }

        /// <summary>
        /// Resolves any id that GenerateCommands does not handle itself into a plugin; when unset,
        /// PluginCommand receives null.
        /// </summary>
        public Func<String, ICommandPlugin> PluginGetter { get; set; }

        protected readonly IPluginLogger logger;

        protected readonly HashSet<String> groupCommands;

        private readonly bool isDebug;

        /// <summary>
        /// Shared converter that reads typed values from an argument enumerator; the Generate
        /// methods call it in argument order, so each read takes the next item.
        /// </summary>
        protected CommandArgsConverter argsConverter = new CommandArgsConverter(null);

        protected InvalidCommand GenerateInvalidCommand(String id, String errorMessage = "parse command error")
        {
            return new InvalidCommand(id, errorMessage);
        }

        protected DelayCommand GenerateDelayCommand(IEnumerable<String> args)
        {
            // args is null for a command written without arguments, so the enumerator handed to
            // the converter can be null too.
            var ie = args?.GetEnumerator();
            return new DelayCommand(argsConverter.ReadFloat(ie));
        }

        protected EchoCommand GenerateEchoCommand(IEnumerable<String> args)
        {
            var ie = args?.GetEnumerator();
            return new EchoCommand(argsConverter.ReadString(ie));
        }

        protected RandomCommand GenerateRandomCommand(IEnumerable<string> args)
        {
            return new RandomCommand(args);
        }

        protected RandomRangeIntCommand GenerateRandomRangeIntCommand(IEnumerable<string> args)
        {
            return new RandomRangeIntCommand(args);
        }

        protected RandomRangeFloatCommand GenerateRandomRangeFloatCommand(IEnumerable<string> args)
        {
            return new RandomRangeFloatCommand(args);
        }

        protected RandomCommandLine GenerateRandomCommandLine(IEnumerable<String> args)
        {
            return new RandomCommandLine(args);
        }

        protected RandomGroupCommand GenerateRandomGroupCommand(IEnumerable<String> args)
        {
            return new RandomGroupCommand(args);
        }

        protected RandomGroupWithWeightCommand GenerateRandomGroupWithWeightCommand(IEnumerable<String> args)
        {
            return new RandomGroupWithWeightCommand(args);
        }

        protected RepeatCommand GenerateRepeatCommand(IEnumerable<String> args)
        {
            var ie = args?.GetEnumerator();
            // The count must be read before the body because it is the first of the two items
            // GetNextScriptCommandArgs returns; e.g. args ["3", "){echo(a)} "] give repeatCount 3
            // and that body string.
            int repeatCount = argsConverter.ReadInt(ie);
            return new RepeatCommand(argsConverter.ReadString(ie), repeatCount);
        }

        protected ResumeSound GenerateResumeSoundCommand(IEnumerable<String> args)
        {
            var ie = args?.GetEnumerator();
            return new ResumeSound(logger, argsConverter.ReadString(ie));
        }

        protected ResumeVideo GenerateResumeVideoCommand(IEnumerable<String> args)
        {
            var ie = args?.GetEnumerator();
            return new ResumeVideo(logger, argsConverter.ReadString(ie));
        }

        protected PauseSound GeneratePauseSoundCommand(IEnumerable<String> args)
        {
            var ie = args?.GetEnumerator();
            return new PauseSound(logger, argsConverter.ReadString(ie));
        }

        protected PauseVideo GeneratePauseVideoCommand(IEnumerable<String> args)
        {
            var ie = args?.GetEnumerator();
            return new PauseVideo(logger, argsConverter.ReadString(ie));
        }

        protected ResumeSoundCounter GenerateResumeSoundCounterCommand(IEnumerable<String> args)
        {
            var ie = args?.GetEnumerator();
            // The three string arguments are taken by position and passed on unchanged together
            // with isDebug.
            string p1 = argsConverter.ReadString(ie);
            string p2 = argsConverter.ReadString(ie);
            string p3 = argsConverter.ReadString(ie);
            return new ResumeSoundCounter(logger, p1, p2, p3, isDebug);
        }

        protected ResumeVideoCounter GenerateResumeVideoCounterCommand(IEnumerable<String> args)
        {
            var ie = args?.GetEnumerator();
            string p1 = argsConverter.ReadString(ie);
            string p2 = argsConverter.ReadString(ie);
            string p3 = argsConverter.ReadString(ie);
            return new ResumeVideoCounter(logger, p1, p2, p3, isDebug);
        }

        protected void AddCustomAlert(String alertId, String alertData)
        {
            logger?.LogDebug($"trigger AddCustomAlert for {alertId}");
            // The alert is queued, not run here; it waits in commandCustomAlerts as a command
            // Subtask with the alert id.
            commandCustomAlerts.Enqueue(new Subtask()
                                            {id = alertId, type = eCreateTaskType.TYPE_COMMANDS, args = new[] { alertData }});
        }

        protected CustomAlertCommand GenerateCustomAlertCommand(IEnumerable<String> args)
        {
            var ie = args?.GetEnumerator();
            string p1 = argsConverter.ReadString(ie);
            string p2 = argsConverter.ReadString(ie);
            // AddCustomAlert is passed as a method group so the command can push alerts into this
            // parser's queue.
            return new CustomAlertCommand(logger, p1, p2, AddCustomAlert);
        }

        protected PluginCommand GeneratePluginCommand(string id, IEnumerable<String> args)
        {
            // The plugin is looked up by the same id the script used, and the arguments pass
            // through untouched.
            return new PluginCommand(PluginGetter?.Invoke(id), id, args);
        }

        protected virtual IEnumerable<ICommand> GenerateCommands(IEnumerable<ParsedCommandItem> parsedCommands)
        {
            // Select is lazy: each ICommand is built only when the result is enumerated, and every
            // new enumeration builds fresh instances, so constructor exceptions surface then and
            // are turned into InvalidCommand.
            return parsedCommands.Select<ParsedCommandItem, ICommand>((item) =>
            {
                if (item == null)
                {
                    // A null item becomes an InvalidCommand with an empty id instead of stopping
                    // the whole block.
                    return new InvalidCommand("", "Found null ParsedCommandItem");
                }
                try
                {
                    switch (item.id)
                    {
                        // Ids are matched exactly and case-sensitively; any other id, including a
                        // misspelt built-in, goes to the plugin lookup in the default branch.
                        case "delay":
                            return GenerateDelayCommand(item.args);
                        case "random":
                            return GenerateRandomCommand(item.args);
                        case "random_command_line":
                            return GenerateRandomCommandLine(item.args);
                        case "random_group":
                            return GenerateRandomGroupCommand(item.args);
                        case "random_group_with_weight":
                            return GenerateRandomGroupWithWeightCommand(item.args);
                        case "repeat":
                            return GenerateRepeatCommand(item.args);
                        case "custom_alert":
                            return GenerateCustomAlertCommand(item.args);
                        case "echo":
                            return GenerateEchoCommand(item.args);
                        case "pause_sound":
                            return GeneratePauseSoundCommand(item.args);
                        case "pause_video":
                            return GeneratePauseVideoCommand(item.args);
                        case "resume_sound":
                            return GenerateResumeSoundCommand(item.args);
                        case "resume_video":
                            return GenerateResumeVideoCommand(item.args);
                        case "resume_sound_counter":
                            return GenerateResumeSoundCounterCommand(item.args);
                        case "resume_video_counter":
                            return GenerateResumeVideoCounterCommand(item.args);
                        case "move_alert":
                            return new MoveAlertCounter(item.args, logger);
                        case "reset_move_alert":
                            return new MoveAlertResetCounter(item.args, logger);
                        case "resume_move_alert":
                            return new MoveAlertResumeCounter(item.args, logger);
                        case "update_alert_animation_config":
                            return new UpdateAlertAnimationConfig(item.args, logger);
                        case "notify":
                            return new NotifyCommand(item.args, logger);
                        case "notify_capture_window":
                            return new NotifyCaptureWindowCommand(item.args, logger);
                        case "update_command_config":
                            return new UpdateCommandConfig(item.args, logger);
                        default:
                            return GeneratePluginCommand(item.id, item.args);
                    }
                }
                catch (Exception e)
                {
                    // Arguments are joined with '||' so the message shows where each one ends,
                    // e.g. [a||b c].
                    string ae = item.args != null ? string.Join("||", item.args) : "";
                    return GenerateInvalidCommand(item.id, $"Generating command error: {e} for command args=[{ae}]");
                }
            });
        }

        /// <summary>
        /// Linear scan from startIndex for the first character accepted by the predicate; returns
        /// -1 when none is, including when startIndex is at or past the end.
        /// </summary>
        protected int FindStartIndex(string text, int startIndex, Func<char, bool> isValidChar)
        {
            int len = text.Length;
            for (int i = startIndex; i < len; i++)
            {
                char c = text[i];

                if (isValidChar(c))
                {
                    return i;
                }
            }

            return -1;
        }

        protected bool IsWordSymbol(char c)
        {
            // Word characters are ASCII letters, digits, '_', '.' and '-', so ids like a.b-1 are
            // read as one word and numbers like -1.5 stay whole.
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_' || c == '.' || c == '-';
        }

        protected bool IsNotWordSymbol(char c)
        {
            return !IsWordSymbol(c);
        }

        protected bool IsRoundBracketSymbol(char c)
        {
            return c == '(' || c == ')';
        }

        protected bool IsWordOrCommandArgSymbol(char c)
        {
            // Adds the characters that can begin or separate arguments: ';', ',', quotes and round
            // brackets. Whitespace, newlines and braces are not included, so FindStartIndex skips
            // over them.
            return IsWordSymbol(c) || c == ';' || c == ',' || c == '"' || c == '\'' || IsRoundBracketSymbol(c);
        }

        protected bool IsNotWordOrCommandArgSymbol(char c)
        {
            return !IsWordOrCommandArgSymbol(c);
        }

        public ParsedTextWordBlock GetNextWord(string text) => GetNextWord(text, 0);

        //Read a word with dots (commands support . as unique tags)
        public ParsedTextWordBlock GetNextWord(string text, int startIndex)
        {
            int len = text.Length;
            int wordStart = FindStartIndex(text, startIndex, IsWordSymbol);
            //if we can't find any word symbol
            if (wordStart == -1)
            {
                // No word ahead: everything to the end counts as consumed and text stays null,
                // which callers treat as the end of input.
                return new ParsedTextWordBlock()
                           {isEndReached = true, parsedSymbolsCount = len - startIndex};
            }

            int resultSymbols = 0;
            // Step back from the first non-word character so end points at the word's last
            // character.
            int end = FindStartIndex(text, wordStart, IsNotWordSymbol);
            bool isEndReached = false;
            if (end != -1)
            {
                end--;
            }

            string parsedText;
            if (end != -1)
            {
                // The count runs from startIndex, so leading separators are included; e.g. "
                // delay(1)" from 0 gives wordStart 2, end 6, count 7 and text "delay", leaving the
                // caller at '('.
                resultSymbols = end - startIndex + 1;
                parsedText = end != 0 ? text.Substring(wordStart, end - wordStart + 1) : "";
            }
            else
            {
                // The word runs to the end of the text; isEndReached tells ParseCommands that this
                // command has no arguments.
                resultSymbols = len - startIndex;
                isEndReached = true;
                parsedText = text.Substring(wordStart);
            }

            return new ParsedTextWordBlock()
                       {isEndReached = isEndReached, parsedSymbolsCount = resultSymbols, text = parsedText};
        }

        //Read until early word is triggered
        public ParsedTextWordBlock ReadUntilStopWord(string text, int startIndex, string stopWord)
        {
            int len = text.Length;
            int resultSymbols = 0;
            StringBuilder result = new StringBuilder();
            StringBuilder wordData = new StringBuilder();
            // Word characters are buffered in wordData and copied to result together with the
            // separator that follows them; a buffered word is compared with stopWord only when a
            // separator arrives.
            for (int i = startIndex; i < len; i++)
            {
                char letter = text[i];
                if (IsNotWordSymbol(letter))
                {
                    if (wordData.ToString() == stopWord)
                    {
                        // The character after the stop word counts as consumed, but the stop word
                        // never reaches result; e.g. "{echo(a)} repeat_end;" with stop word
                        // repeat_end gives text "{echo(a)} " and count 21.
                        resultSymbols++;
                        break;
                    }

                    if (wordData.Length > 0)
                    {
                        result.Append(wordData);
                        wordData = new StringBuilder();
                    }

                    result.Append(letter);
                }
                else
                {
                    wordData.Append(letter);
                }

                resultSymbols++;
            }

            return new ParsedTextWordBlock()
                       {isEndReached = resultSymbols == len, parsedSymbolsCount = resultSymbols, text = result.ToString()};
        }

        /// <summary>
        /// ParserCommandIdArray is rebuilt on every access, so each check builds a fresh id array.
        /// </summary>
        protected bool IsParserCommand(string id) => parserCommands != null && ParserCommandIdArray.Contains(id);

        /// <summary>
        /// Returns the value computed by the first prototype whose Id matches, or null when none
        /// does; callers add that string as an ordinary argument.
        /// </summary>
        protected String GetParserCommandParameter(String id, IEnumerable<string> args)
        {
            foreach (IParserCommand cmd in parserCommands)
            {
                if (cmd.Id == id)
                {
                    return cmd.GetCommandParameterWithCustomArgs(args);
                }
            }

            return null;
        }

        /// <summary>
        /// Reads a bracketed argument list starting at or before its '(' and stops at an unquoted
        /// ')' or ';', or after the word '&lt;commandId&gt;_end'; the count stops before the
        /// terminating character. Unquoted words are split on any non-word character, quoted text
        /// keeps every character, and a word followed by '(' starts a nested call that is parsed
        /// recursively.
        /// </summary>
        public ParsedTextArgsBlock GetNextArgs(string text, int startIndex, string commandId)
        {
            int len = text.Length;
            int index = FindStartIndex(text, startIndex, IsWordOrCommandArgSymbol);
            if (index == -1)
            {
                // Nothing argument-like ahead: consume the rest and return null args.
                return new ParsedTextArgsBlock { parsedSymbolsCount = len - startIndex};
            }

            //check if we are reach throw the end of the command
            char initialCharacter = text[index];
            if (initialCharacter == ';')
            {
                // A ';' coming first means the command has no arguments; it is consumed together
                // with any separators before it, and args stay null.
                return new ParsedTextArgsBlock { parsedSymbolsCount = (index - startIndex) + 1};
            }

            List<string> args = new List<String>();
            StringBuilder argData = new StringBuilder();
            bool argBeginWithQuotes = false;
            char quoteChar = '"';
            //detect special symbol for text args
            char prevCharacter = '\0';
            // A word equal to this marker followed by a separator ends the list, so a plain call
            // can also be closed by '<commandId>_end'.
            string endCommandName = commandId + "_end";
            // Separators skipped by FindStartIndex count as consumed.
            int resultSymbols = index - startIndex;
            for (int i = index; i < len; i++, resultSymbols++)
            {
                char letter = text[i];
                if (!argBeginWithQuotes)
                {
                    // Terminators only apply outside quotes, so ')' or ';' inside a quoted
                    // argument are kept as text.
                    if (letter == ';' || (IsNotWordSymbol(letter) && argData.ToString() == endCommandName) || letter == ')')
                        break;
                }

                if (letter == '"' || letter == '\'')
                {
                    if (!argBeginWithQuotes)
                    {
                        // The opening quote is dropped; only the same kind of quote, ' or ", can
                        // close the text again.
                        argBeginWithQuotes = true;
                        quoteChar = letter;
                        continue;
                    }
                }

                if (argBeginWithQuotes)
                {
                    // Still inside quotes unless this is the opening quote character without a
                    // backslash before it.
                    if (!(letter == quoteChar && !(letter == quoteChar && prevCharacter == '\\')))
                    {
                        // inside quotation symbols text we will parse all symbols
                        // except when quotation symbols are used inside text
                        if (letter == '\\' && !(letter == '\\' && prevCharacter == '\\'))
                        {
                            // A single backslash is dropped and remembered, so the next character,
                            // such as an escaped quote, is taken literally.
                            prevCharacter = letter;
                            continue;
                        }

                        argData.Append(letter);

                        if (letter == '\\')
                        {
                            // A doubled backslash gives one backslash and clears prevCharacter, so
                            // a quote right after it still closes the argument.
                            prevCharacter = '\0';
                            continue;
                        }
                    }
                    else
                    {
                        // The closing quote ends quoted mode, but the text stays in argData until
                        // the next separator or the end of the list adds it.
                        argBeginWithQuotes = false;
                    }
                }
                else
                {
                    if (letter == '(')
                    {
                        // A '(' with no word before it is the command's own opening bracket and is
                        // skipped.
                        if (argData.Length == 0)
                        {
                            continue;
                        }
                        string idCommand = argData.ToString();
                        // Nested call: in delay(x(1,2)) the recursive read starts at the inner '('
                        // and returns 4, i lands on the inner ')', and the loop increment moves
                        // past it.
                        ParsedTextArgsBlock res = GetNextArgs(text, i, idCommand);
                        if (res.parsedSymbolsCount > 0)
                        {
                            i += res.parsedSymbolsCount;
                            resultSymbols += res.parsedSymbolsCount;
                        }

                        //generate ICommandParser object
                        if (IsParserCommand(idCommand))
                        {
                            // Only registered parser commands are evaluated; their computed string
                            // takes the place of the whole nested call in args.
                            String parsedCommandParam = GetParserCommandParameter(idCommand, res.args);
                            args.Add(parsedCommandParam);

                            argData = new StringBuilder();
                            continue;
                        }

                        continue;
                    }

                    //check only words and not words
                    if (IsWordSymbol(letter))
                    {
                        argData.Append(letter);
                    }
                    else if (IsNotWordSymbol(letter))
                    {
                        // Any other unquoted non-word character, such as a comma, space or
                        // newline, ends the current argument; runs of separators produce no empty
                        // arguments.
                        if (argData.Length > 0)
                        {
                            args.Add(argData.ToString());
                            argData = new StringBuilder();
                        }
                    }
                }

                prevCharacter = letter;
            }

            string restArgData = argData.ToString();
            // Add the last argument unless it is the end marker itself; e.g. in echo(a) the ')'
            // breaks out before "a" is added in the loop, so it is added here.
            if (argData is { Length: > 0 } && restArgData != endCommandName)
            {
                args.Add(restArgData);
            }

            return new ParsedTextArgsBlock {parsedSymbolsCount = resultSymbols, args = args};
        }

        public ParsedTextArgsBlock GetNextCommandLineArgs(string text, int startIndex, string commandId)
        {
            // Each non-blank line of the body before '<commandId>_end' becomes one trimmed
            // argument, so whole command lines are taken instead of comma-separated values.
            string endCommandName = commandId + "_end";
            ParsedTextWordBlock commandLineBlock = ReadUntilStopWord(text, startIndex, endCommandName);
            var argsArray = commandLineBlock
                                .text.Split('\n')
                                .Select((s) => s?.Trim())
                                .Where(s => !string.IsNullOrWhiteSpace(s));

            return new ParsedTextArgsBlock()
                       {args = argsArray, parsedSymbolsCount = commandLineBlock.parsedSymbolsCount};
        }

        public ParsedTextArgsBlock GetNextGroupArgs(string text, int startIndex, string commandId)
        {
            // repeat and custom_alert take a leading value plus a raw script body,
            // random_command_line takes lines, and all other group ids use the group ... group_end
            // scan below.
            if (commandId == "repeat" || commandId == "custom_alert")
            {
                //repeat and custom alert command special logic for group args parsing
                return GetNextScriptCommandArgs(text, startIndex, commandId);
            }

            if (commandId == "random_command_line")
            {
                return GetNextCommandLineArgs(text, startIndex, commandId);
            }

            int len = text.Length;
            List<string> args = new List<String>();
            StringBuilder argGroupData = new StringBuilder();
            StringBuilder wordData = new StringBuilder();
            bool argBeginWithQuotes = false;
            bool argBeginWithCurlyBrackets = false;
            char quoteChar = '"';
            //detect special symbol for text args
            char prevCharacter = '\0';
            string endCommandName = commandId + "_end";
            string beginSubCommandName = "group";
            string endSubCommandName = beginSubCommandName + "_end";
            int resultSymbols = 0;
            // Outside a group, the scan looks ahead to the next word: the end marker stops
            // parsing, and the word group followed by a non-word character switches to group mode.
            // Inside a group, text is copied as written into argGroupData, words wait in wordData
            // until the separator after them, and group_end closes the group as one argument.
            for (int i = startIndex; i < len; i++, resultSymbols++)
            {
                char letter = text[i];
                // This also stops parsing when '<commandId>_end' appears inside an open group; the
                // unfinished group text is kept as the last argument.
                if (!argBeginWithQuotes && IsNotWordSymbol(letter) && wordData.ToString() == endCommandName)
                {
                    string lastSubCommand = argGroupData.ToString();
                    if (string.IsNullOrEmpty(lastSubCommand))
                    {
                        break;
                    }

                    args.Add(lastSubCommand);
                    break;
                }

                if (!argBeginWithCurlyBrackets)
                {
                    // Outside group mode, each position repeats the search for the next word, so
                    // the separators before a word are passed one at a time.
                    int newWordIndex = FindStartIndex(text, i, IsWordSymbol);
                    if (newWordIndex != -1)
                    {
                        //check to escape index overflow
                        if (newWordIndex + endCommandName.Length - 1 >= len)
                        {
                            // Too few characters remain for the end marker to fit, so the rest of
                            // the text is consumed and parsing stops.
                            resultSymbols += (len - newWordIndex);
                            break;
                        }

                        //final command "commandId"_end() check to not include symbols in the results
                        if (text.Substring(newWordIndex, endCommandName.Length) == endCommandName)
                        {
                            // The count covers the gap up to the marker plus the marker itself, so
                            // the caller resumes right after '<commandId>_end'.
                            resultSymbols += (newWordIndex - i) + endCommandName.Length;
                            break;
                        }

                        //detect group(){}
                        const int groupLength = 4; //offset of the last letter of "group"
                        // commandIndex is where the 'p' of group would be; the next character must
                        // be a non-word character or the end of text, so a longer word such as
                        // groups does not match.
                        int commandIndex = newWordIndex + groupLength;

                        if (commandIndex < len && ((commandIndex + 1 < len && !IsWordSymbol(text[commandIndex + 1])) || commandIndex + 1 >= len))
                        {
                            string groupWord = text.Substring(newWordIndex, beginSubCommandName.Length);
                            if (groupWord == beginSubCommandName)
                            {
                                //here we start curly brackets mode
                                argBeginWithCurlyBrackets = true;
                                // Jump to the last letter of group so the loop increment starts
                                // group mode on the next character; both buffers start empty for
                                // this group.
                                resultSymbols += commandIndex - i;
                                i = commandIndex;
                                wordData = new StringBuilder();
                                argGroupData = new StringBuilder();
                            }
                        }
                    }
                }
                else
                {
                    //inside group {} block
                    if (letter == '"' || letter == '\'')
                    {
                        if (!argBeginWithQuotes)
                        {
                            argBeginWithQuotes = true;
                            quoteChar = letter;
                            if (argBeginWithCurlyBrackets)
                            {
                                // Inside a group the opening quote is copied into the group text,
                                // so the quoted section is kept whole.
                                argGroupData.Append(letter);
                            }

                            continue;
                        }
                    }

                    if (argBeginWithQuotes)
                    {
                        if (letter != quoteChar || (letter == quoteChar && prevCharacter == '\\'))
                        {
                            // inside quotation symbols text we will parse all symbols
                            // except when quotation symbols are used inside text
                            wordData.Append(letter);
                        }
                        else
                        {
                            // when all quotation symbols are paired with previous
                            // then we store that information
                            if (argBeginWithCurlyBrackets)
                            {
                                //add then escape symbols to the output due to that fact that
                                //we need those symbols later in this parser
                                argGroupData.Append(wordData);
                                argGroupData.Append(letter);
                            }

                            wordData = new StringBuilder();
                            argBeginWithQuotes = false;
                        }
                    }
                    else
                    {
                        //check only words and not words
                        if (IsWordSymbol(letter))
                        {
                            wordData.Append(letter);
                        }
                        else if (IsNotWordSymbol(letter))
                        {
                            // group_end counts only when a separator follows it, and it is not
                            // copied; e.g. "group(){echo(a)} group_end;" gives the argument
                            // "(){echo(a)} ".
                            if (wordData.ToString() == endSubCommandName)
                            {
                                //add end of the command on add the next command
                                args.Add(argGroupData.ToString());
                                argGroupData = new StringBuilder();
                                //here we stop curly brackets mode
                                argBeginWithCurlyBrackets = false;
                            }
                            else if (argBeginWithCurlyBrackets)
                            {
                                //add escape symbols to the output if we are curly brackets mode
                                //that behaviour need only to generate more debug friendly output text
                                //without escape symbols
                                argGroupData.Append(wordData);
                                argGroupData.Append(letter);
                            }

                            wordData = new StringBuilder();
                        }
                    }

                    prevCharacter = letter;
                }
            }

            // A group still open when the text runs out is kept as a final argument.
            string restData = argGroupData.ToString();
            if (!string.IsNullOrEmpty(restData))
            {
                args.Add(restData);
            }

            return new ParsedTextArgsBlock {parsedSymbolsCount = resultSymbols, args = args};
        }

        /// <summary>
        /// When the leading word of a script command is a parser command id, it is evaluated in
        /// place. Its bracketed args are read from just after the id, and the block's text becomes
        /// the computed value. The count grows by the args count plus one for the closing ')', so
        /// the caller resumes after the call.
        /// </summary>
        private void ProcessParserCommand(string text, int startIndex, ParsedTextWordBlock specialFirstArgBlock)
        {
            if (IsParserCommand(specialFirstArgBlock.text))
            {
                string id = specialFirstArgBlock.text;
                int firstArgOffset = startIndex + specialFirstArgBlock.parsedSymbolsCount;
                ParsedTextArgsBlock parsedArgs = GetNextArgs(text, firstArgOffset, id);
                if (parsedArgs.parsedSymbolsCount > 0)
                {
                    specialFirstArgBlock.parsedSymbolsCount += parsedArgs.parsedSymbolsCount + 1;
                }

                specialFirstArgBlock.text = GetParserCommandParameter(id, parsedArgs.args);
            }
        }

        public ParsedTextArgsBlock GetNextScriptCommandArgs(string text, int startIndex, string commandId)
        {
            // Reads the first word, such as a repeat count, alert id or task id, then the raw body
            // up to '<commandId>_end'; e.g. from the '(' of "repeat(3){echo(a)} repeat_end" the
            // args are ["3", "){echo(a)} "].
            ParsedTextWordBlock repeatValue = GetNextWord(text, startIndex);
            //handle the next not word symbol ) - it means we do not have number to read
            //that text it some silent bug for the script writer
            if (repeatValue.isEndReached && string.IsNullOrEmpty(repeatValue.text))
            {
                // No first word at all: return only the consumed count, with args left null.
                return new ParsedTextArgsBlock { parsedSymbolsCount = repeatValue.parsedSymbolsCount };
            }

            ProcessParserCommand(text, startIndex, repeatValue);

            string specialArg1 = repeatValue.text;
            int resultSymbols = repeatValue.parsedSymbolsCount;
            int offset1 = startIndex + resultSymbols;
            string endCommandName = commandId + "_end";
            ParsedTextWordBlock repeatBaseBlock = ReadUntilStopWord(text, offset1, endCommandName);

            string repeatBase = repeatBaseBlock.text;
            resultSymbols += repeatBaseBlock.parsedSymbolsCount;
            return new ParsedTextArgsBlock
                       {args = new[] {specialArg1, repeatBase}, parsedSymbolsCount = resultSymbols};
        }

        public static string RemoveComments(String text)
        {
            const string regex = "\\/\\*[\\s\\S]*?\\*\\/|([^:]|^)\\/\\/.*$";
            return Regex.Replace(text, regex, "", RegexOptions.Multiline);
        }

        public void RegisterGroupCommandId(String id)
        {
            // Null or empty ids are ignored, and a duplicate has no effect because the set holds
            // one copy.
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            groupCommands.Add(id);
        }

        public bool IsGroupCommand(String id)
        {
            return groupCommands.Contains(id);
        }

        /// <summary>
        /// Returns an empty CommandBlock for null or empty text; otherwise each pass of the loop
        /// consumes one command name and its arguments.
        /// </summary>
        public CommandBlock ParseCommands(string commandText, string eventId)
        {
            if (string.IsNullOrEmpty(commandText))
            {
                return new CommandBlock();
            }

            commandText = RemoveComments(commandText);

            List<ParsedCommandItem> commands = new List<ParsedCommandItem>();
            int len = commandText.Length;
            for (int i = 0; i < len; i++)
            {
                ParsedTextWordBlock wordBlock = GetNextWord(commandText, i);
                //handle the next not word symbol )
                //that text it some silent bug for the script writer
                if (wordBlock.isEndReached && string.IsNullOrEmpty(wordBlock.text))
                {
                    break;
                }

                string commandName = wordBlock.text;
                // i now points at the first character after the name, usually '('.
                i += wordBlock.parsedSymbolsCount;

                if (wordBlock.isEndReached)
                {
                    //end of sentence
                    commands.Add(new ParsedCommandItem(commandName, null));
                    logger?.LogDebug("parsed command " + commandName + " without args");
                    break;
                }

                // Group ids get body-style parsing and all others a bracketed list; e.g. for
                // delay(1) read from the '(' the count is 2, i moves by 1 onto the '1', and the
                // loop increment lands on ')'.
                ParsedTextArgsBlock parsedArgsBlock =
                    IsGroupCommand(commandName) ? GetNextGroupArgs(commandText, i, commandName) : GetNextArgs(commandText, i, commandName);
                if (parsedArgsBlock.parsedSymbolsCount > 0)
                {
                    //skip '(' because the cycle already did +1
                    i += parsedArgsBlock.parsedSymbolsCount - 1;
                }

                commands.Add(new ParsedCommandItem(commandName, parsedArgsBlock.args));
                logger?.LogDebug("parsed command " + commandName + " with args:" + Environment.NewLine + Utils.ArgsToPrintString(parsedArgsBlock.args));
            }

            // GenerateCommands returns a lazy sequence, so construction errors show up when it is
            // enumerated, not here.
            IEnumerable<ICommand> commandsArray = GenerateCommands(commands);
            return new CommandBlock(commandsArray, this, eventId);
        }

        /// <summary>
        /// Collects create_task blocks that end with create_task_end as id and body pairs; any
        /// other word is skipped with a warning, and scanning continues after it.
        /// </summary>
        public IEnumerable<CommandBlockRawData> ParseSubtasks(string subtasksText)
        {
            if (string.IsNullOrEmpty(subtasksText))
            {
                return new CommandBlockRawData[] { };
            }

            subtasksText = RemoveComments(subtasksText);

            List<CommandBlockRawData> results = new List<CommandBlockRawData>();
            int len = subtasksText.Length;
            for (int i = 0; i < len; i++)
            {
                ParsedTextWordBlock wordBlock = GetNextWord(subtasksText, i);
                //check end of the subtask
                if (wordBlock.isEndReached && string.IsNullOrEmpty(wordBlock.text))
                {
                    logger?.LogDebug("[WARNING] ParseSubtasks didn't find tasks");
                    break;
                }

                string commandName = wordBlock.text;
                //parse all create_task command blocks into a strings data
                //where every string data object contain id of the subtask
                if (commandName == "create_task")
                {
                    i += wordBlock.parsedSymbolsCount;

                    if (wordBlock.isEndReached)
                    {
                        logger?.LogDebug("[WARNING] ParseSubtasks " + commandName + " didn't find ending");
                        break;
                    }

                    // Same reading as repeat: first word as the task id, then the raw body up to
                    // create_task_end.
                    var parseResult = GetNextScriptCommandArgs(subtasksText, i, "create_task");
                    if (parseResult.parsedSymbolsCount > 0)
                    {
                        //skip '(' symbol
                        i += parseResult.parsedSymbolsCount - 1;
                    }

                    // args is null when no id was found, which also fails this check, so the block
                    // is skipped and scanning resumes after the consumed text.
                    if (parseResult.args?.Count() != 2)
                    {
                        logger?.LogDebug($"[WARNING] ParseSubtasks {commandName}" + " found more than 2 args where should be only task id and commands data");
                        continue;
                    }

                    // First is the task id and Last is the raw command text of the body.
                    results.Add(new CommandBlockRawData() {id = parseResult.args.First(), arg = parseResult.args.Last()});
                }
                else
                {
                    i += wordBlock.parsedSymbolsCount;
                    logger?.LogDebug("[WARNING]ParseSubtasks " + commandName + " didn't find subtask id");
                }
            }

            return results;
        }
    }
}
