using ModHelper.Interfaces;
using RoR2;

namespace ror2_interactive_mod.Commands
{
    /// <summary>
    /// give_item Name [count]: gives count (1 by default) of the named item to the target player.
    /// </summary>
    public class CommandGiveItem : ICommandExecutor, ICommandTargets
    {
        public string Id => "give_item";
        public bool IsAllPlayers { get; set; } = true;

        public void Execute(ConCommandArgs args)
        {
            var item = HelperEquip.GetItemFromString(args[0]);
            if (item == ItemIndex.None)
            {
                Tools.Log("Command give_item, error: item not found " + args[0]);
                return;
            }
            // int.Parse throws on a count that is not a whole number, for example "give_item Hoof
            // x3". The caller catches and logs it, and nothing is given.
            int count = args.Count > 1 ? int.Parse(args[1]) : 1;
            args.sender.master.inventory.GiveItem(item, count);
            Tools.Log("Command give_item: player " + args.sender.masterController.GetDisplayName() + " got " + args[0] + " x" + count);
        }
    }
}
