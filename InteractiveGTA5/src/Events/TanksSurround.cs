/*
 * Spawns four Rhino tanks around the player, 5 units away in front, behind, left and right, after
 * loading the model and freeing vehicle slots if needed. Each spawned tank is door-locked, given
 * an empty plate, added to despawn tracking and stored in the static tanksListRemove.
 */
using System.Collections.Generic;
using GTA;
using GTA.Math;

namespace InteractiveGTA5.Events
{
    public class TanksSurround : IStoryModeConsoleCommand
    {

        public string Id => "tanks_surround";
        /// <summary>
        /// The list is static and public, so it accumulates tanks across executions and is shared
        /// with any code that reads it.
        /// </summary>
        public static List<Entity> tanksListRemove = new List<Entity>();

        public bool Execute(IEnumerable<string> args)
        {
            var player = Game.Player.Character;
            const VehicleHash tank = VehicleHash.Rhino;

            var tankModel = new Model(tank);
            // Waits up to 2000 ms for the model; if it fails to load, nothing is spawned and the
            // command returns false.
            if (!tankModel.Request(2000))
            {
                Tools.Log("error, can't load tank model");
                return false;
            }

            var h = player.Heading;
            var f = player.ForwardVector.Normalized;
            // When the spawn check fails, 20 vehicles are removed first to make room.
            if (!Tools.IsCanSpawnVeh())
            {
                Tools.ForceRemoveVehiclesByCount(20);
            }
            // The front and back tanks face sideways, at heading h + 90.
            var veh = Spawn(tankModel, player.Position + 5f * f, h + 90f);
            InitTank(veh);
            veh = Spawn(tankModel, player.Position - 5f * f, h + 90f);
            InitTank(veh);
            // Rotates the forward vector 90 degrees in the ground plane: (x, y) becomes (-y, x),
            // so (0, 1) turns into (-1, 0). This places the next two tanks at the player's sides.
            var tmp = f.X;
            f.X = -f.Y;
            f.Y = tmp;
            veh = Spawn(tankModel, player.Position + 5f * f, h);
            InitTank(veh);
            veh = Spawn(tankModel, player.Position - 5f * f, h + 180f);
            InitTank(veh);

            tankModel.MarkAsNoLongerNeeded();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void InitTank(Vehicle veh)
        {
            if (veh != null)
            {
                HelperVehicles.LockDoors(veh);
                Tools.AddVehToLongDespawnTrackList(veh);
                HelperVehicles.SetNumberPlate(veh, "");
                tanksListRemove.Add(veh);
            }
            else
            {
                Tools.Log("error, can't spawn tank surround");
            }
        }

        private Vehicle Spawn(Model model, Vector3 position, float heading)
        {
            var veh = World.CreateVehicle(model, position, heading);
            // One retry follows after removing 10 vehicles. If the retry also fails, the result is
            // still returned, and InitTank logs when it is null.
            if (!Tools.IsValidSpawnedEntity(veh))
            {
                Tools.ForceRemoveVehiclesByCount(10);
                veh = World.CreateVehicle(model, position, heading);
            }
            Tools.AddVehToDespawnTrackList(veh);

            return veh;
        }
    }
}
