/*
 * Test command that spawns a named, scene-validated prefab one unit above each player in
 * GameProxy.TargetPlayers. If the prefab has an IProjectile component, it is set up with that
 * player as owner.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands {
    public class ProjectileSpawner : IConsoleCommand {
        const string constID = "test_spawn_projectile";

        public string Id => constID;

        public bool Execute(IEnumerable<string> args) {
            var name = CommandsArgsReader.ReadString(args?.GetEnumerator(), "");
            TestSpawnProjectile(name);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) {
            bool isPrefabExists(string name) => ZNetScene.instance != null && ZNetScene.instance.GetPrefab(name);
            return CommandsValidator.IsValidString(args?.GetEnumerator(), isPrefabExists, false);
        }

        /// <summary>
        /// Unlike the other spawners, this ignores the all-players setting and sends no RPC. The
        /// set of players comes only from GameProxy.TargetPlayers.
        /// </summary>
        public static void TestSpawnProjectile(string name) {
            foreach (Player player in GameProxy.TargetPlayers) {
                var offset = new Vector3(0f, 1f, 0f);
                var proj_go = GameProxy.SpawnProjectile(player.transform.position + offset, name);
                var iproj = proj_go.GetComponent<IProjectile>();
                if (iproj != null) {
                    iproj.Setup(player, Vector3.one, 0.5f, null, null, null);
                }
            }
        }
    }
}
