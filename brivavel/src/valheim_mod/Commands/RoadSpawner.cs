/*
 * Console command that lays "paved_road" pieces one unit in front of a player for a given time,
 * either locally or for all players. The all-players path sends a routed RPC carrying the
 * duration. SpawnRoad places one piece immediately and then appends a periodic task under the
 * command id that places another every 0.4 s.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands {
    public class RoadSpawner : IConsoleCommand {
        const string constID = "spawn_road";

        public string Id => constID;

        public bool Execute(IEnumerable<string> args) {
            // The value is a duration in milliseconds, with a default of 10000.
            var secToSpawn = CommandsArgsReader.ReadInt(args?.GetEnumerator(), 10000);
            if (InteractiveMod.Settings.isAllPlayers) {
                ZPackage package = new ZPackage();
                package.Write(secToSpawn);
                ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_RoadSpawner", package);
            } else {
                SpawnRoad(GameProxy.CurrentPlayer, secToSpawn);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) {
            return CommandsValidator.IsValidInt(args?.GetEnumerator(), 0, 500000, false);
        }

        /// <summary>
        /// A null prefab is logged and skipped. Otherwise the piece goes one unit ahead, at the
        /// player position plus the normalised forward direction.
        /// </summary>
        public static void SpawnRoadOnce(Player p, GameObject roadPrefab) {
            if (roadPrefab == null) {
                LoggerFactory.Logger.Log("can't find roadPrefab");
                return;
            }
            var pos = p.transform.position + p.transform.forward.normalized;
            CustomSpawner.SpawnSingleObject(roadPrefab, pos);
        }
        /// <summary>
        /// The prefab is looked up once and captured by the periodic closure. The trigger count is
        /// the duration divided by 400 and truncated: the default 10000 ms gives 25 more pieces
        /// after the first, and anything under 400 ms gives only the immediate one.
        /// </summary>
        public static void SpawnRoad(Player p, int timer) {
            var roadPrefab = ZNetScene.instance.GetPrefab("paved_road");
            SpawnRoadOnce(p, roadPrefab);
            GameProxy.ScheduleManager.AppendPeriodicTask(new PeriodicTaskData {
                id = constID,
                triggerTimes = (int)(timer / 400f),
                periodInSec = 0.4f,
                periodicAction = () => {
                    SpawnRoadOnce(p, roadPrefab);
                },
                isInfiniteRepeates = false,
            });
        }
    }
}
