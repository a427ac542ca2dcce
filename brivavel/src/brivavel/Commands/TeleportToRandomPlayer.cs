/*
 * Teleports a player to a randomly chosen other player. Execute takes the local player out of a
 * golf cart on every machine but continues only on the host. ExecuteHostAction schedules a 0.5
 * second timer whose finish action picks a target from GetTeleportTargets and moves the player 1.5
 * units above it. The fields lastTriggerTime and teleportEnds are shared between these calls and
 * the finish action, and they throttle overlapping requests.
 */
using brivavel.Commands.Interfaces;
using ModHelper;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using ModHelper.Utilities;
using brivavel.Services;

namespace brivavel.Commands
{
    internal class TeleportToRandomPlayer : IInternalStandaloneCommand, IHostNetworkCommand, INetworkApplyOnce
    {
        public string Id => "teleport_to_random_player";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
        private const float DELAY = 0.5f;
        private DateTime lastTriggerTime = DateTime.MinValue;
        private bool teleportEnds = true;

        public bool Execute(IEnumerable<string> args)
        {
            GameUtils.GetCurrentPlayer().ExitGolfCart(GolfCartExitType.WAS_BUSY_TOO_LONG); // fix issue when player applied this command while sitting on golf cart

            if (!GameUtils.IsHost())
            {
                return true;
            }

            return ExecuteHostAction(args, GameUtils.GetCurrentPlayer());
        }

        public bool ExecuteHostAction(IEnumerable<string> args, PlayerInfo originalPlayer)
        {
            originalPlayer = originalPlayer ?? GameUtils.GetCurrentPlayer();
            // A request is dropped, still returning true, only while the previous teleport is
            // unfinished and under 1.5 seconds old. After 1.5 seconds an unfinished teleport no
            // longer blocks new ones.
            if (!teleportEnds)
            {
                if ((DateTime.Now - lastTriggerTime).TotalSeconds < 1.5)
                {
                    Utils.logger.LogWarning($"{Id} spams too much. Old teleport is not finished");
                    return true;
                }
            }

            teleportEnds = false;
            lastTriggerTime = DateTime.Now;

            ServiceProvider.inst.scheduleManager.NewTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = DELAY,
                finishAction = () => 
                {
                    // The finally block sets teleportEnds back even when no target is found or the
                    // teleport throws, so the throttle reopens on each of those paths.
                    try
                    {
                        var teleportTargets = GetTeleportTargets(originalPlayer);
                        if (teleportTargets == null)
                        {
                            Utils.logger.LogWarning($"{Id} can't apply teleport, other players doesn't found");
                            return;
                        }
       
                        var targetPlayer = teleportTargets.GetRandomItemFromList();
                        var targetPlayerName = GameUtils.GetPlayerName(targetPlayer);
                        var basePosition = originalPlayer.Movement.Position;

                        Utils.logger.LogInfo($"{Id} found otherPlayers {teleportTargets.Length}, target {targetPlayerName}, base pos {basePosition}");

                        // The upward offset of 1.5 puts the player above the target, so a target
                        // at (10, 0, 4) gives (10, 1.5, 4).
                        var offset = Vector3.up * 1.5f;
                        var worldPos = targetPlayer.Movement.Position + offset;

                        Utils.logger.LogInfo($"selected pos {worldPos}");

                        GameUtils.TeleportPlayer(originalPlayer, in worldPos);
                    }
                    finally
                    {
                        teleportEnds = true;
                    }
                }
            });

            return true;
        }


        private PlayerInfo[] GetTeleportTargets(PlayerInfo originalPlayer)
        {
            try
            {
                // The local player is added to GameUtils.Players before filtering, so when the
                // host sends a remote player, the host is a possible target. With remote players A
                // and B plus the host, and A as originalPlayer, the result is [B, host].
                var otherPlayers = GameUtils.Players.ToList();

                var current = GameUtils.GetCurrentPlayer();
                otherPlayers.Add(current);

                var result = otherPlayers.Where(p => p != originalPlayer).ToArray();

                if (result.Length == 0)
                {
                    return null;
                }
                return result;
            }
            catch (Exception e)
            {
                Utils.logger.LogError($"{Id} GetTeleportTargets can't apply teleport, error: {e}");
                return null;
            }
        }

        public bool ShouldTriggerClientSideForOthers()
        {
            return false;
        }
    }
}
