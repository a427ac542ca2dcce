/*
 * Console command infinite_oxygen that sets the local player's oxygen loss per second to zero for
 * a number of seconds, then restores the rate saved when the effect began. The rate is read from
 * OxygenPatcher only when no effect is active. The constructor assigns this instance's receiver to
 * NetworkPatcher.onSyncHealth.
 */
using brivavel.Helper;
using brivavel.Helper.CustomNetwork;
using brivavel.Helper.CustomNetwork.Data;
using brivavel.Patch;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Command
{
    class InfiniteOxygen : IConsoleCommand
    {
        /// <summary>
        /// Oxygen loss rate saved before the effect; the timer's finish action writes it back to
        /// the player.
        /// </summary>
        private float basePlayerOxygenLost;
        private bool isActive;
        public string Id => "infinite_oxygen";

        public InfiniteOxygen()
        {
            NetworkPatcher.onSyncHealth = ReceiveSyncMessage;
        }

        public bool Execute(IEnumerable<string> args)
        {
            var argEnu = args?.GetEnumerator();
            int time = CommandArgsReaderFactory.Reader.ReadInt(argEnu, 30);

            if (!isActive)
            {
                // Captured only on the first call of an effect. A second call while the effect
                // runs therefore cannot replace the saved rate with a value read while loss is
                // switched off.
                basePlayerOxygenLost = OxygenPatcher.OxygenLostPerSecond;
                LoggerFactory.Logger.Log($"basePlayerOxygenLost is {basePlayerOxygenLost}");
                isActive = true;
            }
            StopLostOxygen(time);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        /// <summary>
        /// Changes the rate through the player's oxygen stat. It is used both to set the zero rate
        /// and to restore the saved one.
        /// </summary>
        private void SetOxygenLost(Network_Player player, float value)
        {
            player.Stats.stat_oxygen.SetOxygenLostPerSecond(value);
        }

        // stop oxygen lost
        public void StopLostOxygen(int timer)
        {
            SetOxygenLost(Game.Player, 0f);
            SendSyncMessage();

            LoggerFactory.Logger.Log($"Oxygen lost per second is set to {0f}");
            // The timer uses the command id. When it ends, it restores basePlayerOxygenLost on
            // Game.Player, calls SendSyncMessage and clears isActive so that the next Execute
            // captures the rate again.
            ScheduleFactory.Instance.AppendTimerTask(new()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    SetOxygenLost(Game.Player, basePlayerOxygenLost);
                    SendSyncMessage();

                    isActive = false;
                    LoggerFactory.Logger.Log($"Infinite oxygen ends {basePlayerOxygenLost}");
                }
            }, false);
        }

        private void ReceiveSyncMessage(FloatValueData data)
        {
        }

        private void SendSyncMessage()
        {
        }
    }
}
