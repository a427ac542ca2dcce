/*
 * Clears the hard-death flag and removes all status effects from the local player. When the
 * all-players setting is on, it instead sends the argument-free bft_ClearStatus RPC to every peer.
 */
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace valheim_mod.Commands
{
    public class ClearStatus : IConsoleCommand
    {
        public static ClearStatus sharedInstance;

        public string Id => "player_clearstatus";

        public ClearStatus()
        {
            sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_ClearStatus");
            }
            else
            {
                ClearPlayerStatus();
            }
            return true;
        }
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            // Accepts only an empty argument list.
            return CommandsValidator.IsZeroArgs(args);
        }

        public void ClearPlayerStatus()
        {
            GameProxy.CurrentPlayer.ClearHardDeath();
            GameProxy.CurrentPlayer.GetSEMan().RemoveAllStatusEffects(false);
        }
    }
}
