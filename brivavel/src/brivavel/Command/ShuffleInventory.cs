/*
 * Console command shuffle_inventory that randomly rearranges the local player's inventory slots.
 * When InvPatcher reports no backpack equipped, backpack slots are left out. Each remaining slot
 * is then exchanged with a random slot, and items are moved into empty slots where needed.
 */
using HarmonyLib;
using brivavel.Helper;
using brivavel.Patch;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace brivavel.Command
{
    class ShuffleInventory : IConsoleCommand
    {
        public string Id => "shuffle_inventory";

        public bool Execute(IEnumerable<string> args)
        {
            SufflePlayerInv();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void ShuffleItems(Network_Player player)
        {
            // ToList makes a separate list, so the removals below do not touch the inventory's own
            // collection.
            var slotList = player.Inventory.allSlots.ToList();
            if (!InvPatcher.BackpackEquipped)
            {
                LoggerFactory.Logger.Log("Backpack is not equipped");
                // The index steps back after each removal, so the element that shifts into
                // position i is also checked.
                for (int i = 0; i < slotList.Count; i++)
                {
                    if (slotList[i].slotType == SlotType.Backpack)
                    {
                        slotList.RemoveAt(i);
                        --i;
                    }
                }
            }

            // Each slot is paired with a random slot, which may be itself. Pairing a filled slot
            // with itself swaps clones of the same item and leaves it in place, and two empty
            // slots are left alone.
            for (int i = 0; i < slotList.Count; i++)
            {
                var from = slotList[i];
                var to = slotList[UnityEngine.Random.Range(0, slotList.Count)];
                if (from.IsEmpty == false && to.IsEmpty == false)
                {
                    // Both clones are taken before either SetItem call, so the second assignment
                    // does not read an item that has already been replaced.
                    var zz = from.itemInstance.Clone();
                    from.SetItem(to.itemInstance.Clone());
                    to.SetItem(zz);
                }
                else if (to.IsEmpty && from.IsEmpty == false)
                {
                    var z1 = from.itemInstance.Clone();
                    // The clone is taken before RemoveItem clears the source, so the whole stack
                    // moves into the empty target.
                    from.RemoveItem(from.itemInstance.Amount);
                    to.SetItem(z1);
                }
                else if (from.IsEmpty && to.IsEmpty == false) 
                {
                    var z1 = to.itemInstance.Clone();
                    to.RemoveItem(to.itemInstance.Amount);
                    from.SetItem(z1);
                }
                
            }
        }

        public void SufflePlayerInv()
        {
            ShuffleItems(Game.Player);
        }
    }
}
