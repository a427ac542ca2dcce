using ModHelper.Interfaces;
using System.Collections.Generic;

namespace brivavel.Commands.Interfaces
{
    public interface IInternalStandaloneCommand : IConsoleCommand // Does not have sense for usage for users, any others additional mod commands and etc. only internal game commands
    {
        
    }

    public interface IForceEnd : IInternalStandaloneCommand
    {
        /// <summary>
        /// True from Execute until the timed task finishes or is forced to end.
        /// </summary>
        bool IsActive { get; }
        void ForceEnd();
    }

    public interface IHostNetworkCommand : IConsoleCommand
    {
        /// <summary>
        /// Runs the command's effect on the host; targetPlayer is optional and may be null.
        /// </summary>
        bool ExecuteHostAction(IEnumerable<string> args, PlayerInfo targetPlayer = null);
    }

    public interface INetworkApplyOnce
    {
        /// <summary>
        /// True asks for the command to also run client side on other players.
        /// </summary>
        bool ShouldTriggerClientSideForOthers();
    }
}
