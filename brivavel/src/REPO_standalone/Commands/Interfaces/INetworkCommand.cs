/*
 * Console command variant that can also be executed with a target player avatar.
 */
using ModHelper.Interfaces;
using System.Collections.Generic;


namespace REPO_standalone.Commands.Interfaces
{
    public interface INetworkCommand : IConsoleCommand
    {
        bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer);
    }
}
