/*
 * Console command infinite_hp that turns on the current game mode's alwaysHealthy flag for a
 * number of seconds, then turns it off again with a timer task. Every call sets the flag and
 * appends a timer under the command id. The isActive field only controls the first log line. Each
 * change of the flag is followed by a call to SendSyncMessage, and the constructor sets
 * NetworkPatcher's infinite-health sync callback to this instance's receiver.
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
    class InfiniteHP : IConsoleCommand
    {
        /// <summary>
        /// Set on the first Execute of an effect and cleared by the timer's finish action.
        /// </summary>
        private bool isActive;
        public string Id => "infinite_hp";

        public InfiniteHP()
        {
            NetworkPatcher.onSyncInfiniteHealth = ReceiveSyncMessage;
        }

        public bool Execute(IEnumerable<string> args)
        {
            var argEnu = args?.GetEnumerator();
            // Duration in seconds; 30 is passed to the reader as the fallback value.
            int time = CommandArgsReaderFactory.Reader.ReadInt(argEnu, 30);

            if (!isActive)
            {
                LoggerFactory.Logger.Log($"alwaysHealthy is {IsAlwaysHealthy}");
                isActive = true;
            }
            StopLostHP(time);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        /// <summary>
        /// Reads and writes straight through to the current game mode's player variables. The flag
        /// is therefore shared with anything else that uses that setting and is not kept inside
        /// this command.
        /// </summary>
        private bool IsAlwaysHealthy
        {
            get => GameModeValueManager.GetCurrentGameModeValue().playerSpecificVariables.alwaysHealthy;
            set => GameModeValueManager.GetCurrentGameModeValue().playerSpecificVariables.alwaysHealthy = value;
        }

        public void StopLostHP(int timer)
        {
            IsAlwaysHealthy = true;
            SendSyncMessage();

            LoggerFactory.Logger.Log($"alwaysHealthy is set to {IsAlwaysHealthy}");
            // The task uses the command id as its id. When durationInSec has passed, the finish
            // action clears the flag, calls SendSyncMessage and resets isActive.
            ScheduleFactory.Instance.AppendTimerTask(new()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsAlwaysHealthy = false;
                    SendSyncMessage();

                    isActive = false;
                    LoggerFactory.Logger.Log($"alwaysHealthy ends {IsAlwaysHealthy}");
                }
            }, false);
        }

        private void ReceiveSyncMessage(BoolValueData data)
        {
        }

        private void SendSyncMessage()
        {
        }
    }
}
