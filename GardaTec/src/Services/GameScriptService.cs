/*
 * Empties the world and keeps it controlled while active. MakePlayerStrong makes the player immune
 * to damage and selects unarmed. DisableScripts hides the HUD, turns off random population through
 * native calls, deletes every ped except the player and every vehicle, and sets isActivated.
 * Update must be called every frame; while active, it holds the clock at noon and reapplies
 * per-frame speed multipliers and control blocks. StopDisabling only clears the flag and restores
 * neither the HUD nor the population.
 */
using System.Linq;
using GTA;
using GTA.Native;
using ModHelper.Interfaces;
using GardaTec.Data;

namespace GardaTec.Services
{
    static class GameScriptService
    {
        private static bool isActivated = false;

        public static void MakePlayerStrong()
        {
            var player = GTA.Game.Player.Character;
            player.IsCollisionProof = true;
            player.BlocksAnyDamageButHasReactions = true;
            player.IsBulletProof = true;
            player.IsExplosionProof = true;
            player.IsFireProof = true;
            player.SetConfigFlag((GTA.PedConfigFlagToggles)106, true);
            player.Weapons.Select(WeaponHash.Unarmed);
        }

        public static void DisableScripts()
        {
            isActivated = true;

            GTA.UI.Hud.IsRadarVisible = false;
            GTA.UI.Hud.IsVisible = false;

            Function.Call((Hash)0x3BC861DF703E5097);
            // Blocks scenarios inside the box from (-10000, -10000, -1000) to (10000, 10000,
            // 1000).
            Function.Call(Hash.ADD_SCENARIO_BLOCKING_AREA, -10000f, -10000f, -1000f, 10000f, 10000f, 1000f, 0, 1, 1, 1);

            //  Police
            Function.Call(Hash.SET_CREATE_RANDOM_COPS, false);

            Function.Call(Hash.SET_RANDOM_BOATS, false);
            Function.Call(Hash.SET_RANDOM_TRAINS, false);
            Function.Call(Hash.SET_GARBAGE_TRUCKS, false);
            Function.Call(Hash.DELETE_ALL_TRAINS);

            // Zero budgets stop new ambient peds and vehicles from being created; the loops below
            // remove those that already exist.
            Function.Call(Hash.SET_PED_POPULATION_BUDGET, 0);
            Function.Call(Hash.SET_VEHICLE_POPULATION_BUDGET, 0);
            Function.Call(Hash.SET_ALL_LOW_PRIORITY_VEHICLE_GENERATORS_ACTIVE, false);
            Function.Call(Hash.SET_NUMBER_OF_PARKED_VEHICLES, 0);
            Function.Call(Hash.SET_DISTANT_CARS_ENABLED, false);
            Function.Call(Hash.DISABLE_VEHICLE_DISTANTLIGHTS, true);

            //  Пешеходы
            Ped player = Game.Player.Character;
            foreach (Ped ped in World.GetAllPeds())
            {
                // The comparison skips the player's own character, so only other peds are deleted.
                if (player != ped)
                    ped.Delete();
            }

            foreach (Vehicle veh in World.GetAllVehicles())
            {
                veh.Delete();
            }
        }

        public static void StopDisabling()
        {
            isActivated = false;
        }

        public static void Update(float dt)
        {
            if (!isActivated)
            {
                return;
            }

            // Set on every frame so the clock stays at noon.
            GTA.Chrono.GameClock.TimeOfDay = GTA.Chrono.GameClockTime.FromHms(12, 0, 0);

            Player player = Game.Player;
            if(player != null)
            {
                float speedCoeff = ServiceProvider.inst.settingsService.Settings.PlayerSpeedCoeff;
                // These ThisFrame setters last for one frame only, so Update has to run every
                // frame to keep them in effect.
                player.SetRunSpeedMultThisFrame(speedCoeff);
                player.SetSwimSpeedMultThisFrame(speedCoeff);

                Game.DisableControlThisFrame(GTA.Control.Phone);
                Game.DisableControlThisFrame(GTA.Control.CharacterWheel);
            }
        }
    }
}
