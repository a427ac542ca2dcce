/*
 * Runs an attack of melee-armed peds that fight the player. Execute reads the counts, ranges,
 * period and speed and registers OnUpdate. Each frame, OnUpdate prunes dead or missing enemies,
 * calls FixSpeed on the rest and sends each one to the player's vehicle or into timed combat.
 * Every spawnPeriod seconds it calls CheckWave, which refills the group to waveSize until
 * leftSpawn is spent. ForceEnd runs once nothing is left to spawn and the list is empty, and it
 * zeroes the counters that Execute accumulates.
 */
using System.Collections.Generic;
using ModHelper;
using GTA;
using GTA.Native;

namespace InteractiveGTA5.Events
{
    public class AttackNude : IStoryModeConsoleCommand, IForceEnd
    {
        readonly List<Ped> currentEnemies = new List<Ped>();
        int leftSpawn = 0;

        int waveSize;
        float spawnPeriod;
        float lastCheckSpawnTime = 0f;
        float minRange;
        float maxRange;
        float speedMod;

        /// <summary>
        /// Melee weapons. CheckWave gives each spawned enemy one of them at random, with 300 ammo,
        /// equipped.
        /// </summary>
        readonly WeaponHash[] weapons = new WeaponHash[]
        {
            WeaponHash.Knife,
            WeaponHash.Nightstick,
            WeaponHash.Hammer,
            WeaponHash.Bat,
            WeaponHash.GolfClub,
            WeaponHash.Crowbar,
            WeaponHash.Bottle,
            WeaponHash.Dagger,
            WeaponHash.Machete,
            WeaponHash.Flashlight,
            WeaponHash.BattleAxe,
            WeaponHash.PoolCue,
            WeaponHash.Wrench,
            WeaponHash.Hatchet,
        };

        public string Id => "attack_nude";
        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            var reader = HelperServices.inst.commandArgsReader;
            // Arguments are read in order: total count, wave size, min range, max range, spawn
            // period, speed. Both counts add to the current values, so repeated commands stack,
            // while the floats overwrite theirs.
            leftSpawn += reader.ReadInt(argsEnumerator, 16);
            waveSize += reader.ReadInt(argsEnumerator, 6);

            minRange = reader.ReadFloat(argsEnumerator, 10f);
            maxRange = reader.ReadFloat(argsEnumerator, 20f);
            spawnPeriod = reader.ReadFloat(argsEnumerator, 1f);
            speedMod = reader.ReadFloat(argsEnumerator, 6f);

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

            // Counts the enemies that still exist and are alive. With waveSize 6 and 4 alive,
            // toSpawn is 2, and it is lowered further if leftSpawn is smaller.
            int deadCount = 0;
            foreach (Ped enemy in currentEnemies)
            {
                if (enemy.Exists() && enemy.IsAlive)
                {
                    deadCount++;
                }
            }

            int toSpawn = waveSize - deadCount;

            if (leftSpawn < toSpawn)
            {
                toSpawn = leftSpawn;
            }

            // Three model hashes; each spawn picks one uniformly.
            PedHash[] enemiesHashes =
            {
                (PedHash)GTA.Game.GenerateHash("a_m_y_acult_01"),
                (PedHash)GTA.Game.GenerateHash("a_m_m_acult_01"),
                (PedHash)GTA.Game.GenerateHash("a_m_y_acult_02")
            };

            if (toSpawn > 0)
            {
                Tools.Log($"time to spawn {toSpawn} (from Nude). Left {leftSpawn}");
            }

            for (int i = 0; i < toSpawn; i++)
            {
                // Consumed before the spawn attempt, so a failed spawn still counts against the
                // total.
                leftSpawn--;

                PedHash pedSpawnHash = enemiesHashes[Tools.rnd.Next(enemiesHashes.Length)];
                Ped spawned = HelperPeds.SpawnEnemy(pedSpawnHash, minRange, maxRange, "GANG_1");

                if(spawned == null)
                {
                    Tools.LogError("error ped limit, can't spawn enemy");
                    continue;
                }

                int weaponRnd = Tools.rnd.Next(0, weapons.Length);
                WeaponHash weaponHash = weapons[weaponRnd];

                currentEnemies.Add(spawned);
                spawned.Weapons.Give(weaponHash, 300, true, true);
            }
        }

        /// <summary>
        /// Velocity is overridden only when speedMod is nonzero and the enemy is on foot, under 1
        /// unit above ground, more than 1 unit from the player, and already running or sprinting.
        /// Standing or attacking enemies are left to the game.
        /// </summary>
        void FixSpeed(Ped enemy)
        {
            if (speedMod == 0f)
            {
                return;
            }

            Ped player = GTA.Game.Player.Character;

            if (enemy.IsOnFoot && enemy.HeightAboveGround < 1f)
            {
                if (player.Position.DistanceTo(enemy.Position) > 1)
                {
                    if (enemy.IsRunning || enemy.IsSprinting)
                    {
                        enemy.Velocity = enemy.ForwardVector.Normalized * speedMod;
                    }
                }
            }
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }

            Ped ped = GTA.Game.Player.Character;

            // When the player dies, living enemies are deleted and the list is emptied. The method
            // returns before the spawn timer, so waves pause until the player is alive again.
            if (GTA.Game.Player.IsDead)
            {
                foreach (Ped enemy in currentEnemies)
                {
                    if (enemy.Exists() && enemy.IsAlive)
                    {
                        enemy.Delete();
                    }
                }
                currentEnemies.Clear();
                return;
            }

            // Pruning happens first, so the loop below only handles live, existing peds. The loop
            // runs backwards so RemoveAt does not skip entries.
            for (int i = currentEnemies.Count - 1; i >= 0; i--)
            {
                Ped enemy = currentEnemies[i];
                if (!enemy.Exists() || enemy.IsDead)
                {
                    currentEnemies.RemoveAt(i);
                    continue;
                }
            }

            foreach (Ped enemy in currentEnemies)
            {
                FixSpeed(enemy);

                // While the player is in a vehicle, an enemy more than 3 units away runs to the
                // player's last vehicle with a 2000 timeout and skips the combat check for that
                // frame.
                if (ped.IsInVehicle())
                {
                    if (enemy.Position.DistanceTo(ped.Position) > 3)
                    {
                        enemy.Task.RunTo(ped.LastVehicle.Position, true, 2000);
                        continue;
                    }
                }

                // The combat task is issued only when the enemy is not already fighting the
                // player, so the 20000-duration task is not restarted every frame. The lambda
                // reads the player's handle when SetTask runs it.
                if (!enemy.IsInCombatAgainst(ped))
                {
                    HelperPeds.SetTask(enemy, () =>
                    {
                        int handleA = ped.Handle;
                        Function.Call(Hash.TASK_COMBAT_PED_TIMED, 0, handleA, 20000, 0);
                    }, true);
                }
            }

            if (leftSpawn <= 0 && currentEnemies.Count == 0)
            {
                ForceEnd();
                return;
            }

            // Adds dt each frame until spawnPeriod is reached; the next frame then runs CheckWave
            // and the timer restarts from zero.
            if (lastCheckSpawnTime < spawnPeriod)
            {
                lastCheckSpawnTime += dt;
                return;
            }

            CheckWave();
            lastCheckSpawnTime = 0f;
        }

        /// <summary>
        /// Has no effect unless the event is active; it resets the counters, hands tracked enemies
        /// to Tools.SafeRemoveAll and logs the end.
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
                Tools.LogInfo("Nude ends");
            }
        }
    }
}
