/*
 * Implements the "give_item" console command, which adds items to the local player. Execute reads
 * a '|'-separated list of item names and a count through the shared argument reader. It then
 * either adds a count of one randomly chosen name to the inventory, or, for the lone name "Hat",
 * puts a random hat from a fixed table into an equipment slot. A static helper creates a named
 * item at a world position and can make its rigidbody kinematic.
 */
using System;
using System.Collections.Generic;
using brivavel.Helper;
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;

namespace brivavel.Command
{
    internal class GiveItem : IConsoleCommand
    {
        public virtual string Id => "give_item";

        public virtual bool Execute(IEnumerable<string> args)
        {
            // A null argument list gives a null enumerator, which is passed to the reader as is.
            var enumerator = args?.GetEnumerator();
            var reader = CommandArgsReaderFactory.Reader;

            var namesLine = reader.ReadString(enumerator);
            // The names are split on '|': "Plank|Rope" gives two candidates. A line with no '|'
            // gives a single candidate.
            var namesArr = namesLine.Split('|');
            // The count is read after the names, so the argument order is names first, then count.
            // The hat branch ignores the count.
            var count = reader.ReadInt(enumerator, 1);
            // This matches only the exact single name "Hat". "Hat|Plank" takes the random-item
            // path, with "Hat" as one candidate name.
            if (namesArr.Length == 1 && namesArr[0] == "Hat")
            {
                GiveRandomHat(Game.Player);
                return true;
            }
			GiveRandomItem(Game.Player, namesArr, count);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void GiveRandomItem(Network_Player player, string[] namesArr, int count)
        {
            // Only one of the candidate names is picked, and the count goes to AddItem for that
            // single name.
            var name = UtilityRandom.GetRandomItemFromList(namesArr);
            player.Inventory.AddItem(name, count);
        }

        /// <summary>
        /// This field initializer runs each time a GiveItem is constructed, so all these
        /// ItemManager lookups happen then.
        /// </summary>
        private List<Item_Base> hatsLootTable = new List<Item_Base>()
        {
            ItemManager.GetItemByName("Hat_Captain"),
            ItemManager.GetItemByName("Hat_Chef"),
            ItemManager.GetItemByName("Hat_Construction"),
            ItemManager.GetItemByName("Hat_Dev"),
            ItemManager.GetItemByName("Hat_Diving"),
            ItemManager.GetItemByName("Hat_Fishing"),
            ItemManager.GetItemByName("Hat_Glasses_Aviator"),
            ItemManager.GetItemByName("Hat_Glasses_Disguise"),
            ItemManager.GetItemByName("Hat_Mayor"),
            ItemManager.GetItemByName("Hat_Pilot"),
            ItemManager.GetItemByName("Hat_Pirate"),
            ItemManager.GetItemByName("Hat_Sailor"),
            ItemManager.GetItemByName("Hat_Tiki"),
            ItemManager.GetItemByName("Head_AnglerFish"),
            ItemManager.GetItemByName("Head_Bear"),
            ItemManager.GetItemByName("Head_Boar"),
            ItemManager.GetItemByName("Head_Hyena"),
            ItemManager.GetItemByName("Head_HyenaBoss"),
            ItemManager.GetItemByName("Head_MamaBear"),
            ItemManager.GetItemByName("Head_PoisonPuffer"),
            ItemManager.GetItemByName("Head_PolarBear"),
            ItemManager.GetItemByName("Head_Screecher"),
            ItemManager.GetItemByName("Head_Screecher_Caravan"),
            ItemManager.GetItemByName("Head_Shark"),
            ItemManager.GetItemByName("HeadLight")
        };

        public void GiveRandomHat(Network_Player player)
        {
            var freeSlots = new List<Slot_Equip>();
            var hatSlots = new List<Slot_Equip>();

            foreach (var equipSlot in player.Inventory.equipSlots)
            {
                // A slot with no valid item instance counts as free, and its equipment type is not
                // inspected.
                if (!equipSlot.HasValidItemInstance())
                {
                    freeSlots.Add(equipSlot);
                    continue;
                }
                // Occupied slots holding anything other than a Hat-type item are ignored.
                if (equipSlot.itemInstance.settings_equipment.EquipType == EquipSlotType.Hat)
                {
                    hatSlots.Add(equipSlot);
                }
            }
            
            var randomHat = UtilityRandom.GetRandomItemFromList(hatsLootTable);
            // A free slot is used only when no slot already holds a hat. For example, with no hat
            // and two free slots, the first free slot gets the hat.
            if (hatSlots.Count == 0 && freeSlots.Count != 0)
            {
                freeSlots[0].SetItem(randomHat, 1);
                return;
            }

            // If a hat is already worn, the first hat slot is overwritten with a freshly drawn
            // hat, even when free slots exist.
            if (hatSlots.Count != 0)
            {
                hatSlots[0].SetItem(UtilityRandom.GetRandomItemFromList(hatsLootTable), 1);
                return;
            }
            
            // This is reached only when every slot holds non-hat equipment.
            LoggerFactory.Logger.Log("GiveRandomHat error, have no slots");
        }

        /// <summary>
        /// Creates the named item at pos with the game's items manager (rain: created with its OnCreate, then
        /// falls; pook: stays where it appears, kinematic).
        /// </summary>
        public static void SpawnItem(string itemName, UnityEngine.Vector3 pos, bool callOnCreate, bool isKinematic)
        {
            Item item = ItemsManager.Get().CreateItem(itemName, callOnCreate, pos, UnityEngine.Quaternion.identity);
            // The Unity bool conversion treats a missing or destroyed item as false, so the
            // rigidbody is only touched when both the item and the body exist.
            UnityEngine.Rigidbody body = item ? item.GetComponent<UnityEngine.Rigidbody>() : null;
            if (body != null)
            {
                body.isKinematic = isKinematic;
            }
        }
    }
}
