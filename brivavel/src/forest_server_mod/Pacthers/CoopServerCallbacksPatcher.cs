/*
 * Harmony patches on the server callbacks. A prefix on the chat-event handler intercepts messages
 * starting with CmdPrefix, passes them to OnCommandTriggered and skips the original handler for
 * them. A postfix on the tree-damage event overwrites the tree's networked cut state, but only
 * while IsEnableQuickCut is set.
 */
using System;
using forest_mod.Helpers;
using HarmonyLib;
using UnityEngine;

namespace forest_server_mod.Pacthers
{
    [HarmonyPatch]
    internal class CoopServerCallbacksPatcher
    {
        public static string CmdPrefix { get; set; } = "bft_cmd";
        public static Action<string> OnCommandTriggered;
        public static bool IsEnableQuickCut { get; set; }

        [HarmonyPatch(typeof(CoopServerCallbacks), "OnEvent", typeof(ChatEvent))]
        [HarmonyPrefix]
        private static bool Prefix(CoopServerCallbacks __instance, ChatEvent evnt)
        {
            var hookEvent = false;
            var msg = evnt?.Message;
            try
            {
                LoggerFactory.Logger.Log("Hook message got: " + msg);
                if (msg != null)
                {
                    if (msg.StartsWith(CmdPrefix))
                    {
                        hookEvent = true;
                        OnCommandTriggered?.Invoke(msg);
                    }
                }
            }
            catch { }
            // Returning false skips the original OnEvent; other messages run it as usual, and a
            // hooked message whose handler throws is still suppressed.
            return !hookEvent;
        }

        private static void Test(GameObject gameObject)
        {
            foreach (var o in gameObject.GetComponentsInChildren<Component>())
            {
                LoggerFactory.Logger.Log(o.name);
            }
        }

        [HarmonyPatch(typeof(CoopServerCallbacks), "OnEvent", typeof(DamageTree))]
        [HarmonyPostfix]
        private static void Postfix(CoopServerCallbacks __instance, DamageTree evnt)
        {
            if (!IsEnableQuickCut)
            {
                return;
            }
            // Uses the entity's implicit bool conversion; a null event or a missing or destroyed
            // TreeEntity skips the change.
            if (evnt?.TreeEntity)
            {
                try
                {
                    // Every value is written straight into the entity state; any failure is
                    // silently ignored.
                    var state = evnt.TreeEntity.GetState<ITreeCutState>();
                    state.Damage = 16f;
                    state.Chunk1 += 2f * 1000f;
                    state.Chunk2 += 2f * 1000f;
                    state.Chunk3 += 2f * 1000f;
                    state.Chunk4 += 2f * 1000f;
                    state.State = 2;
                }
                catch { }
            }
        }
    }
}
