/*
 * After each PlayerAvatar Awake, attaches a ChaosModNetwork component to the avatar's object
 * unless it already has one.
 */
using HarmonyLib;
using REPO_standalone.Services;

namespace REPO_standalone.Patchers
{
	[HarmonyPatch(typeof(PlayerAvatar), "Awake")]
	public class PlayerAvatarPatcher
	{
		public static void Postfix(PlayerAvatar __instance)
		{
			if (__instance.GetComponent<ChaosModNetwork>() == null) {
				__instance.gameObject.AddComponent<ChaosModNetwork>();
			}
		}
	}

}
