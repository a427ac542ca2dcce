/*
 * Replaces the game's shark respawn on decay with a Harmony prefix. The prefix either spawns a
 * default shark, removes a custom one, or lets the original method run. It reads
 * SpawnUnit.SharkList to tell whether custom sharks exist, and uses Network_Host_Entities for the
 * shark count and for spawning. A static frame marker keeps the count-repair path from starting
 * more than one default shark per frame.
 */
using Color = UnityEngine.Color;
using Time = UnityEngine.Time;
using Component = UnityEngine.Component;
using Vector3 = UnityEngine.Vector3;
using GameObject = UnityEngine.GameObject;
using WaitForEndOfFrame = UnityEngine.WaitForEndOfFrame;
using Object = UnityEngine.Object;
using Input = UnityEngine.Input;
using KeyCode = UnityEngine.KeyCode;
using MonoBehaviour = UnityEngine.MonoBehaviour;
using JsonUtility = UnityEngine.JsonUtility;
using HarmonyLib;

using ModHelper.Interfaces;

namespace brivavel.Patch {
    [HarmonyPatch(typeof(AI_State_Decay_Shark), "CheckToSpawnOnDecay")]
    public class DecaySharkPatcher {
        private static int lastFrameCount = -1;

        /// <summary>
        /// Has a side effect: the first call in a frame records that frame and returns false, and
        /// later calls in the same frame return true.
        /// </summary>
        private static bool IsSharkCreatedThisFrame() {
            if(DecaySharkPatcher.lastFrameCount == Time.frameCount) {
                return true;
            }
            DecaySharkPatcher.lastFrameCount = Time.frameCount;
            return false;
        }

        private static void CreateDefautShark(AI_State_Decay_Shark ai) {
            Network_Host_Entities networkinstance = ComponentManager<Network_Host_Entities>.Value;
            // Starts CreateShark as a coroutine on the host entities component, passing the decay
            // state's respawn time, a zero position and the Decay_Shark behaviour type.
            networkinstance.StartCoroutine(networkinstance.CreateShark(ai.decayRespawnTime, Vector3.zero, AI_NetworkBehaviourType.Decay_Shark));
        }

        /// <summary>
        /// Returning false skips the original CheckToSpawnOnDecay. True is returned only when no
        /// custom sharks are listed and either SharkCount is 1 or a default shark was already
        /// started this frame.
        /// </summary>
        public static bool Prefix(ref AI_State_Decay_Shark __instance) {
            if(Command.SpawnUnit.SharkList.Count == 0) {
                Network_Host_Entities networkinstance = ComponentManager<Network_Host_Entities>.Value;
                brivavel.Helper.LoggerFactory.Logger.Log($"decay custom shark check ({networkinstance.SharkCount})");
                if(networkinstance.SharkCount != 1) {
                    // A count of 0 or less is raised to 1 before spawning, so 0 becomes 1 and a
                    // default shark is started. A count of 2 is left as it is and also spawns one.
                    if(networkinstance.SharkCount <= 0) {
                        networkinstance.SharkCount = 1;
                        brivavel.Helper.LoggerFactory.Logger.Log("fix shark count");
                    }
                    if(!DecaySharkPatcher.IsSharkCreatedThisFrame()) {
                        brivavel.Helper.LoggerFactory.Logger.Log("fix default shark");
                        DecaySharkPatcher.CreateDefautShark(__instance);
                        return false;
                    }
                }
                return true;
            }
            brivavel.Helper.LoggerFactory.Logger.Log("decay custom shark check");

            GameObject obj = ((Component)((AI_State)__instance).stateMachine).gameObject;
            AI_NetworkBehaviour netBehaviour = obj.GetComponent<AI_NetworkBehaviour>();
            if(netBehaviour == null) {
                brivavel.Helper.LoggerFactory.Logger.LogDebugInfo("AI_NetworkBehaviour is not found");
                DecaySharkPatcher.CreateDefautShark(__instance);
                return false;
            }
            // A custom shark is only destroyed; no replacement is spawned, and errors are logged,
            // not rethrown.
            if(Command.SpawnUnit.IsCustomSharkAI(netBehaviour)) {
                try {
                    brivavel.Helper.LoggerFactory.Logger.Log($"custom shark is found");
                    if(netBehaviour != null) {
                        Command.SpawnUnit.DestroyCustomSharkAI(netBehaviour);
                        brivavel.Helper.LoggerFactory.Logger.Log($"decay custom shark {netBehaviour.ObjectIndex} {netBehaviour.networkEntity.ObjectIndex} ends");
                    }
                    else {
                        Object.DestroyImmediate(obj);
                    }
                }
                catch(System.Exception ex) {
                    brivavel.Helper.LoggerFactory.Logger.Log($"decay custom shark error: {ex}");
                }
                return false;
            }

            brivavel.Helper.LoggerFactory.Logger.Log($"decay default shark is found");
            DecaySharkPatcher.CreateDefautShark(__instance);
            return false;
        }
    }
}
