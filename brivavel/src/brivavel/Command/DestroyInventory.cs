/*
 * Removes an item from the player: with no argument or "hand" it destroys what the right hand
 * holds, otherwise it parses the argument as an inventory slot index and deletes that slot's item.
 */
using brivavel.Helper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Command to destroy an inventory slot of the player
/// </summary>
namespace brivavel.Command
{
    class DestroyInventory : IConsoleCommand
    {
        public string Id => "inv_destroy";

        public bool Execute(IEnumerable<string> args)
        {
            var argValues = args?.GetEnumerator();
            var slot = CommandArgsReaderFactory.Reader.ReadString(argValues, "hand"); // 0 || 1 || 2 || 3 || *hand

            if (slot == "hand")
            {
                DestroyHand();
            }
            else
            {
                DestroySlot(slot);
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void DestroySlot(string slot)
        {
            // int.Parse throws a FormatException for text that is not a whole number, such as
            // "left".
            Game.InventoryBackpack.GetSlotByIndex(int.Parse(slot), Enums.BackpackPocket.Inventory).DeleteItem();
        }

        public void DestroyHand()
        {
            var item = Game.Player.GetCurrentItem(Enums.Hand.Right);

            if (!item)
            {
                LoggerFactory.Logger.Log("Right hand empty!");
            }
            else
            {
                Object.Destroy(item.gameObject);
                // After the object is destroyed, the right hand's wanted and current items are
                // cleared and the controller is set up again, so the player no longer refers to
                // the destroyed item.
                Game.Player.SetWantedItem(Enums.Hand.Right, null, true);
                Game.Player.SetCurrentItem(Enums.Hand.Right, null);
                Game.Player.SetupActiveController();
            }
        }
    }
}
