/*
 * Spawns the game's explosion effect prefab at a chosen point and sets its force, size and damage.
 * The point can be in front of a player, at the object the player is holding, or at the valuable
 * nearest the player. The prefab is loaded on first use and reloaded only when the static field is
 * null.
 */
using HarmonyLib;
using ModHelper;
using UnityEngine;

namespace REPO_standalone.Services
{
	public static class ExplodeManager
	{
		private static GameObject explodePrefab;

		private static void CheckPrefab()
		{
			if (explodePrefab == null)
				explodePrefab = Resources.Load<GameObject>("Effects/Part Prefab Explosion");
		}

		private static void InternalExplode(Vector3 pos, float expSize, int expDamage, float forceMult)
		{
			CheckPrefab();
			var instanceExplodePrefab = Object.Instantiate(explodePrefab, pos, Quaternion.identity);
			var comp = instanceExplodePrefab.GetComponent<ParticlePrefabExplosion>();
			comp.forceMultiplier = forceMult;

			// Size and damage are written through Traverse by field name after Instantiate, so
			// they depend on ParticlePrefabExplosion keeping those field names.
			var trav = Traverse.Create(comp);
			trav.Field<float>("explosionSize").Value = expSize;
			trav.Field<int>("explosionDamage").Value = expDamage;
		}

		public static void CreateExplodeNearPlayer(PlayerAvatar player, float offset, float expSize, int expDamage, float forceMult)
		{
			var pos = GameUtils.GetPlayerForward(player.transform, offset);
			InternalExplode(pos, expSize, expDamage, forceMult);
		}

		public static GameObject ExplodeGrabItem(PlayerAvatar player, float expSize, int expDamage, float forceMult)
		{
			var grabber = player.physGrabber;
			// Returns null without exploding when nothing is grabbed; otherwise returns the held
			// object's GameObject.
			if (!grabber.grabbed) {
				Utils.logger.LogInfo("ExplodeGrabItem no item in hands");
				return null;
			}

			var item = grabber.grabbedObjectTransform;
			InternalExplode(item.position, expSize, expDamage, forceMult);

			return item.gameObject;
		}

		public static ValuableObject ExplodeClosestItem(PlayerAvatar player, float expSize, int expDamage, float forceMult)
		{
			var item = GameUtils.GetClosestValuableObject(player.transform.position, null, true);
			if (item == null) {
				Utils.logger.LogInfo("ExplodeGrabItem no item found");
				return null;
			}

			InternalExplode(item.transform.position, expSize, expDamage, forceMult);

			return item;
		}
	}
}
