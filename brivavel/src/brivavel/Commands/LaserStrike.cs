/*
 * Calls orbital lasers down around a player on the host. ExecuteHostAction clamps the range
 * arguments, then starts one coroutine per strike, each 0.015 seconds after the previous one. Each
 * coroutine waits, picks a random point between the minimum and maximum range around the player's
 * position at that moment, and activates a laser with a fresh use index.
 */
using brivavel.Commands.Interfaces;
using ModHelper;
using System.Collections.Generic;
using System.Linq;
using brivavel.Services;
using ModHelperUnity.Utilities;
using System.Collections;
using UnityEngine;

namespace brivavel.Commands
{
    internal class LaserStrike : IInternalStandaloneCommand, IHostNetworkCommand
    {
        public string Id => "laser_strike";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        /// <summary>
        /// Static counter shared with LaserStrikeAutoAim through GetNextLaserIndex. Every laser
        /// from either command gets a distinct index, starting at 10000.
        /// </summary>
        static int laserUseIndex = 10000;

        public bool Execute(IEnumerable<string> args)
        {
            if (!GameUtils.IsHost())
            {
                return true;
            }

            return ExecuteHostAction(args, GameUtils.GetCurrentPlayer());
        }

        public bool ExecuteHostAction(IEnumerable<string> args, PlayerInfo targetPlayer)
        {
            targetPlayer = targetPlayer ?? GameUtils.GetCurrentPlayer();
            var reader = ArgsReaderFactory.NewReader(args);
            float minRange = Mathf.Max(0f, reader.ReadFloat(0f));
            float maxRange = Mathf.Max(0f, reader.ReadFloat(2f));
            int strikeCount = reader.ReadInt(1);

            // A strike count of 0 or less still fires once. Three strikes start at 0, 0.015 and
            // 0.03 seconds.
            var multiplier = Mathf.Max(1, strikeCount);
            for (int i = 0; i < multiplier; i++)
            {
                InteractiveMod.inst.StartCoroutine(DelayedStrike(0.015f * i, targetPlayer, minRange, maxRange));
            }
            return true;
        }

        private IEnumerator DelayedStrike(float waitInSec, PlayerInfo targetPlayer, float minRange, float maxRange)
        {
            yield return new WaitForSeconds(waitInSec);

            var laserPos = UnityMathUtils.FindRandomSpawnPointNearPosition(targetPlayer.transform.position, minRange, maxRange);

            var laserInfo = new ItemUseId(GameUtils.GetPlayerGUID(targetPlayer), GetNextLaserIndex(), ItemType.OrbitalLaser);
            OrbitalLaserManager.ServerActivateLaser(null, laserPos, targetPlayer.Inventory, laserInfo);
        }

        public static int GetNextLaserIndex()
        {
            return laserUseIndex++;
        }
    }
}
