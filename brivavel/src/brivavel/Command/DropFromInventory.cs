/*
 * Drops items from the local player's inventory, either every occupied slot or only the slot
 * selected on the hotbar. The choice comes from the first console argument, which defaults to
 * "all". Any other argument does nothing but still returns success.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace brivavel.Command
{
    class DropFromInventory : IConsoleCommand
    {
        public string Id => "drop_inventory";

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;

            string type = reader.ReadString(enumerator, "all");
            switch (type)
            {
                case "all":
                    DropAll();
                    break;
                case "hand":
                    DropFromHand();
                    break;
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void DropAll()
        {
            foreach (var slot in Helper.Game.Player.Inventory.allSlots)
            {
                // Empty slots are skipped, so only slots holding items are passed to DropItem.
                if (!(slot.IsEmpty))
                {
                    Helper.Game.Player.Inventory.DropItem(slot);
                }
            }
            Helper.LoggerFactory.Logger.Log("Drop everything from inventory");
        }

        public void DropFromHand()
        {
            int currentSlot = Helper.Game.PlayerInventory.hotbar.GetSelectedSlotIndex();
            // The selected hotbar index is used directly as a position in allSlots, so this
            // depends on the hotbar slots sitting at the same positions there. Unlike DropAll,
            // this slot is not checked for emptiness.
            Slot slot = Helper.Game.Player.Inventory.allSlots[currentSlot];

            Helper.Game.Player.Inventory.DropItem(slot);
            Helper.LoggerFactory.Logger.Log("Drop everything from hand");
        }
    }
}
