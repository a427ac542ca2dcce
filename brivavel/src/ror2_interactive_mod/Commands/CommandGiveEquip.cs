using ModHelper.Interfaces;
using RoR2;

namespace ror2_interactive_mod.Commands
{
    /// <summary>
    /// give_equip Name: sets the named equipment as the target player's equipment.
    /// </summary>
    public class CommandGiveEquip : ICommandExecutor, ICommandTargets
    {
        public string Id => "give_equip";
        public bool IsAllPlayers { get; set; } = true;

        public void Execute(ConCommandArgs args)
        {
            var equip = HelperEquip.GetEquipFromString(args[0]);
            if (equip == EquipmentIndex.None)
            {
                Tools.Log("Command give_equip, error: equip not found " + args[0]);
                return;
            }
            args.sender.master.inventory.SetEquipmentIndex(equip);
            // The log echoes args[0] as typed, not the resolved equipment name, so a partial match
            // shows the player's spelling.
            Tools.Log("Command give_equip: player " + args.sender.masterController.GetDisplayName() + " got " + args[0]);
        }
    }
}
