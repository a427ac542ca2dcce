/*
 * Gives the sender an equipment or an item named by the first command argument. If that argument
 * equals the list name, it instead gives a random entry from a list loaded from a data file. The
 * constructor loads the list and drops entries that resolve to neither an equipment nor an item,
 * so random picks only come from names that resolved at load time. Execute records what it gave in
 * the last-* fields. ProcessMsg later reads those fields to put the localized name into the
 * notification, so it reflects the most recent Execute call.
 */
using ModHelper;
using ModHelper.Interfaces;
using RoR2;
using System;
using System.Collections.Generic;

namespace ror2_interactive_mod.Commands
{
    public class CommandGiveItemOrEquip : ICommandExecutor, ICommandTargets, ICommandNotify
    {
        /// <summary>
        /// Also the key under which InteractiveMod registers this command in its dictionary.
        /// </summary>
        public const string name = "give_item_or_equip";

        public string Id => name;
        public bool IsAllPlayers { get; set; } = true;

        /// <summary>
        /// Serves two purposes: the argument that triggers a random pick (compared ignoring case)
        /// and the base name of the data file the list is read from.
        /// </summary>
        private const string itemsRandomName = "RandomBlue";
        private readonly List<string> itemsRandom;
        /// <summary>
        /// Execute fills these fields and ProcessMsg reads them; lastIsItem chooses whether
        /// lastItem or lastEquip names the reward.
        /// </summary>
        private EquipmentIndex lastEquip;
        private ItemIndex lastItem;
        private bool lastIsItem;

        public CommandGiveItemOrEquip()
        {
            //load a const list of random items
            itemsRandom = Tools.GetItemsFromFileByListName(itemsRandomName);
            // The loop walks backwards so that RemoveAt(i) does not shift entries that have not
            // been checked yet.
            for(int i = itemsRandom.Count - 1; i >= 0; i--)
            {
                //check available item or equip
                var res = itemsRandom[i];
                // An entry is kept if either catalog knows it; a name unknown to both is logged
                // and removed.
                if(HelperEquip.GetEquipFromString(res) == EquipmentIndex.None &&
                    HelperEquip.GetItemFromString(res) == ItemIndex.None)
                {
                    Tools.Log("Command give_item_or_equip error: missed equip or item - " + res + " in category RandomBlue");
                    itemsRandom.RemoveAt(i);
                }
            }
        }

        public string ProcessMsg(string msg)
        {
            try
            {
                string item;
                // Any exception from the catalog or language lookup is caught below, and msg is
                // then returned without substitution.
                if (lastIsItem)
                {
                    item = ItemCatalog.GetItemDef(lastItem).nameToken;
                }
                else
                {
                    item = EquipmentCatalog.GetEquipmentDef(lastEquip).nameToken;
                }
                var itemName = Language.currentLanguage.GetLocalizedStringByToken(item);
                // Replaces every %value% placeholder with the reward's localized display name.
                msg = msg.Replace("%value%", itemName);
            }
            catch (Exception ex)
            {
                Tools.Log(string.Format("Command {0} process msg error: {1}", name, ex));
            }
            return msg;
        }

        public void Execute(ConCommandArgs args)
        {
            try
            {
                // InteractiveMod strips the command header before building userArgs, so args[0] is
                // the first real argument.
                if(args.Count < 1)
                {
                    Tools.Log("Command give_item_or_equip wrong args count");
                    return;
                }
                NetworkUser sender = args.sender;
                if (sender == null)
                {
                    Tools.Log("Command give_item_or_equip, error: player not found");
                    return;
                }

                Inventory inventory = args.sender?.master.inventory;
                if (inventory == null)
                {
                    Tools.Log("Command give_item_or_equip, error: inventory not found");
                    return;
                }

                var key = args[0];
                string item;
                if (key.Equals(itemsRandomName, StringComparison.InvariantCultureIgnoreCase))
                {
                    item = ModHelper.UtilityRandom.GetRandomItemFromList(itemsRandom);
                }
                else
                {
                    item = key;
                }

                // lastItem is cleared so that, when an equipment is given, it does not keep an
                // item from an earlier command.
                lastItem = ItemIndex.None;
                lastEquip = HelperEquip.GetEquipFromString(item);
                // Equipment wins when a name resolves in both catalogs; SetEquipmentIndex fills
                // the equipment slot, while GiveItem adds one to the item stack.
                if (lastEquip != EquipmentIndex.None)
                {
                    inventory.SetEquipmentIndex(lastEquip);
                    lastIsItem = false;
                }
                else
                {
                    lastItem = HelperEquip.GetItemFromString(item);
                    if (lastItem != ItemIndex.None)
                    {
                        inventory.GiveItem(lastItem);
                        lastIsItem = true;
                    }
                    else
                    {
                        Tools.Log("Command give_item_or_equip, error: item/equip not found " + args[0] + " : " + item);
                    }
                }

                Tools.Log("Command give_item_or_equip: player " + sender.masterController.GetDisplayName() + " got " + item);
            }
            catch (Exception ex)
            {
                Tools.Log(string.Format("Command {0} error: {1}", name, ex));
            }
        }
    }
}
