/*
 * Console command give_item: IsValidCommandArgs checks that the first argument matches an
 * ItemDatabase name ignoring case and that the second passes IsValidInt with bounds 1 and 10.
 * Execute rereads both and passes the lowercased name to Spawn, which looks up the item id and
 * gives that many to the local player.
 */
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TheForest.Items;
using TheForest.Utils;
using forest_mod.Helpers;
using TheForest.Items.Inventory;

namespace forest_mod.Commands
{
    class SpawnItem : IConsoleCommand
    {
        public string Id => "give_item";

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumarator = args?.GetEnumerator();

            // Lowercased because Spawn compares it against lowercased database names.
            var itemName = CommandsArgsReader.ReadString(argsEnumarator).ToLower();
            var count = CommandsArgsReader.ReadInt(argsEnumarator);

            Spawn(itemName, count);

            return true;

        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsEnumarator = args?.GetEnumerator();

            var validItemName = CommandsValidator.IsValidString(argsEnumarator, name => ItemDatabase.Items.Any(
                i => i?._name?.ToLower() == name.ToLower()));
            var validCount = CommandsValidator.IsValidInt(argsEnumarator, 1, 10);
            return validItemName && validCount;
        }

        public void Spawn(string name, int count)
        {
            WriteLogsEverywhere.Log("Spawning item " + name);

            // Precondition: a match exists, since _id is read from the FirstOrDefault result
            // directly.
            int itemToSpawn = ItemDatabase.Items.FirstOrDefault(item => item._name.ToLower() == name)._id;

            // Arrows go into the inventory in one AddItem call; any other item gets one FakeDrop
            // per unit.
            if (name == "arrows")
                LocalPlayer.Inventory.AddItem(itemToSpawn, count, false, false, (ItemProperties)null);
            else
            {
                for (int i = 0; i < count; i++)
                {
                    LocalPlayer.Inventory.FakeDrop(itemToSpawn, null);
                }
            }

            // Spawning hairspray also refills hairSprayFuel to its MaxFuelCapacity.
            if (name == "hairspray")
            {
                LocalPlayer.Stats.hairSprayFuel.CurrentFuel = LocalPlayer.Stats.hairSprayFuel.MaxFuelCapacity;

            }
        }
    }
}
