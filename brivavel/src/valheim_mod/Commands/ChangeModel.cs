/*
 * Toggles a player's model between 0 and 1 from a zero-argument console command. It acts on the
 * local player, or in all-players mode broadcasts the bft_ChangeModel routed RPC. The constructor
 * stores the newest instance in sharedInstance, and SwitchPlayerModel is static so the RPC side
 * can call it without an instance.
 */
using System;
using System.Collections.Generic;

namespace valheim_mod.Commands
{
    public class ChangeModel : ModHelper.Interfaces.IConsoleCommand
    { 
        public static ChangeModel sharedInstance;

        public string Id => "change_model";

        public ChangeModel()
        {
            sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            // Local mode touches only GameProxy.CurrentPlayer; target 0 is Valheim's ZRoutedRpc
            // "everybody" id, so every peer gets the request.
            if (!InteractiveMod.Settings.isAllPlayers)
            {
                ChangeModel.SwitchPlayerModel(GameProxy.CurrentPlayer);
            }
            else
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(0L, "bft_ChangeModel", Array.Empty<object>());
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        public static void SwitchPlayerModel(Player player)
        {
            try
            {
                if (player == null)
                {
                    LoggerFactory.Logger.Log("SwitchPlayerModel error: null player");
                }
                else
                {
                    LoggerFactory.Logger.Log("SwitchPlayerModel target " + player.GetPlayerName());
                    int type = player.GetPlayerModel();
                    // Any model other than 0 maps to 0: 0 becomes 1, while 1 or an unexpected 2
                    // both become 0.
                    int newModel = type == 0 ? 1 : 0;
                    player.SetPlayerModel(newModel);
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log(string.Format("SwitchPlayerModel error: {0}", ex));
            }
        }
    }
}
