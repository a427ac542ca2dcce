/*
 * Joins all arguments with spaces into one string and runs it as a game console command through
 * GameUtils. It returns true without checking how the console handled the text.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using ModHelper;

namespace peak_standalone.Commands
{
    internal class RunGameConsoleCommand : IInternalStandaloneCommand
    {
        public string Id => "console_cmd";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var cmdText = reader.ReadAllAsSingleString(" ", "");
            GameUtils.RunGameConsoleCommand(cmdText);
            return true;
        }
    }
}
