/*
 * Harmony postfix on Character.Awake that adds a ChaosModNetwork component to every character that
 * lacks one, so each character's PhotonView can receive its RPCs.
 */
using HarmonyLib;
using peak_standalone.Services;
using UnityEngine;

namespace peak_standalone.Patchers
{
    [HarmonyPatch(typeof(Character), "Awake")]
    public class CharacterPatcher
    {
        public static void Postfix(Character __instance)
        {
            if (__instance.GetComponent<ChaosModNetwork>() == null)
            {
                __instance.gameObject.AddComponent<ChaosModNetwork>();
            }
        }
    }
}
