/*
 * Fills every empty, active slot in the local player's inventory with a single Scrap item and
 * ignores any console arguments. Slots that already hold items are left unchanged.
 */
using brivavel.Helper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Command
{
    class FullScrapInventory : IConsoleCommand
    {
        public string Id => "full_scrap_inventory";

        public bool Execute(IEnumerable<string> args)
        {
            ScrapInv();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void ReplaceItemsToScrap(Network_Player player)
        {
            // The item is looked up once and reused for every slot filled below.
            Item_Base scrap = ItemManager.GetItemByName("Scrap");
            foreach(var slot in player.Inventory.allSlots)
            {
                // Null slots and inactive slots are skipped.
                if(slot != null && slot.IsEmpty && slot.active)
                {
                    slot.SetItem(scrap, 1);
                }
            }
        }

        public void ScrapInv()
        {
            ReplaceItemsToScrap(Helper.Game.Player);
        }
    }
}
