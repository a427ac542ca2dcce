using ModHelper.Interfaces;
using RoR2;

namespace ror2_interactive_mod.Commands
{
    /// <summary>
    /// remove_item Name [count]: takes count (1 by default) of the named item from the target player.
    /// </summary>
    public class CommandRemoveItem : ICommandExecutor, ICommandTargets
    {
        public string Id => "remove_item";
        public bool IsAllPlayers { get; set; } = true;

        public void Execute(ConCommandArgs args)
        {
            var item = HelperEquip.GetItemFromString(args[0]);
            if (item == ItemIndex.None)
            {
                Tools.Log("Command remove_item, error: item not found " + args[0]);
                return;
            }
            // The count is not checked against what the player holds, and the log reports the
            // requested count. A count that is not a number throws before anything is removed.
            int count = args.Count > 1 ? int.Parse(args[1]) : 1;
            args.sender.master.inventory.RemoveItem(item, count);
            Tools.Log("Command remove_item: player " + args.sender.masterController.GetDisplayName() + " lost " + args[0] + " x" + count);
        }
    }
}
