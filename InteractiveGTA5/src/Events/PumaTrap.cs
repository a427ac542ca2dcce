/*
 * Spawns a group of mountain lions through HelperPeds.SpawnPed and keeps them attacking the player
 * character. Execute reads a count, two spawn parameters, an attack flag and a speed.
 * ActivatePumaTrap then spawns the lions, stores them in currentEnemies and measures the model's Y
 * extent. OnUpdate, registered under Id, drops dead or removed lions, pushes low lions on foot
 * forward, reorders every lion to fight, and clears IsActive when none remain. ForceEnd deletes
 * the lions through Tools.SafeRemoveAll.
 */
using GTA;
using GTA.Math;
using System.Collections.Generic;
using System.Linq;
using static InteractiveGTA5.EventsSharedData;

namespace InteractiveGTA5.Events
{
    public class PumaTrap : IStoryModeConsoleCommand, IForceEnd
    {
        public string Id => "puma_trap";
        public bool IsActive { get; private set; }

        /// <summary>
        /// Magnitude of the velocity set on a pushed lion.
        /// </summary>
        private float speedMod;
        /// <summary>
        /// Y extent of the lion model's dimensions, used as the height limit for the push.
        /// </summary>
        private float sizeY;

        private readonly List<Ped> currentEnemies = new List<Ped>();

        public bool Execute(IEnumerable<string> args)
        {
            var argsIter = args?.GetEnumerator();
            var helper = HelperServices.inst.commandArgsReader;
            // Arguments in order with defaults: count 10, min 10, max 15, state 0, speed 6. Min
            // and max are passed unchanged to SpawnPed.
            float count = helper.ReadFloat(argsIter, 10);
            float min = helper.ReadFloat(argsIter, 10);
            float max = helper.ReadFloat(argsIter, 15);
            float state = helper.ReadFloat(argsIter, 0);
            speedMod = helper.ReadFloat(argsIter, 6);

            IsActive = true;
            ActivatePumaTrap(count, min, max, state);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivatePumaTrap(float count, float min, float max, float state)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
            // Count is a float, so a fractional value rounds up. For example, 2.5 runs the loop
            // for i = 0, 1 and 2. Null spawns are not stored.
            for (int i = 0; i < count; i++)
            {
                var ped = HelperPeds.SpawnPed(PedHash.MountainLion, min, max);
                // A nonzero state clears the lion's tasks and makes it attack at once.
                if (state != 0 && ped != null)
                {
                    ped.Task.ClearAllImmediately();
                    ped.Task.FightAgainst(GTA.Game.Player.Character);
                }
                if (ped != null)
                {
                    currentEnemies.Add(ped);
                }
            }
            // Only the model's bounding dimensions are read before it is released.
            var model = new Model(PedHash.MountainLion); // temp model to calculate height
            var dimensions = model.Dimensions;
            Vector3 sizeXYZ = Vector3.Subtract(dimensions.Item2, dimensions.Item1); // dimensions[1] - dimensions[0] :(
            sizeY = sizeXYZ.Y;
            model.MarkAsNoLongerNeeded();

        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }
            var player = GTA.Game.Player.Character;
            // Walking the list backward lets RemoveAt drop entries without skipping the next one.
            for (int i = currentEnemies.Count - 1; i >= 0; i--)
            {
                Ped enemy = currentEnemies[i];
                if (!enemy.Exists() || enemy.IsDead) // if is dead remove from handle
                {
                    currentEnemies.RemoveAt(i);
                    continue;
                }
                // if grounded, but has height more than puma height, try a little bit change velocity
                if (enemy.IsOnFoot && enemy.HeightAboveGround < sizeY)
                {
                    // A lion on foot, less than sizeY above the ground and more than 2 units from
                    // the player gets its velocity replaced along its facing direction.
                    if (player.Position.DistanceTo(enemy.Position) > 2)
                    {
                        enemy.Velocity = enemy.ForwardVector.Normalized * speedMod;
                    }
                }
                // The fight task is reissued on every update for each live lion.
                enemy.Task.FightAgainst(player);
            }
            // The handler stays registered and only returns early after this point.
            if (currentEnemies.Count == 0)
            {
                IsActive = false;
            }
        }

        public void ForceEnd()
        {
            // Clearing IsActive first stops OnUpdate from touching lions while they are removed.
            IsActive = false;
            Tools.SafeRemoveAll(currentEnemies);
        }
    }
}
