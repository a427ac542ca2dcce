/*
 * Fully restores health and stamina for the local player, or for each peer's player through the
 * bft_Restoring RPC when the all-players setting is on.
 */
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace valheim_mod.Commands
{
    public class Restoring : IConsoleCommand
    {
        public string Id => "full_heal_and_stamina";

        public bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_Restoring");
            }
            else
            {
                SetFullHealAndStamina(GameProxy.CurrentPlayer);
            }
           
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        /// <summary>
        /// Heals by the maximum health and adds the maximum stamina, which is enough to fill either
        /// value from zero.
        /// </summary>
        public static void SetFullHealAndStamina(Player p)
        {
            p.Heal(p.GetMaxHealth(), true);
            p.AddStamina(p.GetMaxStamina());
        }
    }
}
