/*
 * Empties every occupied slot of the local player's inventory when the clear_inventory console
 * command runs. It ignores any arguments and always reports success.
 */
using HarmonyLib;
using System.Collections.Generic;

namespace brivavel.Commands
{
    class ClearInventory : Interfaces.IInternalStandaloneCommand, ModHelper.Interfaces.IConsoleCommand
    {
        public string Id => "clear_inventory";

        public bool Execute(IEnumerable<string> args)
        {
            PlayerInventory inventory = GameUtils.GetCurrentPlayer().Inventory;
            var count = inventory.slots.Count;
            for(int i = 0; i < count; ++i)
            {
                if(inventory.IsItemSlotOccupied(i))
                {
                    // RemoveItemAt is called through Harmony's Traverse reflection, with the slot
                    // index and false as its second argument.
                    Traverse.Create(inventory).Method("RemoveItemAt", i, false).GetValue();
                }
            }
            
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
