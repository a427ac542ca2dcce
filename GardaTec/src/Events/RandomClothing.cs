/*
 * Console command that re-rolls the player character's outfit at random. Execute ignores its
 * arguments and calls ActivateRandomClothing. That method clears damage and the head component and
 * plays a particle effect on the player. It then asks the game for random component variations
 * until the torso and leg drawables avoid per-model exclusion lists. Finally it zeroes several
 * components and logs the drawable and texture index of components 0 to 11.
 */
using EventsIO;
using GTA;
using GTA.Math;
using GTA.Native;
using ModHelper;
using ModHelper.Interfaces;
using GardaTec.Services;
using System;
using System.Linq;
using System.Collections.Generic;
using GardaTec.Tools;
using GTA.UI;
using Control = GTA.Control;

namespace GardaTec.Events
{
    internal class RandomClothing : IConsoleCommand
    {
        public string Id => "random_clothing";

        /// <summary>
        /// Torso drawable indices (component 3) that force a re-roll, keyed by player model. A
        /// model missing from the map never triggers a torso re-roll.
        /// </summary>
        private readonly Dictionary<PedHash, int[]> ignoreTorseDraw = new Dictionary<PedHash, int[]> {
            { PedHash.Michael, new[] { 8, 9, 23 } },
            { PedHash.Franklin, new[] { 2, 18, 21, 22, 23, 24, 25, 27} },
            { PedHash.Trevor, new[] { 5, 7 } },
        };

        /// <summary>
        /// Leg drawable indices (component 4) that force a re-roll. Trevor's empty array means no
        /// leg index is rejected for that model.
        /// </summary>
        private readonly Dictionary<PedHash, int[]> ignoreLegDraw = new Dictionary<PedHash, int[]> {
            { PedHash.Michael, new[] { 8, 24 } },
            { PedHash.Franklin, new[] { 4, 9, 12, 17 } },
            { PedHash.Trevor, new int[] {} },
        };

        /// <summary>
        /// Sets the given component on the player to drawable 0 and texture 0 with the given
        /// palette, casting the enum to the native component id.
        /// </summary>
        private void ClearVariation(HelperEntities.PedComponents compId, int color = 0)
        {
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION,
                Game.Player.Character.Handle,
                (int)compId,
                0,
                0,
                color
                );
        }

        public bool Execute(IEnumerable<string> args)
        {
            ActivateRandomClothing();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void ActivateRandomClothing()
        {
            var player = Game.Player.Character;
            var handle = player.Handle;

            player.ClearBloodDamage();
            player.ClearVisibleDamage();
            ClearVariation(HelperEntities.PedComponents.Head);

            HelperFX.CreatePTFX("scr_oddjobtraffickingair", "scr_ojdg4_water_exp", player, Vector3.Zero, Vector3.Zero, 1f);

            // Each pass rolls a fresh random outfit. A continue jumps to the while(true) check, so
            // a new roll follows; for example, Franklin rolling torso 18 triggers another pass.
            // Only break ends the loop.
            do
            {
                Function.Call(Hash.SET_PED_RANDOM_COMPONENT_VARIATION, handle, false);
                var drawableTorso = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, handle, 3);
                var drawableLeg = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, handle, 4);

                // The model hash is cast to PedHash so it can be used as the key into both
                // exclusion maps.
                var pedHash = (PedHash)Game.Player.Character.Model.Hash;

                if (ignoreTorseDraw.ContainsKey(pedHash) && ignoreTorseDraw[pedHash].Contains(drawableTorso))
                {
                    continue;
                }

                if (ignoreLegDraw.ContainsKey(pedHash) && ignoreLegDraw[pedHash].Contains(drawableLeg))
                {
                    continue;
                }

                break;
            }
            while (true);

            // These resets run after the loop, so the components end at drawable 0 whatever the
            // random roll picked for them.
            ClearVariation(HelperEntities.PedComponents.Special1);
            ClearVariation(HelperEntities.PedComponents.Special2);
            ClearVariation(HelperEntities.PedComponents.Special3);

            ClearVariation(HelperEntities.PedComponents.Torso2);

            ClearVariation(HelperEntities.PedComponents.Textures);

            // Reads drawable and texture for components 0 through 11 and only logs them; the ped
            // is not changed here.
            for (var i = 0; i < 12; i++)
            {
                var drawableIndex = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, handle, i);
                var texuteIndex = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, handle, i);
                ServiceProvider.inst.logger.LogInfo($"{i}: drawId {drawableIndex}, texId {texuteIndex}");
            }
        }
    }
}
