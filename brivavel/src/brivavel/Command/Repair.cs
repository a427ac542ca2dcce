/*
 * Repairs the player's whole inventory: every non-null, non-empty slot with a valid item instance
 * gets uses added equal to its base item's maximum. Execute takes no arguments and always returns
 * true.
 */
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;


namespace brivavel.Command
{
    class Repair : IConsoleCommand
    {
        public string Id	{ get { return "inv_repair"; } }

		public bool Execute(IEnumerable<string> args)
		{
            RepairAllItems(Helper.Game.Player);
            Helper.LoggerFactory.Logger.Log("repair all items");
            return true;
		}

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void RepairAllItems(Network_Player player)
        {
            foreach (Slot slot in player.Inventory.allSlots)
            {
                if (slot != null)
                {
                    if (!slot.IsEmpty && slot.HasValidItemInstance())
                    {
                        // The amount added is the full maximum, whatever number of uses the item
                        // has left.
                        slot.IncrementUses(slot.itemInstance.BaseItemMaxUses);
                    }
                }
            }
        }
    }
}
