/*
 * Console commands the host runs for a given character, reporting whether the event was handled.
 */
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace peak_standalone.Commands.Interfaces
{
    public interface IHostNetworkCommand : IConsoleCommand
    {
        /*
         * <return>true if event was handled</return>
         */
        bool ExecuteHostAction(IEnumerable<string> args, Character targetCharacter);
    }
}
