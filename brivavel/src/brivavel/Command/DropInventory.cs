/*
 * Console command inv_drop that drops either the whole backpack or whatever the player holds in
 * each hand, chosen by its first argument with "all" as the default.
 */
using System.Collections;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace brivavel.Command
{
    internal class DropInventory : IConsoleCommand
    {
        public string Id => "inv_drop";
        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argsIter = args?.GetEnumerator();

            string action = Helper.CommandArgsReaderFactory.Reader.ReadString(argsIter, "all");
            // Any action other than "all" or "hand" does nothing, yet Execute still returns true.
            switch (action)
            {
                case "all":
                    DropAll();
                    break;
                case "hand":
                    DropHand();
                    break;
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void DropAll()
        {
            Helper.Game.InventoryBackpack.DropAllItems();
        }

        /// <summary>
        /// Checks the right hand and then the left, dropping each held item and logging each empty
        /// hand, so an empty right hand doesn't stop the left one from being dropped.
        /// </summary>
        public void DropHand()
        {
            Item item = Helper.Game.Player.GetCurrentItem(Enums.Hand.Right);
            if (!item)
            {
                Helper.LoggerFactory.Logger.Log("Right hand empty!");
            }
            else
            {
                Helper.Game.Player.DropItem(item, true);
            }

            item = Helper.Game.Player.GetCurrentItem(Enums.Hand.Left);
            if (!item)
            {
                Helper.LoggerFactory.Logger.Log("Left hand empty!");
            }
            else
            {
                Helper.Game.Player.DropItem(item, true);
            }

        }
    }
}
