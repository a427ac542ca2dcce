/*
 * Turns off the local player's fall damage for a number of seconds, then restores it, and mirrors
 * each change to the other players over the network. Execute reads the duration and captures the
 * original values once. ActivateFallDamageTimer then zeroes both values, broadcasts them and
 * schedules a task that puts the captured values back and broadcasts again. Incoming sync messages
 * reach ReceiveSyncMessage through the handler set in the constructor and are applied to the
 * matching remote player.
 */
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace brivavel.Command
{
    internal class ChangeFallDamage : IConsoleCommand
    {
        public virtual string Id => "change_falldamage";
        /// <summary>
        /// Fall damage and multiplier from before the first activation; the timer task writes them
        /// back when it finishes.
        /// </summary>
        private float baseFD;
        private float baseFDM;
        /// <summary>
        /// True from the first Execute until the timer task finishes. While true, a repeated call
        /// skips recapturing the base values, which at that point would be the zeroed ones.
        /// </summary>
        private bool isActive;

        public ChangeFallDamage()
        {
            // This is plain assignment, so constructing another instance replaces this one as the
            // handler.
            Patch.NetworkPatcher.onSyncFallDamage = ReceiveSyncMessage;
        }

        public virtual bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            var reader = Helper.CommandArgsReaderFactory.Reader;
            // Duration in seconds, handed to the scheduler as durationInSec.
            int time = reader.ReadInt(enumerator, 30);
            if (!isActive)
            {
                baseFD = Helper.FallDamageHelper.GetFallDamage(Helper.Game.Player);
                baseFDM = Helper.FallDamageHelper.GetFallDamageMultiplier(Helper.Game.Player);
                isActive = true;
            }

            ActivateFallDamageTimer(time);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void ActivateFallDamageTimer(int timer)
        {
            Helper.FallDamageHelper.SetFallDamage(Helper.Game.Player, 0);
            Helper.FallDamageHelper.SetFallDamageMultiplier(Helper.Game.Player, 0);
            // Broadcasts the values just set, so other players see 0 and 0 for this player.
            SendSyncMessage();

            Helper.ScheduleFactory.Instance.AppendTimerTask(new()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    Helper.FallDamageHelper.SetFallDamage(Helper.Game.Player, baseFD);
                    Helper.FallDamageHelper.SetFallDamageMultiplier(Helper.Game.Player, baseFDM);
                    SendSyncMessage();
                    // Cleared last, so the next Execute captures fresh base values.
                    isActive = false;

                    string logFdInfo = $"default fall damage is set to {baseFD}";
                    string logFdmInfo = $"default fall damage multi is set to {baseFDM}";
                    Helper.LoggerFactory.Logger.Log($"Changed fall damage ends: {logFdInfo}, {logFdmInfo}");
                }
            });
        }

        private void ReceiveSyncMessage(Helper.CustomNetwork.Data.FallDamageData data)
        {
            // Incoming messages are ignored when there is no network or no remote user table.
            if (Helper.Game.IsInvalidNetwork())
            {
                return;
            }

            foreach (var otherPlayer in Helper.Game.Player.Network.remoteUsers.Values)
            {
                // Only the first remote player whose ObjectIndex equals the sender's playerId is
                // updated; if none matches, the message is dropped.
                if (otherPlayer.ObjectIndex == data.playerId)
                {
                    Helper.FallDamageHelper.SetFallDamage(otherPlayer, data.fallDamage);
                    Helper.FallDamageHelper.SetFallDamageMultiplier(otherPlayer, data.fallDamageM);
                    Helper.LoggerFactory.Logger.Log($"Change fall damage for {otherPlayer.steamID.Id} {otherPlayer.ObjectIndex} to {data.fallDamage}");
                    return;
                }
            }
        }

        private void SendSyncMessage()
        {
            try
            {
                if (Helper.Game.IsInvalidNetwork())
                {
                    return;
                }

                // Reads the values back from the player instead of taking them as parameters, so
                // it sends whatever was set just before the call.
                var message = Helper.CustomNetwork.CustomMessage.GenerateSyncFallDamageMessage(new Helper.CustomNetwork.Data.FallDamageData()
                {
                    playerId = Helper.Game.Player.ObjectIndex,
                    fallDamage = Helper.FallDamageHelper.GetFallDamage(Helper.Game.Player),
                    fallDamageM = Helper.FallDamageHelper.GetFallDamageMultiplier(Helper.Game.Player)
                });

                Helper.CustomNetwork.EventNetworkWorker.Instance.SendNetworkMessageToOther(message);
            }
            catch (System.Exception ex)
            {
                Helper.LoggerFactory.Logger.Log(string.Format("SendSyncMessage error: {0}", ex));
            }
        }
    }
}
