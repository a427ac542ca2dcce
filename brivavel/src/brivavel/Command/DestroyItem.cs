/*
 * Removes items through a console command: it either clears the selected hotbar slot or removes
 * anchors wherever it can reach them. The anchor path resets matching slots in the player's
 * inventory and in each storage in StorageManager.allStorages, then finds stationary and throwable
 * anchor objects in the scene and sets the health of each one's Block to zero. An error on a
 * single slot or anchor is logged and skipped, so the rest are still processed.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace brivavel.Command
{
    class DestroyItem : IConsoleCommand
    {
        public string Id { get { return "destroy_item"; } }

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argEnumerator = (args != null) ? args.GetEnumerator() : null;
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;

            // Defaults to "hand"; any value other than "hand" or "anchor" does nothing and still
            // returns true.
            var itemName = reader.ReadString(argEnumerator, "hand");
            switch (itemName)
            {
                case "hand":
                    DestroyFromHand();
                    break;

                case "anchor":
                    DestroyAnchors();
                    break;
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void DestroyFromHand()
        {
            // The hotbar's selected index is used directly as an index into the inventory's
            // allSlots.
            int selectedSlotIndex = Helper.Game.PlayerInventory.hotbar.GetSelectedSlotIndex();
            Slot slot = Game.Player.Inventory.allSlots[selectedSlotIndex];
            slot.Reset();
            Helper.Game.PlayerInventory.hotbar.SelectHotslot(slot);
            LoggerFactory.Logger.Log("Destroy item from hand");
        }

        /// <summary>
        /// Exact base item names checked by IsNeedResetSlot; any slot holding one of them is
        /// cleared by DestroyAnchors.
        /// </summary>
        private readonly string[] resetSlotArray = new string[]
        {
            "Placeable_Anchor_Stationary",
            "Placeable_Anchor_Stationary_Advanced",
            "Placeable_Anchor_Throwable"
        };

        /// <summary>
        /// Null and empty slots are never reset; the name checked is the base item's, compared by
        /// exact string equality.
        /// </summary>
        private bool IsNeedResetSlot(Slot slot)
        {
            return slot != null && !slot.IsEmpty && resetSlotArray.Contains(slot.itemInstance.baseItem.UniqueName);
        }

        /// <summary>
        /// A null or empty list is ignored; each slot has its own try, so one failing slot does not
        /// stop the others.
        /// </summary>
        private void ResetSlotList(List<Slot> slotList)
        {
            if (slotList == null || slotList.Count == 0)
            {
                return;
            }
            foreach (Slot slot in slotList)
            {
                try
                {
                    if (IsNeedResetSlot(slot))
                    {
                        slot.Reset();
                    }
                } 
                catch (Exception e)
                {
                    LoggerFactory.Logger.Log($"processing slot error: {e}");
                }
            }
        }

        /// <summary>
        /// Each anchor's Block is found with GetComponentInParent and set to zero health; null
        /// entries are skipped with a warning, and an error on one anchor, such as having no parent
        /// Block, is logged before the loop moves on.
        /// </summary>
        private void DestroyAnchorComponents(MonoBehaviour_Network[] anchorObjects)
        {
            if (anchorObjects == null || anchorObjects.Length == 0)
            {
                return;
            }
            foreach (MonoBehaviour_Network anchorObject in anchorObjects)
            {
                if (anchorObject == null)
                {
                    LoggerFactory.Logger.LogDebugWarning("found null anchor");
                    continue;
                }
                LoggerFactory.Logger.LogDebugInfo($"found anchor {anchorObject}");
                try
                {
                    anchorObject.GetComponentInParent<Block>().SetHealth(0);
                }
                catch (Exception e)
                {
                    LoggerFactory.Logger.Log($"processing anchor error: {e}");
                }
            }
        }

        /// <summary>
        /// Inventories are cleared first, then the anchor objects placed in the scene are
        /// destroyed.
        /// </summary>
        public void DestroyAnchors()
        {
            ResetSlotList(Game.Player.Inventory.allSlots);

            foreach (Storage_Small localStorage in StorageManager.allStorages)
            {
                Inventory inventoryReference = localStorage.GetInventoryReference();
                ResetSlotList(inventoryReference.allSlots);
            }

            {
                // стационарные якоря
                MonoBehaviour_Network[] anchorObjects = UnityEngine.Object.FindObjectsOfType<Anchor_Stationary>();
                DestroyAnchorComponents(anchorObjects);

                // передвигаемые якоря
                anchorObjects = UnityEngine.Object.FindObjectsOfType<Anchor_Throwable_Stand>();
                DestroyAnchorComponents(anchorObjects);

                LoggerFactory.Logger.Log("all anchors destroyed");
            }
        }
    }
}
