/*
 * Throws the player upward by moving them to a random horizontal offset and a height offset above
 * their current position, then restarts input through InputUnlocker if the Enter control is
 * disabled while they are in a vehicle.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class KickToSky : IStoryModeConsoleCommand
    {
        public string Id => "kick_to_sky";

        public bool Execute(IEnumerable<string> args)
        {
            var argEnumerator = args?.GetEnumerator();
            var maxHeight = HelperServices.inst.commandArgsReader.ReadFloat(argEnumerator, 999);

            ActivateKickToSky(maxHeight);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateKickToSky(float maxZ)
        {
            var player = GTA.Game.Player.Character;

            // NextDouble is in [0, 1), so each of x and y lands in (-50, 50] around the current
            // position.
            var x = 50f - Tools.rnd.NextDouble() * 100;
            var y = 50f - Tools.rnd.NextDouble() * 100;

            // The character is detached, unfrozen and stopped first so the position change is not
            // held back by an attachment, a freeze or leftover velocity.
            if (player.IsAttached())
                player.Detach();

            player.IsPositionFrozen = false;
            player.IsCollisionProof = false;
            player.Velocity = GTA.Math.Vector3.Zero;
            // maxZ is added to the current height, 999 by default.
            player.Position += new GTA.Math.Vector3((float)x, (float)y, maxZ);

            //если заблокирован ввод от игрока - пытаемся разблокировать
            if (!GTA.Game.IsControlEnabled(GTA.Control.Enter) && player.IsInVehicle())
            {
                ForceUnlockInput(player);
            }
        }

        private void ForceUnlockInput(GTA.Ped player)
        {
            InputUnlocker.TargetVehicle = player.LastVehicle;
            EventsSharedData.ExecuteEventHook(InputUnlocker.EVENT_ID, null);
        }
    }
}
