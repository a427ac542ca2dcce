/*
 * Adds an item to a player's inventory on the host. On non-hosts Execute only returns true;
 * otherwise it runs ExecuteHostAction for the local player. ExecuteHostAction resolves the item
 * from the first argument, caps the requested uses by the item's data, and calls ServerTryAddItem.
 */
using brivavel.Commands.Interfaces;
using ModHelper;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using ModHelper.Utilities;
using brivavel.Services;

namespace brivavel.Commands
{
    internal class GiveItem : IInternalStandaloneCommand, IHostNetworkCommand
    {
        public string Id => "give_item";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        public bool Execute(IEnumerable<string> args)
        {
            if (!GameUtils.IsHost())
            {
                return true;
            }

            return ExecuteHostAction(args, GameUtils.GetCurrentPlayer());
        }

        public bool ExecuteHostAction(IEnumerable<string> args, PlayerInfo targetPlayer)
        {
            // A null target falls back to the local player.
            targetPlayer = targetPlayer ?? GameUtils.GetCurrentPlayer();
            var reader = ArgsReaderFactory.NewReader(args);
            string itemName = reader.ReadString("");
            int usageCount = reader.ReadInt(1);
            
            Utils.logger.LogInfo($"try to give '{itemName}'");
            // The literal "random", and any name Enum.TryParse rejects (including the empty
            // default), both end in a random non-None item. Parsing is case-sensitive.
            if (itemName == "random")
            {
                var item = GetRandomItem();
                targetPlayer.Inventory.ServerTryAddItem(item, ValidateMaxUsage(usageCount, item));
                Utils.logger.LogInfo($"random selected '{item}'");
                return true;
            }

            if (!Enum.TryParse<ItemType>(itemName, out var result))
            {
                Utils.logger.LogWarning($"can't parse '{itemName}', use random");
                result = GetRandomItem();
            }
            targetPlayer.Inventory.ServerTryAddItem(result, ValidateMaxUsage(usageCount, result));
            return true;
        }

        /// <summary>
        /// Returns the smaller of the requested count and the item's MaxUses, so 5 requested with
        /// MaxUses 3 gives 3. A missing item data entry or any exception gives 1. Zero or negative
        /// requests pass through the Min unchanged.
        /// </summary>
        private int ValidateMaxUsage(int usageCount, ItemType item)
        {
            try
            {
                if (!GameManager.AllItems.TryGetItemData(item, out var itemData))
                {
                    return 1;
                }
                return Mathf.Min(usageCount, itemData.MaxUses);
            }
            catch (Exception e)
            {
                Utils.logger.LogError($"{nameof(ValidateMaxUsage)} for {item} error: {e}");
                return 1;
            }
        }

        private ItemType GetRandomItem()
        {
            // None is excluded, so a random pick is always a concrete item type.
            var itemsList = Enum.GetValues(typeof(ItemType)).Cast<ItemType>().Where(e => e != ItemType.None).ToList();
            return itemsList.GetRandomItemFromList();
        }
    }
}
