/*
 * Spawns landmines at random points around a player: the local player when the host runs
 * mines_surround, or any target player when the host's network layer calls ExecuteHostAction. Each
 * point is picked in a ring around the player's position. Downward raycasts then drop it onto
 * terrain or groundable surfaces, and the server-side landmine call spawns it with a new item use
 * id. A white ring effect plays at each mine, and one plant sound plays for the target player
 * after the loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using ModHelper;
using ModHelperUnity.Utilities;

namespace brivavel.Commands
{
    class MinesSurround : Interfaces.IInternalStandaloneCommand, ModHelper.Interfaces.IConsoleCommand, Interfaces.IHostNetworkCommand
    {
        /// <summary>
        /// Static counter for mine use ids, starting at 15000 and raised by one per mine across all
        /// calls, so successive mines for the same player get different ids.
        /// </summary>
        private static int minesUseIndex = 15000;

        public string Id => "mines_surround";

        public bool Execute(IEnumerable<string> args)
        {
            // On a client the command does nothing but still returns true; only the host spawns
            // mines.
            if(!GameUtils.IsHost())
            {
                return true;
            }
            
            return ExecuteHostAction(args, GameUtils.GetCurrentPlayer());
        }

        public bool ExecuteHostAction(IEnumerable<string> args, PlayerInfo targetPlayer)
        {
            // A null target falls back to the local player.
            targetPlayer = targetPlayer ?? GameUtils.GetCurrentPlayer();
            CommandArgsReader reader = Services.ArgsReaderFactory.NewReader(args);

            // Arguments are read in order: minimum radius (default 0), maximum radius (default 10)
            // and mine count (default 10). Radii are clamped to at least 0 and the count to at
            // least 1, so "2 -5 0" gives radii 2 and 0 and one mine.
            var minRadius = Mathf.Max(0, reader.ReadInt(0));
            var maxRadius = Mathf.Max(0, reader.ReadInt(10));
            var minesCount = Mathf.Max(1, reader.ReadInt(10));

            Vector3 sourcePos = targetPlayer.Movement.Position;
            var playerId = GameUtils.GetPlayerGUID(targetPlayer);
            PlayerInventory inventor = targetPlayer.Inventory;


            for (int i = 0; i < minesCount; ++i)
            {
                try
                {
                    Vector3 targetPoint = UnityMathUtils.FindRandomSpawnPointNearPosition(sourcePos, minRadius, maxRadius);

                    int layerMask = GameManager.LayerSettings.TerrainMask | GameManager.LayerSettings.PlayerGroundableMask;
                    // The first ray starts 2 units above the point and reaches 50 down. On a miss,
                    // a second ray starts 25 above and reaches 100. If both miss, the unadjusted
                    // random point is used.
                    if(Physics.Raycast(targetPoint +  Vector3.up * 2f, Vector3.down, out RaycastHit hitInfo, 50f, layerMask))
                    {
                        targetPoint = ValidateHitObject(hitInfo);
                    }
                    else
                    {
                        if(Physics.Raycast(targetPoint + Vector3.up * 25f, Vector3.down, out RaycastHit hitInfo2, 100f, layerMask))
                        {
                            targetPoint = ValidateHitObject(hitInfo2);
                        }
                    }

                    // The use id carries the target player's GUID and the next counter value.
                    ItemUseId newUseId = new ItemUseId(playerId, minesUseIndex++, ItemType.Landmine, false);
                    CourseManager.ServerSpawnLandmine(
                        targetPoint,
                        Quaternion.identity,
                        Vector3.zero,
                        Vector3.zero,
                        LandmineArmType.StandardLandmineRearm,
                        newUseId,
                        inventor);
                    // Chooses the server or client effect call by whether the target's inventory
                    // object is on the server.
                    if (inventor.isServer)
                    {
                        VfxManager.ServerPlayPooledVfxForAllClients(VfxType.LandmineRemoteExplodeRingWhite, targetPoint, Quaternion.identity, default, 0u, false, 0f, null);
                    }
                    else
                    {
                        VfxManager.ClientPlayPooledVfxForAllClients(VfxType.LandmineRemoteExplodeRingWhite, targetPoint, Quaternion.identity, default, 0u, false, 0f);
                    }
                }
                catch(Exception ex)
                {
                    // A failure for one mine is logged and the loop moves on, so the remaining
                    // mines still spawn.
                    Utils.logger.LogError($"spawn mine error: {ex}");
                }
            }

            // Played once for the whole batch, not once per mine.
            targetPlayer.PlayerAudio.PlayLandminePlantForAllClients(true);

            return true;
        }

        /// <summary>
        /// Returns the hit point. When the ray struck a golf cart, its passengers or a player, the
        /// height is replaced by that object's transform height rather than the height where the
        /// ray touched it.
        /// </summary>
        private Vector3 ValidateHitObject(RaycastHit hit)
        {
            Vector3 point = hit.point;
            int layer = hit.transform.gameObject.layer;
            if (layer == GameManager.LayerSettings.GolfCartLayer || layer == GameManager.LayerSettings.GolfCartPassengersLayer || layer == GameManager.LayerSettings.PlayerLayer)
            {
                point.y = hit.transform.position.y;
            }

            return point;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
