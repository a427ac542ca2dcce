/*
 * On the master client, teleports a character above a randomly chosen other alive player. After a
 * half second timer, a coroutine on that character samples the target's position over head height
 * once per frame for 60 frames, then teleports to the highest sample. teleportEnds and
 * lastTriggerTime are shared by ExecuteHostAction, the timer callback and the coroutine. Together
 * they block new requests while a teleport runs.
 */
using System;
using System.Collections;
using ModHelper;
using ModHelper.Interfaces;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Photon.Pun;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace peak_standalone.Commands
{
    // ReSharper disable once UnusedType.Global
    internal class TeleportToRandomPlayer : IInternalStandaloneCommand, IHostNetworkCommand
    {
        /// <summary>
        /// Seconds before a target is picked; DELAY + 1 also limits how long an unfinished teleport
        /// blocks new ones.
        /// </summary>
        private const float DELAY = 0.5f;
        private DateTime lastTriggerTime = DateTime.MinValue;
        private bool teleportEnds = true;
        public string Id => "teleport_to_random_player";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            return this.ExecuteHostAction(args, Character.localCharacter);
        }

        public bool ExecuteHostAction(IEnumerable<string> args, Character originalPlayer)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return true;
            }

            if (!this.teleportEnds)
            {
                // A flag left unset is ignored after 1.5 seconds; a trigger 1.2 s after the last
                // is rejected, and one at 2 s proceeds.
                if ((DateTime.Now - this.lastTriggerTime).TotalSeconds < DELAY + 1)
                {
                    Utils.logger.LogWarn(this.Id + " spams too much. Old teleport is not finished");
                    return true;
                }
            }

            this.teleportEnds = false;
            this.lastTriggerTime = DateTime.Now;

            ServiceProvider.inst.scheduleManager.NewTimerTask(new TimerTaskData
            {
                id = this.Id,
                durationInSec = DELAY,
                finishAction = () =>
                {
                    var alivePlayers = GameUtils.AlivePlayers.ToArray();
                    var myselfPlayer = originalPlayer;
                    // Removes the teleporting character itself by reference, so the target always
                    // comes from the other players.
                    var otherPlayers = alivePlayers.Where(p => p != myselfPlayer).ToArray();
                    if (otherPlayers.Length == 0)
                    {
                        Utils.logger.LogWarn(this.Id + " can't apply teleport, other players doesn't found");
                        // Every early exit clears teleportEnds, so the next request is not held
                        // for the blocking window.
                        this.teleportEnds = true;
                        return;
                    }

                    var targetPlayer = otherPlayers.GetRandomItemFromList();
                    Utils.logger.LogInfo($"{this.Id} found otherPlayers {otherPlayers.Length}, target {targetPlayer.characterName}, base pos {myselfPlayer.data.groundPos}");

                    myselfPlayer.StartCoroutine(this.TeleportPosFinder(originalPlayer, targetPlayer, 60));
                }
            }, false);

            return true;
        }

        private IEnumerator TeleportPosFinder(Character originalPlayer, Character target, int triggerCount)
        {
            var posList = new List<Vector3>();

            while (triggerCount > 0)
            {
                triggerCount--;
                var vector = target.Center + Vector3.up * (target.data.currentHeadHeight + 1.5f);
                posList.Add(vector);
                // With 60 frames, triggerCount runs from 59 down to 0, so this logs six samples:
                // 50, 40, 30, 20, 10 and 0.
                if (triggerCount % 10 == 0)
                {
                    Utils.logger.LogInfo($"found pos {vector}");
                }

                yield return null;
            }

            // Reached only when triggerCount starts at zero or below.
            if (posList.Count == 0)
            {
                Utils.logger.LogError("positions is not found");
                this.teleportEnds = true;
                yield break;
            }

            // Keeps the sample with the greatest height, and the earlier one on ties.
            var maxPos = posList.Aggregate((max, next) => next.y > max.y ? next : max);
            Utils.logger.LogInfo($"selected pos {maxPos}");
            GameUtils.TeleportPlayer(originalPlayer, maxPos);
            this.teleportEnds = true;
        }}
}
