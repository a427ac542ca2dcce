/*
 * Gives the player items, either a named item or one picked at random from a named group.
 * GiveRandomItem loads its groups from files when constructed, picks a group by the player's tier,
 * picks a random item from it, and hands the item to GiveItem.GiveItems. GiveItems resolves the
 * prefab and either adds it to the inventory or, by default, spawns it in front of the player
 * through SpawnItemAtFront. DropInventory drops every inventory stack. When the all-players
 * setting is on, each command sends its arguments to every peer instead of acting locally.
 */
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class GiveRandomItem : IConsoleCommandWithData
    {
        public static GiveRandomItem sharedInstance;

        public string Id => "give_random_item";

        /// <summary>
        /// Maps each group name to the item names in that group. It is filled once in the
        /// constructor and read by both validation and SpawnItem.
        /// </summary>
        private readonly Dictionary<string, List<string>> itemGroups;

        public GiveRandomItem()
        {
            sharedInstance = this;

            itemGroups = HelperGroups.GenerateGroupsFromFiles(UtilitySettings.BaseFolder, "items", null, LoggerFactory.Logger);
        }

        /// <summary>
        /// Returns false because this command needs event data for the username; the two-argument
        /// overload does the work.
        /// </summary>
        public bool Execute(IEnumerable<string> args)
        {
            return false;
        }

        public bool Execute(IEnumerable<string> args, EventsIO.Interfaces.IEventsData data)
        {
            var argsEnumerator = args?.GetEnumerator();

            // May hold several group names separated by '|'; SpawnItem lets GameProxy.SelectByTier
            // choose among them.
            var groupNames = CommandsArgsReader.ReadString(argsEnumerator, "");
            var count = CommandsArgsReader.ReadInt(argsEnumerator, 1);

            var username = data.Username;

            if (InteractiveMod.Settings.isAllPlayers)
            { 
                // The package holds names, count and username in that order, and receivers must
                // read them in the same order.
                ZPackage package = new ZPackage();
                package.Write(groupNames);
                package.Write(count);
                package.Write(username);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_GiveRandomItem", package);
            }
            else
            {
                SpawnItem(GameProxy.CurrentPlayer, groupNames, count, username);
            }
            
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();

            var isValidNames = CommandsValidator.IsValidString(argsEnumerator, (names) =>
            {
                // Every '|'-separated name must be a loaded group. For example, "tools|food"
                // passes only if both keys exist.
                return names.Split('|').All(name => itemGroups.ContainsKey(name));
            }, false);

            // The count argument is checked against the range 1 to 500.
            return isValidNames && CommandsValidator.IsValidInt(argsEnumerator, 1, 500, false);
        }

        public void SpawnItem(Player p, string groupNames, int count, string username)
        {
            // The tier choice happens before the lookup, so the dictionary key is a single group
            // name even when the argument listed several.
            string name = GameProxy.SelectByTier(groupNames, p);

            LoggerFactory.Logger.Log(string.Format("group {0} for tier {1}", name, GameProxy.GetTierIndex(p)));

            var isContainsKey = itemGroups.TryGetValue(name, out var list);

            if (!isContainsKey)
            {
                LoggerFactory.LogWithUI("Missing items group " + name);
                return;
            }

            LoggerFactory.Logger.Log(string.Format("group size {0}", list.Count));

            // An empty group is logged and skipped, so the random pick is never made from an empty
            // list.
            if (list.Count == 0)
            {
                LoggerFactory.Logger.Log("error: group " + name + " is empty");
                return;
            }

            string itemName = UtilityRandom.GetRandomItemFromList(list);

            LoggerFactory.Logger.Log("item name " + itemName);

            // Random items are always given at level 1 and use the default spawn-in-front path.
            GiveItem.GiveItems(p, itemName, count, 1, username);
        }
    }


    public class GiveItem : IConsoleCommandWithData
    {
        public string Id => "give_item";

        public bool Execute(IEnumerable<string> args, EventsIO.Interfaces.IEventsData data)
        {
            var argsEnumerator = args?.GetEnumerator();

            var names = CommandsArgsReader.ReadString(argsEnumerator, "");
            var count = CommandsArgsReader.ReadInt(argsEnumerator, 1);
            var level = CommandsArgsReader.ReadInt(argsEnumerator, 1);
            // When data is missing, a placeholder name is used instead of dereferencing null.
            var username = data?.Username ?? "name_error";

            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZPackage package = new ZPackage();
                package.Write(names);
                package.Write(count);
                package.Write(level);
                package.Write(username);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_GiveItem", package);
            }
            else
            {
                GiveItems(GameProxy.CurrentPlayer, names, count, level, username);
            }      
            
            return true;
        }

        public bool Execute(IEnumerable<string> args)
        {
            return false;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();

            // Fails while ObjectDB is not loaded. Each name is tested through Unity's implicit
            // object-to-bool conversion, so an unknown prefab fails. The count must be in 1 to 500
            // and the level in 0 to 2.
            return CommandsValidator.IsValidString(argsEnumerator, (names) =>
            {
                return ObjectDB.instance != null && names.Split('|').All(name => ObjectDB.instance.GetItemPrefab(name));
            }, false)
                && CommandsValidator.IsValidInt(argsEnumerator, 1, 500, true)
                && CommandsValidator.IsValidInt(argsEnumerator, 0, 2, true);
        }

        /// <summary>
        /// Spawns the prefab three units in front of the player and one unit up, with the offering
        /// effect at the ground point when that effect exists. ProcessItemCount returns a remaining
        /// count, and while that count is positive the method calls itself with it. Any exception
        /// is logged and ends further spawning for this call.
        /// </summary>
        public static void SpawnItemAtFront(Player p, GameObject prefab, int count, int level, string itemName)
        {
            if (ZNetScene.instance == null)
            {
                LoggerFactory.Logger.Log("ZNetScene.instance is null");
                return;
            }

            GameObject offeringFx = ZNetScene.instance.GetPrefab("vfx_offering");

            // A missing effect is only logged; the item still spawns.
            if (offeringFx == null)
            {
                LoggerFactory.Logger.Log("Missing fx object vfx_offering");
            }

            try
            {
                Transform t = p.transform;
                Vector3 spawnPoint = t.position + t.forward * 3;

                GameObject singleObject = CustomSpawner.SpawnSingleObject(prefab, spawnPoint + Vector3.up);
                CustomSpawner.ProcessQuality(singleObject, level);
                // In the GiveItems path this argument receives the username, not the item's prefab
                // name.
                CustomSpawner.ProcessItemName(singleObject, itemName);
                int remindCount = CustomSpawner.ProcessItemCount(singleObject, count);


                if (offeringFx != null)
                {
                    CustomSpawner.SpawnSingleObject(offeringFx, spawnPoint);
                }

                if (remindCount > 0)
                {
                    SpawnItemAtFront(p, prefab, remindCount, level, itemName);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log(string.Format("SpawnObjects spawn {0} index {1} error: {2}", prefab?.name, count, e));
            }
        }

        /// <summary>
        /// isAlwayesFront defaults to true. Items go into the inventory only when a caller passes
        /// false and the inventory can take the full count; every other case spawns them in front
        /// of the player.
        /// </summary>
        public static void GiveItems(Player p, string names, int count, int level, string username, bool isAlwayesFront = true)
        {
            if (ObjectDB.instance == null)
            {
                LoggerFactory.LogWithUI("GiveItems ObjectDB.instance is null");
                return;
            }

            string name = GameProxy.SelectByTier(names, p);

            GameObject prefab = ObjectDB.instance.GetItemPrefab(name);

            if (prefab == null)
            {
                LoggerFactory.LogWithUI("Missing item " + name);
                return;
            }

            try
            {
                var inventory = p.GetInventory();

                // Falls back to the player's own name when no username is given.
                string usernameLocal = username ?? p.GetPlayerName();

                if (!isAlwayesFront && inventory != null && inventory.CanAddItem(prefab, count))
                {
                    // The player's ID and the chosen username are passed along with the item.
                    inventory.AddItem(name, count, level, 0, p.GetPlayerID(), usernameLocal, true, false);
                }
                else
                {
                    SpawnItemAtFront(p, prefab, count, level, usernameLocal);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log(string.Format("GiveItems {0} count {1} error: {2}", name, count, e));
            }
        }
    }

    public class DropInventory : IConsoleCommand
    {
        public static DropInventory sharedInstance;

        public string Id => "drop_inventory";

        public DropInventory()
        {
            sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_DropInventory");
            }
            else
            {
                DropLocalPlayerInventory();
            }
            
            return true;
        }
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        public void DropLocalPlayerInventory()
        {
            var player = GameProxy.CurrentPlayer;
            var inventory = player.GetInventory();

            // ToArray copies the list first, because dropping removes items from the inventory
            // while the loop is still running.
            foreach (var item in inventory.GetAllItems().ToArray())
            {
                // Drops each item's whole stack at once.
                player.DropItem(inventory, item, item.m_stack);
            }
        }
    }
}
