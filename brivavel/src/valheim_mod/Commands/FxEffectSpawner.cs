/*
 * Console command that spawns a named prefab as an effect one unit above a player, either locally
 * or by sending the name in a ZPackage through a routed RPC. Validation accepts only a single
 * string that resolves to a prefab in the loaded ZNetScene. The static helpers spawn through
 * GameProxy.SpawnProjectile. If the spawned object has an IProjectile component, they call Setup
 * on it, and they log failures instead of letting them propagate.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands {
    public class FxEffectSpawner : IConsoleCommand {
        public string Id => "spawn_fx";

        public bool Execute(IEnumerable<string> args) {
            var name = CommandsArgsReader.ReadString(args?.GetEnumerator(), "");
            if (InteractiveMod.Settings.isAllPlayers) {
                ZPackage package = new ZPackage();
                package.Write(name);
                ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_FxEffectSpawner", package);
            } else {
                SpawnFX(GameProxy.CurrentPlayer, name);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) {
            // Returns false when no scene is loaded, so validation fails instead of throwing. The
            // GetPrefab result becomes a bool through Unity's object truth check.
            bool isPrefabExists(string s) => ZNetScene.instance != null && ZNetScene.instance.GetPrefab(s);
            return CommandsValidator.IsValidString(args?.GetEnumerator(), isPrefabExists, false);
        }

        /// <summary>
        /// The spawned object is set up with the character as owner and 0.5 as the velocity
        /// argument. Prefabs without IProjectile are left as spawned.
        /// </summary>
        public static void SpawnFXAtCharacter(Character ch, string nameFX, Vector3 offset) {
            try {
                var prefabFX = GameProxy.SpawnProjectile(ch.transform.position + offset, nameFX);
                var iproj = prefabFX.GetComponent<IProjectile>();
                if (iproj != null) {
                    iproj.Setup(ch, Vector3.one, 0.5f, null, null, null);
                }
            } catch (Exception ex) {
                LoggerFactory.Logger.Log($"SpawnFXAtCharacter error: {ex}");
            }
        }

        /// <summary>
        /// Same spawn as SpawnFXAtCharacter, but Setup gets a null owner and 0.2 instead of 0.5.
        /// </summary>
        public static void SpawnDamageFXAtCharacter(Character ch, string nameFX, Vector3 offset) {
            try {
                var iproj = GameProxy.SpawnProjectile(ch.transform.position + offset, nameFX).GetComponent<IProjectile>();
                if (iproj != null) {
                    iproj.Setup(null, Vector3.one, 0.2f, null, null, null);
                }
            } catch (Exception ex) {
                LoggerFactory.Logger.Log($"SpawnDamageFXAtCharacter error: {ex}");
            }
        }

        public static void SpawnFX(Player p, string name) {
            // The (0, 1, 0) offset lifts the effect one unit above the player's position.
            SpawnFXAtCharacter(p, name, new Vector3(0f, 1f, 0f));
        }
    }
}
