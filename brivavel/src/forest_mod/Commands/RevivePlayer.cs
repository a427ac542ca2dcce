/*
 * Console command "revive_player" revives a dead local player. It applies the stat effects of the
 * "meds" item, plays that item's use sound when it has one, and calls HealedMp. On a living player
 * it does nothing.
 */
using forest_mod.Helpers;
using ModHelper;
using ModHelper.Interfaces;
using TheForest.Items;
using TheForest.Items.Utils;
using TheForest.Utils;

namespace forest_mod.Commands
{
    class RevivePlayer : IConsoleCommand
    {
        public virtual string Id => "revive_player";

        public bool Execute(System.Collections.Generic.IEnumerable<string> args)
        {
            var player = TheForest.Utils.LocalPlayer.Stats;
            if (player.Dead)
            {
                LoggerFactory.Logger.Log("try to revive player");
                var item = ItemDatabase.ItemByName("meds");
                ItemUtils.ApplyEffectsToStats(item._usedStatEffect);
                // The SFX enum's name is sent as a message to the inventory object. The value none
                // skips this.
                if (item._usedSFX != TheForest.Items.Item.SFXCommands.none)
                {
                    LocalPlayer.Inventory.SendMessage(item._usedSFX.ToString());
                }

                LocalPlayer.Stats.HealedMp();
            }

            // Returns true both when a revive happened and when the player was alive.
            return true;
        }

        public bool IsValidCommandArgs(System.Collections.Generic.IEnumerable<string> args)
        {
            return true;
        }
    }
}
