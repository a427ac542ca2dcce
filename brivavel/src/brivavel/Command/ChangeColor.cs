/*
 * Repaints every Block found in the scene through a console command, after making sure the player
 * holds a paint brush. Execute reads a mode and a color index, calls GivePaintBrush and then
 * SelectPaintBrush, and hands off to one of three painters: one color for all blocks, one random
 * pair per block group, or a random pair per block. The random and chaos painters also build a
 * Message_PaintBlock for each block and send it, by RPC to the other players when hosting or peer
 * to peer otherwise, so other players see the same colors.
 */
using ModHelper;
using ModHelper.Interfaces;
using brivavel.Helper;
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;


namespace brivavel.Command
{
    class ChangeColor : IConsoleCommand
    {
        public string Id	{ get { return "change_color"; } }

        private const string paintbrushName = "PaintBrush";

		/// <summary>
		/// Arguments are read in order, mode first and then color index; a missing mode becomes
		/// "random" and a missing index 0. An unrecognised mode paints nothing, but the brush is
		/// still given and selected, and the result is true in every case.
		/// </summary>
		public bool Execute(IEnumerable<string> args)
		{
			IEnumerator<string> argEnumerator = (args != null) ? args.GetEnumerator() : null;
			CommandArgsReader reader = CommandArgsReaderFactory.Reader;

			string changeType = reader.ReadString(argEnumerator, "random");
			int color = reader.ReadInt(argEnumerator, 0);

            // The brush is handled before painting; both helpers log and swallow their own errors,
            // so a failure there does not stop the painting.
            GivePaintBrush();
            SelectPaintBrush();
            switch (changeType)
            {
                case "random":
                    ChangeRandomColor();
                    break;

                case "chaos":
                    CreateChaosColors();
                    break;

                case "color":
                    ChangeToColor(color);
                    break;
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true; ;
        }

        /// <summary>
        /// Sets both colors of every Block to the one found by unique index, with pattern 0 and
        /// side value 3.
        /// </summary>
        public void ChangeToColor(int color)
        {
            Block[] blocks = UnityEngine.Object.FindObjectsOfType<Block>();
            SO_ColorValue colorValue = ColorPicker.GetColorFromUniqueIndex((uint)color);
            foreach (Block block in blocks)
            {
                block.SetInstanceColorAndPattern(colorValue, colorValue, 3, 0);
            }
        }


        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so the pattern is 0 to 6.
        /// </summary>
        private uint GetRndPattern()
        {
            return (uint)UnityEngine.Random.Range(0, 7);
        }

        /// <summary>
        /// The index is 0 to 39 for the same reason; GetRndColor turns it into a color through
        /// ColorPicker.GetColorFromUniqueIndex.
        /// </summary>
        private uint GetRndColorIndex()
        {
            return (uint)UnityEngine.Random.Range(0, 40);
        }

        private SO_ColorValue GetRndColor()
        {
            return ColorPicker.GetColorFromUniqueIndex(GetRndColorIndex());
        }


        /// <summary>
        /// Packs the block's ObjectIndex and current position with the two colors, side and pattern
        /// under the PaintBlock message type, sent as from the local player.
        /// </summary>
        private Message_PaintBlock GeneratePaintBlockMessage(Block block, SO_ColorValue c1, SO_ColorValue c2, int side, uint pattern)
        {
            return new Message_PaintBlock(Messages.PaintBlock, Game.Player, block.ObjectIndex, block.transform.position, c1, c2, side, pattern);
        }

        /// <summary>
        /// True when no slot holds an item named PaintBrush, which includes an all-empty inventory;
        /// an empty slot list also gives true, since TrueForAll holds on no elements.
        /// </summary>
        private bool IsPlayerNeedPaintBrush => Game.Player.Inventory.allSlots.TrueForAll(slot => slot.IsEmpty || slot.itemInstance.UniqueName != paintbrushName);
        /// <summary>
        /// True only when every slot has an item, so AddItem would have no free place.
        /// </summary>
        private bool IsPlayerInventoryFull => Game.Player.Inventory.allSlots.TrueForAll(slot => !slot.IsEmpty);

        /// <summary>
        /// Adds one PaintBrush only if the player has none; with a full inventory the held item is
        /// dropped first to free a slot.
        /// </summary>
        private void GivePaintBrush()
        {
            try
            {
                PlayerInventory inventory = Game.Player.Inventory;
                if (IsPlayerNeedPaintBrush)
                {
                    if (IsPlayerInventoryFull)
                    {
                        Slot handSlot = inventory.allSlots[inventory.allSlots.Count > 9 ? 9 : 0];
                        inventory.DropCurrentItem();
                    }
                    inventory.AddItem(paintbrushName, 1);
                }
            } 
            catch (Exception e)
            {
                Helper.LoggerFactory.Logger.Log($"GivePaintBrush error: {e}");
            }
        }

        private void SelectPaintBrush()
        {
            try
            {
                PlayerInventory playerInventory = Game.Player.Inventory;
                // If the selected hotbar slot already holds the brush nothing changes; otherwise
                // the first slot in allSlots holding it is selected.
                Slot slot = playerInventory.GetSelectedHotbarSlot();
                if (slot.IsEmpty || slot.itemInstance.UniqueName != paintbrushName)
                {
                    Slot brushSlot = playerInventory.allSlots.Find(item => !item.IsEmpty && item.itemInstance.UniqueName == paintbrushName);
                    playerInventory.hotbar.SelectHotslot(brushSlot);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"SelectPaintBrush error: {e}");
            }
        }

        /// <summary>
        /// Two patterns and four colors are drawn once, before the loop, so all floor and
        /// foundation blocks share one pair and pattern and all other blocks share another.
        /// </summary>
        public void ChangeRandomColor()
        {
            uint rndFloorPattern = GetRndPattern();
            uint rndRaftPattern = GetRndPattern();

            Block[] blocks = UnityEngine.Object.FindObjectsOfType<Block>();
            SO_ColorValue floorColor1Rnd = GetRndColor();
            SO_ColorValue floorColor2Rnd = GetRndColor();
            SO_ColorValue raftColor1Rnd = GetRndColor();
            SO_ColorValue raftColor2Rnd = GetRndColor();
            foreach (Block block in blocks)
            {
                Message_PaintBlock msg;

                if (Block.IsBlockIndexFoundation(block.buildableItem.UniqueIndex) || Block.IsBlockIndexFloor(block.buildableItem.UniqueIndex))
                {
                    Helper.LoggerFactory.Logger.LogDebugInfo("Floor");
                    block.SetInstanceColorAndPattern(floorColor1Rnd, floorColor2Rnd, 3, rndFloorPattern);
                    msg = GeneratePaintBlockMessage(block, floorColor1Rnd, floorColor2Rnd, 3, rndFloorPattern);
                }
                else
                {
                    Helper.LoggerFactory.Logger.LogDebugInfo("Not Floor");
                    block.SetInstanceColorAndPattern(raftColor1Rnd, raftColor2Rnd, 3, rndRaftPattern);
                    msg = GeneratePaintBlockMessage(block, raftColor1Rnd, raftColor2Rnd, 3, rndRaftPattern);
                }
                
                // The block is already painted locally above; the message then goes out by RPC to
                // the others from the host, or peer to peer from a client.
                if (Raft_Network.IsHost)
                {
                    Helper.Game.Player.Network.RPC(msg, Target.Other, EP2PSend.k_EP2PSendReliable, NetworkChannel.Channel_Game);
                } 
                else
                {
                    Helper.Game.Player.SendP2P(msg, EP2PSend.k_EP2PSendReliable, NetworkChannel.Channel_Game);
                }
            }
            LoggerFactory.Logger.Log("Paint raft on color");
        }

        /// <summary>
        /// New colors and a new pattern are drawn for each block, so neighbouring blocks usually
        /// differ.
        /// </summary>
        public void CreateChaosColors()
        {
            Block[] blocks = UnityEngine.Object.FindObjectsOfType<Block>();
            foreach (Block block in blocks)
            {
                SO_ColorValue colorOne = GetRndColor();
                SO_ColorValue colorTwo = GetRndColor();
                uint pattern = GetRndPattern();

                Message_PaintBlock msg = GeneratePaintBlockMessage(block, colorOne, colorTwo, 3, pattern);
                // The host broadcasts by RPC and a client sends the message peer to peer; both
                // paint their own block locally.
                if (Raft_Network.IsHost)
                {
                    Helper.Game.Player.Network.RPC(msg, Target.Other, EP2PSend.k_EP2PSendReliable, NetworkChannel.Channel_Game);
                    block.SetInstanceColorAndPattern(colorOne, colorTwo, 3, pattern);
                } else
                {
                    Helper.Game.Player.SendP2P(msg, EP2PSend.k_EP2PSendReliable, NetworkChannel.Channel_Game);
                    block.SetInstanceColorAndPattern(colorOne, colorTwo, 3, pattern);
                }
            }
            LoggerFactory.Logger.Log("Paint chaos raft");
        }
    }
}
