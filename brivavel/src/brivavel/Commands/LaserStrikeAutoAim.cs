/*
 * Fires a single orbital laser at a player's current position on the host. It passes the player's
 * hittable as the first argument, where LaserStrike passes null. Non-hosts return true without
 * acting, a null target means the local player, and the use index comes from LaserStrike's shared
 * counter.
 */
using brivavel.Commands.Interfaces;
using ModHelper;
using System.Collections.Generic;
using brivavel.Services;

namespace brivavel.Commands
{
    internal class LaserStrikeAutoAim : IInternalStandaloneCommand, IHostNetworkCommand
    {
        public string Id => "laser_strike_auto_aim";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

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
            var laserInfo = new ItemUseId(GameUtils.GetPlayerGUID(targetPlayer), LaserStrike.GetNextLaserIndex(), ItemType.OrbitalLaser);
            OrbitalLaserManager.ServerActivateLaser(
                targetPlayer.AsHittable,
                targetPlayer.transform.position,
                targetPlayer.Inventory, 
                laserInfo);
            return true;
        }
    }
}
