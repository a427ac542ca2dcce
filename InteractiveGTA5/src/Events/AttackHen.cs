/*
 * Runs a hen attack in which hens chase the player and explode on contact or on death. Execute
 * reads the counts, spawn ranges, spawn period and speed, measures the hen model and registers
 * OnUpdate. OnUpdate runs every frame to prune, steer and detonate the tracked hens. Every
 * spawnPeriod seconds it calls CheckWave, which tops the live group back up to waveSize until
 * leftSpawn is used up. The event ends through ForceEnd once nothing is left to spawn and no hens
 * remain.
 */
using System.Collections.Generic;
using ModHelper;
using GTA;
using GTA.Native;

namespace InteractiveGTA5.Events
{
    public class AttackHen : IStoryModeConsoleCommand, IForceEnd
    {
        readonly List<Ped> currentEnemies = new List<Ped>();
        /// <summary>
        /// Hens still to be spawned over the whole event. Execute adds to it, so a second command
        /// while the event is active extends the current attack instead of restarting it.
        /// </summary>
        int leftSpawn = 0;

        int waveSize;
        float spawnPeriod;
        /// <summary>
        /// Seconds accumulated since the last CheckWave, compared against spawnPeriod in OnUpdate.
        /// </summary>
        float lastCheckSpawnTime = 0f;
        float minRange;
        float maxRange;
        float sizeY;
        float speedMod;

        public string Id => "attack_hen";
        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            var reader = HelperServices.inst.commandArgsReader;
            // Arguments are read in order: total count, wave size, min range, max range, spawn
            // period, speed. A missing argument takes the default shown. Both counts are added to
            // the current values, while the four floats overwrite theirs.
            leftSpawn += reader.ReadInt(argsEnumerator, 20);
            waveSize += reader.ReadInt(argsEnumerator, 12);

            minRange = reader.ReadFloat(argsEnumerator, 10f);
            maxRange = reader.ReadFloat(argsEnumerator, 20f);
            spawnPeriod = reader.ReadFloat(argsEnumerator, 2f);
            speedMod = reader.ReadFloat(argsEnumerator, 6f);

            var exmpModel = new Model(PedHash.Hen);
            var exmpVector = exmpModel.Dimensions;
            // Y extent of the hen model's bounding box (max corner minus min corner). OnUpdate
            // uses it as the height above ground under which a hen counts as grounded.
            sizeY = GTA.Math.Vector3.Subtract(exmpVector.Item2, exmpVector.Item1).Y;

            IsActive = true;
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        void CheckWave()
        {
            if (leftSpawn <= 0)
            {
                return;
            }

            // Counts the hens that still exist and are alive; toSpawn is the shortfall of that
            // count against waveSize.
            int deadCount = 0;
            foreach (Ped enemy in currentEnemies)
            {
                if (enemy.Exists() && enemy.IsAlive)
                {
                    deadCount++;
                }
            }

            // With the defaults, the first check with no hens asks for 12 and leaves leftSpawn at
            // 8. A later check with 9 hens alive asks for 3.
            int toSpawn = waveSize - deadCount;

            // Caps the wave at what remains: with leftSpawn 2 and toSpawn 3, only 2 spawn.
            if (leftSpawn < toSpawn)
            {
                toSpawn = leftSpawn;
            }

            PedHash henType = PedHash.Hen;
            if (toSpawn > 0)
            {
                Tools.LogInfo($"time to spawn {toSpawn} (from Hed). Left {leftSpawn}");
            }
            for (int i = 0; i < toSpawn; i++)
            {
                // Decremented before the spawn attempt, so a failed spawn still uses up one from
                // the total.
                leftSpawn--;

                Ped spawned = HelperPeds.SpawnEnemy(henType, minRange, maxRange, "COUGAR");

                if(spawned == null)
                {
                    Tools.LogError("error ped limit, can't spawn hen");
                    continue;
                }
                // Clears tasks and turns off fleeing and non-temporary event reactions, so the hen
                // stays on the RunTo task that OnUpdate assigns.
                spawned.Task.ClearAll();
                Function.Call(Hash.SET_PED_FLEE_ATTRIBUTES, spawned.Handle, 0, 0);
                Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, spawned.Handle, 1);
                Function.Call(Hash.TASK_SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, spawned.Handle, 1);

                currentEnemies.Add(spawned);
                spawned.MaxSpeed = 20;
                spawned.IsExplosionProof = true;
            }
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }

            Ped player = GTA.Game.Player.Character;

            // Iterates backwards so that RemoveAt does not shift entries not yet visited.
            for (int i = currentEnemies.Count - 1; i >= 0; i--)
            {
                Ped enemy = currentEnemies[i];
                if (!enemy.Exists())
                {
                    currentEnemies.RemoveAt(i);
                    continue;
                }

                // A hen within 1.5 units of the player, or a dead hen, is dropped from tracking,
                // killed if still alive, and a grenade explosion is placed at its position.
                if (player.Position.DistanceTo(enemy.Position) < 1.5f || enemy.IsDead)
                {
                    currentEnemies.RemoveAt(i);
                    if (enemy.IsAlive)
                    {
                        enemy.Kill();
                    }

                    World.AddExplosion(enemy.Position, ExplosionType.Grenade, 0.9f, 0.02f);
                    continue;
                }

                // A hen's velocity is overwritten only while it is on foot, below sizeY above
                // ground and more than 2 units from the player. The new velocity is speedMod along
                // its facing, so its direction still comes from the RunTo task.
                if (enemy.IsOnFoot && enemy.HeightAboveGround < sizeY)
                {
                    if(player.Position.DistanceTo(enemy.Position) > 2)
                    {
                        enemy.Velocity = enemy.ForwardVector.Normalized * speedMod;
                    }
                }

                // Reissued every frame so that the target follows the player's current position.
                enemy.Task.RunTo(player.Position, true, -1);
            }

            // While the player is dead, living hens are deleted. The method returns before the end
            // check and the spawn timer, so no wave spawns until the player is alive again.
            if (player.IsDead)
            {
                foreach(Ped enemy in currentEnemies)
                {
                    if (enemy.Exists() && enemy.IsAlive)
                    {
                        enemy.Delete();
                    }
                }

                return;
            }

            if (leftSpawn <= 0 && currentEnemies.Count == 0)
            {
                ForceEnd();
                return;
            }

            // With spawnPeriod 2 at about 60 frames per second, dt adds up for roughly 120 frames.
            // The next frame then runs CheckWave and resets the timer.
            if (lastCheckSpawnTime < spawnPeriod)
            {
                lastCheckSpawnTime += dt;
                return;
            }

            CheckWave();
            lastCheckSpawnTime = 0f;
        }

        /// <summary>
        /// Guarded by IsActive, so repeated calls do nothing. Zeroing both counters matters because
        /// Execute adds to them instead of assigning.
        /// </summary>
        public void ForceEnd()
        {
            if (IsActive)
            {
                IsActive = false;
                lastCheckSpawnTime = 0f;

                leftSpawn = 0;
                waveSize = 0;

                Tools.SafeRemoveAll(currentEnemies);
                Tools.LogInfo($"AttackHen ends");
            }
        }
    }
}
