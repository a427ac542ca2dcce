/*
 * Captures the Streamer each time its Update runs and exposes three of its non-public fields by
 * reflection. Other code can then read its transform and read or change its rotation speed and
 * target direction.
 */
using HarmonyLib;
using Steamworks;
using UnityEngine;

namespace brivavel.Patch {
    [HarmonyPatch(typeof(Streamer), "Update")]
    public class WindPatcher {

        private static Streamer gameStreamerInstance;

        /// <summary>
        /// Параметры потока (направление и скорость) считаются от базового (мирового) поворота
        /// </summary>
        public static Transform StreamerTransform {
            get {
                return Traverse.Create(gameStreamerInstance).Field("streamerTransform").GetValue<Transform>();
            }
        }

        public static float RotationSpeed {
            get {
                return Traverse.Create(gameStreamerInstance).Field("rotationSpeed").GetValue<float>();
            }
            set {
                Traverse.Create(gameStreamerInstance).Field("rotationSpeed").SetValue(value);
            }
        }

        /// <summary>
        /// A write reaches only the Streamer that ran Update most recently; if several exist, the
        /// others keep their own values.
        /// </summary>
        public static UnityEngine.Vector3 WorldRotationTargetDir {
            get {
                return Traverse.Create(gameStreamerInstance).Field("worldRotationTargetDir").GetValue<UnityEngine.Vector3>();
            }
            set {
                Traverse.Create(gameStreamerInstance).Field("worldRotationTargetDir").SetValue(value);
            }
        }

        /// <summary>
        /// Returns true so the game's Update still runs after the capture.
        /// </summary>
        public static bool Prefix(ref Streamer __instance) {
            gameStreamerInstance = __instance;
            return true;
        }
    }
}
