/*
 * Console commands that spawn visual effects and enemies. The two effect commands place a named
 * prefab at the player, offset one unit up; the damage variant acts only locally.
 * WaterEnemiesSpawner either sends its parameters in a package built by CustomSpawner or spawns
 * locally around every target player. RPC_SpawnObjectsInWater spawns around the current player
 * from a NetworkSpawnData. Both spawn paths choose a water point near the player, fall back to a
 * half-sphere point when no water is found, then apply level, drops, hit points, name and damage
 * in the same order.
 */
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class TestDamageFxEffectSpawner : IConsoleCommand
    {
        public string Id => "spawn_damage_fx";

        public bool Execute(IEnumerable<string> args)
        {
            // A missing name becomes an empty string, which validation rejects because no prefab
            // matches it.
            string name = CommandsArgsReader.ReadString(args?.GetEnumerator(), "");
            SpawnFX(name);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            // Accepts only names that ZNetScene resolves to a prefab, tested through Unity's
            // object-to-bool conversion. It fails while ZNetScene is not loaded.
            return CommandsValidator.IsValidString(args?.GetEnumerator(), s => ZNetScene.instance != null && ZNetScene.instance.GetPrefab(s), false);
        }

        public static void SpawnFX(string name)
        {
            FxEffectSpawner.SpawnDamageFXAtCharacter(GameProxy.CurrentPlayer, name, new Vector3(0, 1, 0));
        }
    }

    public class SingleFxEffectSpawner : IConsoleCommand
    {
        public string Id => "spawn_single_fx";

        public bool Execute(IEnumerable<string> args)
        {
            string name = CommandsArgsReader.ReadString(args?.GetEnumerator(), "");

            if (InteractiveMod.Settings.isAllPlayers)
            {
                // The package carries only the effect name.
                ZPackage package = new ZPackage();
                package.Write(name);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_SingleFxEffectSpawner", package);
            }
            else
            {
                SpawnFX(GameProxy.CurrentPlayer, name);
            }           
           
            return true;
        }
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsValidString(args?.GetEnumerator(), s => ZNetScene.instance != null && ZNetScene.instance.GetPrefab(s), false);
        }

        public static void SpawnFX(Player p, string name)
        {
            FxEffectSpawner.SpawnFXAtCharacter(p, name, new Vector3(0, 1, 0));
        }
    }

    public class WaterEnemiesSpawner : IConsoleCommandWithData
    {
        public string Id => "spawn_in_water";

        public bool Execute(IEnumerable<string> args)
        {
            // Returns false because spawning needs event data; the overload below does the work.
            return false;
        }

        public bool Execute(IEnumerable<string> args, EventsIO.Interfaces.IEventsData data)
        {
            IEnumerator<string> argsEnumerator = args?.GetEnumerator();
            string name = CommandsArgsReader.ReadString(argsEnumerator, "");
            int count = CommandsArgsReader.ReadInt(argsEnumerator, 1);
            int level = CommandsArgsReader.ReadInt(argsEnumerator, 0);
            // Defaults are count 1, level 0 and hit point factor 1.
            float hitsPercent = CommandsArgsReader.ReadFloat(argsEnumerator, 1f);

            DamageRanges damage = new DamageRanges();
            // Damage ranges are read from the arguments left after the first four.
            damage.ReadFromArgs(argsEnumerator);

            // The drop flag comes from this peer's settings and is written into the broadcast
            // package.
            bool enableDrop = InteractiveMod.Settings.isSpawnsHaveDrop;

            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_CustomSpawnerWater", CustomSpawner.GenerateSpawnPackage(name, count, level, hitsPercent, enableDrop, damage, data));
            }
            else
            {
                SpawnObjectsInWater(name, count, level, hitsPercent, damage, enableDrop, data);
            }

            return true;           
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CustomSpawner.IsValidSpawnCommandArgs(args);
        }         

        /// <summary>
        /// Samples a square grid around basePos with step 2, from -range to range on both x and z,
        /// and keeps points whose solid ground lies below the water level. With range 30 this is 31
        /// by 31, or 961 samples. forward is used only in the fallback.
        /// </summary>
        public static Vector3 GetPointAtWater(Vector3 basePos, Vector3 forward, int range)
        {
            List<Vector3> availableCells = new List<Vector3>();

            for (int x = -range; x <= range; x += 2)
            {
                for (int z = -range; z <= range; z += 2)
                {
                    var p = basePos + new Vector3(x, 0, z); 

                    if (ZoneSystem.instance.GetSolidHeight(p) < ZoneSystem.instance.m_waterLevel)
                    {
                        availableCells.Add(p);
                    }
                }
            }

            // The comparer truncates the distance difference to int, so points less than one unit
            // apart in distance compare as equal.
            availableCells.Sort((x, y) => (int)(Vector3.Distance(basePos, x) - Vector3.Distance(basePos, y)));

            if (availableCells.Count > 0)
            {
                LoggerFactory.Logger.Log(string.Format("found water {0} cells", availableCells.Count));

                return UtilityRandom.GetRandomItemFromList(availableCells);
            }
            else
            {
                // With no water cell in range, CustomSpawner.GetPointAtHalfOfSphere is called with
                // basePos, forward and 5.
                return CustomSpawner.GetPointAtHalfOfSphere(basePos, forward, 5f);
            }            
        }

        /// <summary>
        /// Each copy gets its own water point and its own try block, so a failure skips only that
        /// copy. The spawned object sits one unit above the water point and turns to face its
        /// player, while the effect spawns at the point itself.
        /// </summary>
        public static void SpawnObjectsInWater(string name, int count, int level, float hitsPercent, DamageRanges damage, bool enableDrop, EventsIO.Interfaces.IEventsData data, string fxSpawnName = "vfx_spawn_small")
        {
            GameObject singleObject = ZNetScene.instance.GetPrefab(name);

            if (singleObject == null)
            {
                LoggerFactory.LogWithUI("Missing object " + name);
                return;
            }

            GameObject fxSpawnObject = ZNetScene.instance.GetPrefab(fxSpawnName);

            if (fxSpawnObject == null)
            {
                LoggerFactory.Logger.Log("Missing fx object " + fxSpawnName);
            }

            // Spawns count copies for every player in GameProxy.TargetPlayers, each around that
            // player's own position.
            var players = GameProxy.TargetPlayers;
            foreach (Player player in players)
            {
                Transform t = player.transform;

                for (int spawnIndex = 0; spawnIndex < count; spawnIndex++)
                {
                    try
                    {
                        Vector3 waterPoint = GetPointAtWater(t.position, t.forward, 30);

                        GameObject spawnObject = CustomSpawner.SpawnSingleObject(singleObject, waterPoint + Vector3.up);
                        MathUtility.LookAt(spawnObject.transform, player.transform);
                        CustomSpawner.ProcessLevel(spawnObject, level);

                        if (fxSpawnObject != null)
                        {
                            CustomSpawner.SpawnSingleObject(fxSpawnObject, waterPoint);
                        }

                        CustomSpawner.ProcessDropItems(spawnObject, enableDrop);
                        CustomSpawner.ProcessHitPoints(spawnObject, hitsPercent, InteractiveMod.Settings.hitpointsModifier);
                        // The enemy is named only when event data carries a username.
                        if (data != null && data.Username != null)
                        {
                            CustomSpawner.ProcessEnemyName(spawnObject, data.Username, player);
                        }
                        CustomSpawner.ProcessEnemyDamage(spawnObject, damage, InteractiveMod.Settings.spawnDamageModifier);
                    }
                    catch (Exception e)
                    {
                        LoggerFactory.Logger.Log(string.Format("SpawnObjectsInWater spawn {0} index {1} error: {2}", name, count, e));
                    }
                }
            }
        }

        /// <summary>
        /// Spawns around the current player only. Hit point and damage modifiers and the drop flag
        /// come from data rather than from this peer's settings.
        /// </summary>
        public static void RPC_SpawnObjectsInWater(NetworkSpawnData data, string fxSpawnName = "vfx_spawn_small")
        {
            if (data == null)
            {
                LoggerFactory.Logger.Log("RPC_SpawnObjectsInWater NetworkSpawnData is null");
                return;
            }

            GameObject singleObject = ZNetScene.instance.GetPrefab(data.argName);

            if (singleObject == null)
            {
                LoggerFactory.LogWithUI("Missing object " + data.argName);
                return;
            }

            GameObject fxSpawnObject = ZNetScene.instance.GetPrefab(fxSpawnName);

            if (fxSpawnObject == null)
            {
                LoggerFactory.Logger.Log("Missing fx object " + fxSpawnName);
            }
                       
            Player player = GameProxy.CurrentPlayer;
            Transform t = player.transform;

            for (int spawnIndex = 0; spawnIndex < data.argCount; spawnIndex++)
            {
                try
                {
                    Vector3 waterPoint = GetPointAtWater(t.position, t.forward, 30);

                    GameObject spawnObject = CustomSpawner.SpawnSingleObject(singleObject, waterPoint + Vector3.up);
                    MathUtility.LookAt(spawnObject.transform, player.transform);
                    CustomSpawner.ProcessLevel(spawnObject, data.argLevel);

                    if (fxSpawnObject != null)
                    {
                        CustomSpawner.SpawnSingleObject(fxSpawnObject, waterPoint);
                    }

                    CustomSpawner.ProcessDropItems(spawnObject, data.isSpawnsHaveDrop);
                    CustomSpawner.ProcessHitPoints(spawnObject, data.argHitsPercent, data.hitpointsModifier);
                    if (data.username != null)
                    {
                        CustomSpawner.ProcessEnemyName(spawnObject, data.username, player);
                    }
                    // Rebuilds the damage ranges from the four minimum and maximum fields carried
                    // in data.
                    CustomSpawner.ProcessEnemyDamage(spawnObject, new DamageRanges()
                        {
                            MaxElementalDamage = data.argMaxElementalDamage,
                            MaxPhysicalDamage = data.argMaxPhysicalDamage,
                            MinElementalDamage = data.argMinElementalDamage,
                            MinPhysicalDamage = data.argMinPhysicalDamage,
                        }, data.spawnDamageModifier);
                }
                catch (Exception e)
                {
                    LoggerFactory.Logger.Log(string.Format("RPC_SpawnObjectsInWater spawn {0} index {1} error: {2}", data.argName, data.argCount, e));
                }
            }
            
        }
    }
}
