/*
 * Lets mod code force keyboard state. ChaosInputManager holds per-key block and hold flags, and
 * Harmony prefixes on InputManager.KeyDown and KeyHold read them before the game's own logic runs.
 * A blocked key reports false from both methods, and a held key reports true from KeyHold only;
 * blocking wins over holding. A postfix multiplies the value returned by GetMouseX by a shared
 * coefficient.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace REPO_standalone.Patchers
{
	public static class ChaosInputManager
	{
		/// <summary>
		/// A missing key and a key set to false both read as not blocked, so UnblockKey and
		/// UnblockAll give the same answer for that key.
		/// </summary>
		private static readonly Dictionary<InputKey, bool> blockedKeys = new();
		private static readonly Dictionary<InputKey, bool> holdKeys = new();
		public static float mouseSpeedCoeffX = 1.0f;
		public static float mouseSpeedCoeffY = 1.0f;

		public static void BlockKey(InputKey key)
		{
			blockedKeys[key] = true;
		}

		public static void UnblockKey(InputKey key)
		{
			blockedKeys[key] = false;
		}

		public static void UnblockAll()
		{
			blockedKeys.Clear();
		}

		public static bool IsKeyBlocked(InputKey key)
		{
			if (blockedKeys.TryGetValue(key, out var val)) {
				return val;
			}

			return false;
		}

		public static void HoldKey(InputKey key)
		{
			holdKeys[key] = true;
		}

		public static void UnholdKey(InputKey key)
		{
			holdKeys[key] = false;
		}

		public static void UnholdAll()
		{
			holdKeys.Clear();
		}

		public static bool IsKeyHold(InputKey key)
		{
			if (holdKeys.TryGetValue(key, out var val)) {
				return val;
			}

			return false;
		}
	}

	[HarmonyPatch(typeof(InputManager), nameof(InputManager.KeyDown))]
	public class InputManager_KeyDownPatcher
	{
		private static bool Prefix(ref bool __result, InputKey key)
		{
			if (ChaosInputManager.IsKeyBlocked(key)) {
				__result = false;
				return false;
			}

			return true;
		}
	}

	[HarmonyPatch(typeof(InputManager), nameof(InputManager.KeyHold))]
	public class InputManager_KeyHoldPatcher
	{
		public static bool Prefix(ref bool __result, InputKey key)
		{
			if (ChaosInputManager.IsKeyBlocked(key)) {
				__result = false;
				return false;
			}

			if (ChaosInputManager.IsKeyHold(key)) {
				__result = true;
				return false;
			}

			return true;
		}
	}

	[HarmonyPatch(typeof(InputManager), nameof(InputManager.GetMouseX))]
	public class InputManager_MouseX_Patcher
	{
		public static void Postfix(ref float __result)
		{
			__result *= ChaosInputManager.mouseSpeedCoeffX;
		}
	}
}
