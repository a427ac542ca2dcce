/*
 * Unequips every item in the local player's inventory spots and, depending on what the phys
 * grabber is doing, may release the grabber. A dead player or an empty inventory counts as
 * success, while a missing Inventory instance returns false. The unequipped items are collected
 * only to decide whether the release is needed.
 */
using System.Collections.Generic;
using HarmonyLib;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class DropInventory : IRepoStandaloneCommand
{
    public string Id => "drop_inventory";

    public bool Execute(IEnumerable<string> args)
    {
        PlayerAvatar targetPlayer = GameUtils.LocalPlayer;

        if (GameUtils.IsPlayerDead(GameUtils.LocalPlayer))
        {
            Utils.logger.LogInfo($"{Id} player is dead");
            return true;
        }

        Inventory inventory = Inventory.instance;
        if (inventory == null)
        {
            Utils.logger.LogInfo($"{Id} player inventory is not found");
            return false;
        }

        GameObject targetPlayerGO = targetPlayer.gameObject;
        PhysGrabber grabber = GameUtils.LocalPlayer.physGrabber;
        Vector3 pos = targetPlayerGO.transform.position + GameUtils.GetForwardOffset(1f);

        List<ItemEquippable> equippableItems = new List<ItemEquippable>();
        ItemEquippable grabbedItem = GameUtils.GetGrabbedItem(grabber);
        bool isPhysGrabActive = PlayerController.instance.physGrabActive;
        // Null spots and empty spots are skipped, and each remaining item gets RequestUnequip.
        foreach (InventorySpot spot in inventory.GetAllSpots())
        {
            if (spot == null)
            {
                continue;
            }

            ItemEquippable item = spot.CurrentItem;
            if (item == null)
            {
                continue;
            }

            item.RequestUnequip();
            equippableItems.Add(item);
        }

        if (equippableItems.Count == 0)
        {
            return true;
        }

        // && binds tighter than ||, so the release runs when the grabber is inactive, or when it
        // is active and holding one of the unequipped items. It is skipped only when the player is
        // actively grabbing something that did not come from the inventory.
        bool isGrabTaskScheduled = equippableItems.Contains(grabbedItem) && isPhysGrabActive || !isPhysGrabActive;
        if (isGrabTaskScheduled)
        {
            Utils.logger.LogInfo("di run delayed free grab task");
            // The callback is handed to CoroutineUtils with the grabber and 0.45. It releases the
            // grabber with a 0.2 argument and sets the private grabDisableTimer to 0.2 through
            // Traverse.
            CoroutineUtils.StartCoroutine(grabber, 0.45f, () =>
            {
                Utils.logger.LogInfo("di release grabber");
                grabber.ReleaseObject(-1, 0.2f);
                Traverse.Create(grabber).Field<float>("grabDisableTimer").Value = 0.2f;
            });
        }
        
        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
