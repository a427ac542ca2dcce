/*
 * Gives the player one random item from a '|'-separated list, either locally or by sending a
 * package to all players through a routed RPC. When the inventory lacks room, the inv flag chooses
 * between dropping a random inventory stack to make room and spawning the item on the ground in
 * front of the player.
 */
using ModHelper.Interfaces;
using ModHelper;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace valheim_mod.Commands
{
	public class GiveItemInv : IConsoleCommand
	{
		public virtual string Id
		{
			get { return "give_item_inv"; }
		}

		public virtual bool Execute(IEnumerable<string> args)
		{
			var reader = args?.GetEnumerator();
			// Defaults: empty item list, count 0, inv true.
			string items = CommandsArgsReader.ReadString(reader, "");
			int count = CommandsArgsReader.ReadInt(reader, 0);
			bool inv = CommandsArgsReader.ReadBool(reader, true);

			if (InteractiveMod.Settings.isAllPlayers)
			{
				// Fields are written as items, count, inv, and the reader of this package must use
				// the same order.
				var data = new ZPackage();
				data.Write(items);
				data.Write(count);
				data.Write(inv);

				ZRoutedRpc.instance.InvokeRoutedRPC(0L, "bft_GiveItemInInv", new object[] { data });
			}
			else
			{
				GiveRandomItem(GameProxy.CurrentPlayer, items, count, inv);
			}

			return true;
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			return true;
		}

		public static void GiveRandomItem(Player player, string items, int count, bool inv)
		{
			if (ObjectDB.instance == null)
			{
				LoggerFactory.LogWithUI("GiveRandomItem ObjectDB.instance is null");
			}

			var itemName = UtilityRandom.GetRandomItemFromList(items.Split('|'));
			try
			{
				var inventory = player.GetInventory();
				var item = ObjectDB.instance.GetItemPrefab(itemName);

				if (item == null)
				{
					LoggerFactory.LogWithUI($"GiveRandomItem prefab {itemName} is null");
				}
				else
				{
					bool canAdd = inventory.CanAddItem(item, count);

					// Drops one whole random stack, then adds the item.
					if (!canAdd && inv)
					{
						var itemForDrop = UtilityRandom.GetRandomItemFromList(inventory.GetAllItems().ToArray());
						player.DropItem(inventory, itemForDrop, itemForDrop.m_stack);
						LoggerFactory.Logger.LogDebugInfo($"drop {itemForDrop}");
						inventory.AddItem(item, count);
					}
					else if (!canAdd && !inv)
					{
						var playerTransform = player.transform;
						Vector3 direction = playerTransform.position + playerTransform.forward * 3f;
						// Count 0 still spawns one object, placed 3 units ahead of the player and
						// 1 unit up.
						for (int i = 0; i < Math.Max(1, count); i++)
							CustomSpawner.SpawnSingleObject(item, direction + Vector3.up);
					}
					else
					{
						inventory.AddItem(item, count);
					}
				}
			}
			catch (Exception ex)
			{
				LoggerFactory.Logger.Log($"GiveItem {itemName} count {count} error: {ex}");
			}
		}
	}
}
