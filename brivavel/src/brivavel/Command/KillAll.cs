/*
 * Console command kill_all that handles the argument 'shark', which is also the fallback. It finds
 * every live shark AI in the scene and deals each one a very large damage amount through the
 * network host. Any other argument does nothing, but the command still reports success.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace brivavel.Command
{
    class KillAll : IConsoleCommand
    {
        public string Id => "kill_all";

        public bool Execute(IEnumerable<string> args)
        {
            var argEnu = args?.GetEnumerator();
            var type = CommandArgsReaderFactory.Reader.ReadString(argEnu, "shark");
            if (type == "shark")
            {
                KillAllSharks();
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void KillAllSharks()
        {
            var entities = ComponentManager<Network_Host_Entities>.Value;
            LoggerFactory.Logger.Log($"current kill shark count {entities.SharkCount}");

            // Keeps only shark behaviours whose entity is not dead. ToList takes a snapshot, so
            // the set being looped over does not change as sharks die.
            var sharkList = UnityEngine.Object.FindObjectsOfType<AI_NetworkBehaviour>().Where(item => item is AI_NetworkBehavior_Shark && item.networkEntity.IsDead == false).Select(item => item as AI_NetworkBehavior_Shark).ToList();
            if (sharkList.Count == 0)
            {
                // The log line also shows the host's own shark count, for comparison with the
                // empty search result.
                LoggerFactory.Logger.Log($"found 0 valid sharks, in-game shark count {entities.SharkCount}");
                return;
            }

            var networkHost = ComponentManager<Network_Host>.Value;
            foreach (var item in sharkList)
            {
                // Each shark has its own try block, so an exception on one is logged and the
                // remaining sharks are still damaged.
                try
                {
                    // The dead state is checked again because the list was built before any damage
                    // was dealt.
                    if (item != null && item is not null && item.networkEntity.IsDead == false)
                    {
                        LoggerFactory.Logger.Log($"find {item.behaviourType} {item.ObjectIndex} {item.networkEntity.ObjectIndex}");
                        // Invulnerability is cleared before the damage call, which deals 999999
                        // damage attributed to EntityType.Player.
                        item.networkEntity.IsInvurnerable = false;
                        networkHost.DamageEntity(item.networkEntity, item.networkEntity.transform, 999999f, Vector3.zero, Vector3.up, EntityType.Player);
                    }
                }
                catch (Exception ex)
                {
                    LoggerFactory.Logger.Log($"KillAllSharks error: {ex}");
                }
            }
        }
    }
}
