/*
 * Repairs the player's items: Execute restores the first four inventory slots and then the held
 * item, each in its own try block so a failure in one still lets the other run. CalcHealth
 * computes the restored value from crafting skill multipliers, and torches get that value as fuel
 * instead of health.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Command to repair hand items or all inventory items
/// </summary>
namespace brivavel.Command
{
    class Rapair : IConsoleCommand
    {
        public string Id => "inv_repair";

        public bool Execute(IEnumerable<string> args)
        {
            try
            {
                RepairAllItems();
            }
            catch (Exception e) { LoggerFactory.Logger.Log(string.Format("{0}->Exec->RepairAllItems error: {1}", Id, e)); }

            try
            {
                RepairCurrentItem();
            }
            catch (Exception e) { LoggerFactory.Logger.Log(string.Format("{0}->Exec->RepairCurrentItem error: {1}", Id, e)); }

            // This is logged even when either repair step failed, and Execute always returns true.
            LoggerFactory.Logger.Log("repair all items");
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        /// <summary>
        /// Item fixer. 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static float CalcHealth(Item item)
        {
            float playerMul = Skill.Get<CraftingSkill>().GetPlayerHealthMul();
            float itemMul = Skill.Get<CraftingSkill>().GetItemHealthMul(item);
            // The three multipliers are summed and clamped to 0..1; for example 0.3 + 0.2 + 0.6
            // clamps to 1, so an item with max health 80 gets 80.
            float num = Mathf.Clamp01(playerMul + itemMul + Skill.Get<CraftingSkill>().m_InitialHealthMul);
            float t = item.m_Info.m_MaxHealth * num;

            if (item.m_Info.IsTorch())
            {
                // For a torch the raw fraction is returned, because the caller writes it to m_Fuel
                // rather than to health.
                t = num;
            }

            return t;
        }

        public void RepairAllItems()
        {
            // Indices 0 through 3 inclusive cover four inventory slots; empty slots are skipped.
            for (int i = 0; i <= 3; i++)
            {
                var itemSlot = Game.InventoryBackpack.GetSlotByIndex(i, Enums.BackpackPocket.Inventory);

                if (itemSlot != null && itemSlot.m_Item != null)
                {
                    LoggerFactory.Logger.Log(string.Format("{0} {1} health {2} max health {3}", i, itemSlot.gameObject.name, itemSlot.m_Item.m_Info.m_Health, itemSlot.m_Item.m_Info.m_MaxHealth));
                    if (itemSlot.m_Item.m_Info.IsTorch())
                    {
                        ((Torch)itemSlot.m_Item).m_Fuel = CalcHealth(itemSlot.m_Item);
                    }
                    else
                    {
                        itemSlot.m_Item.m_Info.m_Health = CalcHealth(itemSlot.m_Item);
                    }

                    // Commit item info
                    itemSlot.m_Item.UpdateMe();

                    // For a torch this logs the unchanged health, as only fuel was set.
                    LoggerFactory.Logger.Log(string.Format("item new health {0}", itemSlot.m_Item.m_Info.m_Health));
                }
            }
        }

        private void RepairCurrentItem()
        {
            var item = Game.Player.GetCurrentItem(Enums.Hand.Right);

            // The right hand is preferred; the left is used only when the right is empty, and with
            // both empty nothing is repaired.
            if (item == null)
            {
                LoggerFactory.Logger.Log(this.Id + "->RepairAllItems Right hand null");

                item = Game.Player.GetCurrentItem(Enums.Hand.Left);

                if (item == null)
                {
                    LoggerFactory.Logger.Log(this.Id + "->RepairAllItems Left hand null");
                    return;
                }
            }

            LoggerFactory.Logger.Log(string.Format("{0} health {1} max health {2}", item.gameObject.name, item.m_Info.m_Health, item.m_Info.m_MaxHealth));
            if (item.m_Info.IsTorch())
            {
                ((Torch)item).m_Fuel = CalcHealth(item);
            }
            else
            {
                item.m_Info.m_Health = CalcHealth(item);
            }

            // Commit item info
            item.UpdateMe();

            LoggerFactory.Logger.Log(string.Format("item new health {0}", item.m_Info.m_Health));
        }
    }
}
