/*
 * Command that adds thorn afflictions to the local character, reading how many from the first
 * argument as a float.
 */
using ModHelper.Interfaces;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using System.Collections.Generic;

namespace peak_standalone.Commands
{
    internal class AddThorn : SyncLocalCommand, IInternalStandaloneCommand
    {
        public string Id => "add_thorn";

        public bool Execute(IEnumerable<string> args)
        {
            float thornsCount = ArgsReaderFactory.NewReader(args).ReadFloat(0);
            // The float count is compared against an int counter, so a fractional count rounds up:
            // 2.5 runs for i = 0, 1 and 2 and adds three thorns. Zero or a negative count adds
            // none.
            for (var i = 0; i < thornsCount; i++)
            {
                Character.localCharacter.refs.afflictions.AddThorn(-1, 999, silent: true);
            }

            return true; // exit fast
        }
    }
}
