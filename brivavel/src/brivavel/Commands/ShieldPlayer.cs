/*
 * Activates the electromagnetic shield on the local player through the game's local activation
 * call, with a new item use id each time.
 */
using System.Collections.Generic;

namespace brivavel.Commands
{
    class ShieldPlayer : Interfaces.IInternalStandaloneCommand, ModHelper.Interfaces.IConsoleCommand
    {
        public string Id => "activate_shield";

        /// <summary>
        /// Per-instance counter starting at 20000, raised by one per activation so consecutive
        /// shield ids differ.
        /// </summary>
        int shieldUseIndex = 20000;

        public bool Execute(IEnumerable<string> args)
        {
            PlayerInfo player = GameUtils.GetCurrentPlayer();
            ulong playerGUID = GameUtils.GetPlayerGUID(player);
            ItemUseId itemUseId = new ItemUseId(playerGUID, shieldUseIndex++, ItemType.ElectromagneticShield, false);
            player.LocalPlayerActivateElectromagnetShield(itemUseId);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
