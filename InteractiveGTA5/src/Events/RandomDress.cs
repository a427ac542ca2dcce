/*
 * Re-dresses the player character in a random outfit. It first clears blood, visible damage and
 * the head component, then plays a particle effect on the ped. Next it rolls random component
 * variations until the result passes a per-protagonist filter. After that it resets several
 * accessory components and logs the final drawable and texture ids for components 0 to 11.
 */
using GTA;
using GTA.Native;
using GTA.Math;
using System;
using System.Collections.Generic;
using System.Linq;
using ModHelper.Interfaces;

namespace InteractiveGTA5.Events
{
	public class RandomDress: IStoryModeConsoleCommand, ModHelper.Interfaces.IConsoleCommand
	{
		public string Id => "random_dress";
		public bool Execute(IEnumerable<string> args)
		{
			Ped ped = Game.Player.Character;
			int handle = ped.Handle;

			ped.ClearBloodDamage();
			ped.ClearVisibleDamage();
			ClearVariation(HelperPeds.PedComponents.Head);

			// The particle effect is attached to the ped with zero offset and zero rotation at
			// scale 0.8.
			HelperFX.CreatePTFX("scr_oddjobtraffickingair", "scr_ojdg4_water_exp", ped, Vector3.Zero, Vector3.Zero, 0.8f);

			// The model is re-read on every pass. Peds other than Michael, Franklin and Trevor
			// accept the first roll. For the three protagonists, a roll is retried while its torso
			// or legs drawable is on that model's ignore list. For example, Michael with torso
			// drawable 23 rolls again, and Trevor never fails on legs because his legs list is
			// empty.
			while (true)
			{
				Function.Call(Hash.SET_PED_RANDOM_COMPONENT_VARIATION, handle, false);
				PedHash modelHash = (PedHash)Game.Player.Character.Model.Hash;
				if (modelHash != PedHash.Michael && modelHash != PedHash.Franklin && modelHash != PedHash.Trevor)
					break;
				int drawId = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, handle, (int)HelperPeds.PedComponents.Torso);
				if (System.Linq.Enumerable.Contains(ignoreTorseDraw[modelHash], drawId)) continue;
				drawId = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, handle, (int)HelperPeds.PedComponents.Legs);
				if (System.Linq.Enumerable.Contains(ignoreLegDraw[modelHash], drawId)) continue;
				break;
			}

			ClearVariation(HelperPeds.PedComponents.Special1);
			ClearVariation(HelperPeds.PedComponents.Special2);
			ClearVariation(HelperPeds.PedComponents.Special3);
			ClearVariation(HelperPeds.PedComponents.Torso2);
			ClearVariation(HelperPeds.PedComponents.Textures);

			// Twelve component slots, indices 0 to 11, are logged after the accessories have been
			// cleared.
			for (int i = 0; i < 12; i++)
			{
				int drId = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, handle, i);
				int texId = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, handle, i);
				Tools.LogInfo($"{i}: drawId {drId}, texId {texId}");
			}

			return true;
		}

		/// <summary>
		/// Torso drawable ids that cause a re-roll, keyed by protagonist model. Any model missing
		/// from this table must not reach the lookup, which the loop's break before it ensures.
		/// </summary>
		private readonly Dictionary<PedHash, int[]> ignoreTorseDraw = new Dictionary<PedHash, int[]>()
		{
			[PedHash.Michael] = new int[] { 8, 9, 23 },
			[PedHash.Franklin] = new int[] { 2, 18, 21, 22, 23, 24, 25, 27 },
			[PedHash.Trevor] = new int[] { 5, 7 },
		};
		/// <summary>
		/// Legs drawable ids that cause a re-roll, with the same keys as ignoreTorseDraw.
		/// </summary>
		private readonly Dictionary<PedHash, int[]> ignoreLegDraw = new Dictionary<PedHash, int[]>()
		{
			[PedHash.Michael] = new int[] { 8, 24 },
			[PedHash.Franklin] = new int[] { 4, 9, 12, 17 },
			[PedHash.Trevor] = new int[] { },
		};


		/// <summary>
		/// Sets the component to drawable 0 and texture 0, using the given palette value (default
		/// 0), on whichever ped is the player character at call time.
		/// </summary>
		private void ClearVariation(HelperPeds.PedComponents compId, int color = 0)
		{
			int handle = Game.Player.Character.Handle;
			Function.Call(Hash.SET_PED_COMPONENT_VARIATION, handle, (int)compId, 0, 0, color);
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			return true;
		}
	}
}
