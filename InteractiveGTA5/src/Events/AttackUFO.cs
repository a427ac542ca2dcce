/*
 * Runs a wave attack of armed peds of one model. While the attack lasts, the player's weapon and
 * melee defense modifiers are lowered. Execute reads the counts, ranges and spawn period and
 * registers OnUpdate. Each frame, OnUpdate prunes missing or dead enemies and reapplies the
 * modifiers. Every spawnPeriod seconds it calls CheckWave to refill the group to waveSize until
 * leftSpawn is spent. ForceEnd restores the modifiers, zeroes the counters and hands the remaining
 * enemies to Tools.SafeRemoveAll.
 */
using System.Collections.Generic;
using ModHelper;
using GTA;
using GTA.Native;

namespace InteractiveGTA5.Events
{
    public class AttackUFO : IStoryModeConsoleCommand, IForceEnd
    {
        readonly List<Ped> currentEnemies = new List<Ped>();
        int leftSpawn = 0;

        int waveSize;
        float spawnPeriod;
        float lastCheckSpawnTime = 0f;
        float minRange;
        float maxRange;

        /// <summary>
        /// Weapons handed out at random, with 300 ammo, to each spawned enemy.
        /// </summary>
        readonly WeaponHash[] weapons = new WeaponHash[]
        {
            WeaponHash.UpNAtomizer,
            WeaponHash.UnholyHellbringer,
            WeaponHash.Flashlight,
        };

        public string Id => "attack_ufo";
        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            var reader = HelperServices.inst.commandArgsReader;
            // Arguments are read in order: total count, wave size, min range, max range, spawn
            // period; this event takes no speed argument. Counts accumulate across commands, while
            // the floats are overwritten.
            leftSpawn += reader.ReadInt(argsEnumerator, 12);
            waveSize += reader.ReadInt(argsEnumerator, 4);

            minRange = reader.ReadFloat(argsEnumerator, 10f);
            maxRange = reader.ReadFloat(argsEnumerator, 20f);
            spawnPeriod = reader.ReadFloat(argsEnumerator, 1f);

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

            // Counts existing, living enemies. With waveSize 4 and 1 alive, toSpawn is 3, capped
            // at leftSpawn.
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

            PedHash pedSpawnHash = (PedHash)GTA.Game.GenerateHash("s_m_m_movalien_01");

            if (toSpawn > 0)
            {
                Tools.Log($"time to spawn {toSpawn} (from UFO). Left {leftSpawn}");
            }

            for (int i = 0; i < toSpawn; i++)
            {
                // Consumed before the spawn attempt, so a null spawn still reduces the remaining
                // total.
                leftSpawn--;

                Ped spawned = HelperPeds.SpawnEnemy(pedSpawnHash, minRange, maxRange, "GANG_1");

                if (spawned == null)
                {
                    Tools.Log("error ped limit, can't spawn ufo");
                    continue;
                }

                WeaponHash weaponHash = weapons[Tools.rnd.Next(0, weapons.Length)];

                currentEnemies.Add(spawned);

                // Applied after the ped is added to the list, before it is armed.
                Function.Call(Hash.SET_PED_DEFAULT_COMPONENT_VARIATION, spawned.Handle);

                spawned.Weapons.Give(weaponHash, 300, true, true);
            }
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }

            Ped player = GTA.Game.Player.Character;

            // Backwards removal of peds that are gone or dead, so RemoveAt does not skip entries.
            for (int i = currentEnemies.Count - 1; i >= 0; i--)
            {
                Ped enemy = currentEnemies[i];
                if (!enemy.Exists())
                {
                    currentEnemies.RemoveAt(i);
                    continue;
                }

                if (enemy.IsDead)
                {
                    currentEnemies.RemoveAt(i);
                }
            }

            // Living enemies are deleted while the player is dead. The early return also skips the
            // modifiers, the end check and the spawn timer.
            if (player.IsDead)
            {
                foreach (Ped enemy in currentEnemies)
                {
                    if (enemy.Exists() && enemy.IsAlive)
                    {
                        enemy.Delete();
                    }
                }

                return;
            }

            // Reapplied every frame while the event runs and the player is alive, with 0.2 for the
            // weapon modifier and 0.6 for the melee modifier.
            Function.Call(Hash.SET_PLAYER_WEAPON_DEFENSE_MODIFIER, GTA.Game.Player, 0.2f);
            Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DEFENSE_MODIFIER, GTA.Game.Player, 0.6f);

            if (leftSpawn <= 0 && currentEnemies.Count == 0)
            {
                ForceEnd();
                return;
            }

            // The spawn timer adds dt until spawnPeriod is reached, then runs CheckWave on the
            // following frame and resets.
            if (lastCheckSpawnTime < spawnPeriod)
            {
                lastCheckSpawnTime += dt;
                return;
            }

            CheckWave();
            lastCheckSpawnTime = 0f;
        }

        public void ForceEnd()
        {
            // The IsActive guard makes repeated calls harmless.
            if (IsActive)
            {
                IsActive = false;
                lastCheckSpawnTime = 0f;

                leftSpawn = 0;
                waveSize = 0;

                // Both the ranged and the melee modifiers are reset to 1 here.
                Function.Call(Hash.SET_PLAYER_WEAPON_DEFENSE_MODIFIER, GTA.Game.Player, 1f);
                Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DEFENSE_MODIFIER, GTA.Game.Player, 1f);

                Tools.SafeRemoveAll(currentEnemies);
                Tools.Log($"UFO ends");
            }
        }
    }
}
