/*
 * Spawns a named prefab around players with a chosen count, level, health percentage, drop
 * setting, damage range and spawner name. It spawns locally, or packs every value into a ZPackage
 * and broadcasts it through the bft_CustomSpawner routed RPC. SpawnObjects serves the local path
 * and RPC_SpawnObjects the receiving path; both place each copy with GetPointAtHalfOfSphere,
 * create it with SpawnSingleObject, then run the Process helpers in the same order. Each helper
 * finds a component in the spawned hierarchy and adjusts it, and the ZDO helpers write values that
 * are synced to other peers. Modifiers come from InteractiveMod.Settings locally but from the
 * packaged data on receivers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using ModHelperUnity;
using System.Collections;

namespace valheim_mod.Commands
{
    public class CustomSpawner : IConsoleCommandWithData, ModHelper.Interfaces.IConsoleCommand
    {
        public string Id => "custom_spawn";

        public bool Execute(IEnumerable<string> args)
        {
            // Without event data the command does nothing and returns false; spawning happens only
            // in the overload that also takes IEventsData.
            return false;
        }

        public bool Execute(IEnumerable<string> args, IEventsData data)
        {
            var enumerator = args?.GetEnumerator();
            // Arguments are read in order: prefab name, count (default 1), level (default 0),
            // health percent (default 1), then the damage ranges. This is the same order that
            // IsValidSpawnCommandArgs checks.
            string str = CommandsArgsReader.ReadString(enumerator, string.Empty);
            int argCount = CommandsArgsReader.ReadInt(enumerator, 1);
            int argLevel = CommandsArgsReader.ReadInt(enumerator, 0);
            float argHitsPercent = CommandsArgsReader.ReadFloat(enumerator, 1f);
            DamageRanges damageRanges = new DamageRanges();
            damageRanges.ReadFromArgs(enumerator);
            // Only the drop flag is read from settings here; the modifiers are read later inside
            // SpawnObjects or packed by GenerateSpawnPackage.
            bool isSpawnsHaveDrop = InteractiveMod.Settings.isSpawnsHaveDrop;
            if (InteractiveMod.Settings.isAllPlayers)
            {
                var package = GenerateSpawnPackage(str, argCount, argLevel, argHitsPercent, isSpawnsHaveDrop, damageRanges, data);
                ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_CustomSpawner", new object[] { package });
            }
            else
            {
                SpawnObjects(str, argCount, argLevel, argHitsPercent, damageRanges, isSpawnsHaveDrop, data);
            }
            return true;
        }

        public static ZPackage GenerateSpawnPackage(string name, int count, int level, float hitsPercent, bool isDrop, DamageRanges damage, IEventsData data)
        {
            // The field order and types form the wire layout: seven setting values, then name,
            // count, level, health percent, four damage bounds and the username. Any reader must
            // read them back in exactly this sequence. A missing username is sent as name_error.
            ZPackage package = new ZPackage();
            package.Write(InteractiveMod.Settings.hitpointsModifier);
            package.Write(InteractiveMod.Settings.spawnDamageModifier);
            package.Write(InteractiveMod.Settings.buildingDamageModifier);
            package.Write(isDrop);
            package.Write(InteractiveMod.Settings.isKillSpawnsAfterPlayerDeath);
            package.Write(InteractiveMod.Settings.isEnableSpawnDeathTimer);
            package.Write(InteractiveMod.Settings.spawnDeathTimerDuration);
            package.Write(name);
            package.Write(count);
            package.Write(level);
            package.Write(hitsPercent);
            package.Write(damage.MinPhysicalDamage);
            package.Write(damage.MaxPhysicalDamage);
            package.Write(damage.MinElementalDamage);
            package.Write(damage.MaxElementalDamage);
            package.Write(data?.Username ?? "name_error");
            return package;
        }

        public static bool IsValidSpawnCommandArgs(IEnumerable<string> args)
        {
            var enumerator = args.GetEnumerator();
            // Checks the sequence Execute reads: the name must resolve to a prefab in the current
            // ZNetScene, count 1 to 20, level 0 to 3, health percent 0 to 50, then the damage
            // ranges. With no ZNetScene loaded, every name is rejected. The prefab test uses
            // Unity's implicit bool conversion of the object.
            return CommandsValidator.IsValidString(enumerator, name => ZNetScene.instance != null && ZNetScene.instance.GetPrefab(name) ? true : false, false) &&
                   CommandsValidator.IsValidInt(enumerator, 1, 20, true) &&
                   CommandsValidator.IsValidInt(enumerator, 0, 3, true) &&
                   CommandsValidator.IsValidFloat(enumerator, 0f, 50f, true) && 
                   DamageRanges.IsValidDamage(enumerator, true);
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return IsValidSpawnCommandArgs(args);
        }

        public static void ProcessLevel(GameObject obj, int level = -1)
        {
            try
            {
                var character = obj.GetComponentInChildren<Character>();
                // Only levels above 0 are applied, so the default -1 and an argument of 0 both
                // keep the prefab's own level.
                if (character != null && level > 0)
                {
                    character.SetLevel(level);
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log(string.Format("ProcessLevel: {0}", ex));
            }
        }

        public static void ProcessDropItems(GameObject obj, bool enableDrop)
        {
            try
            {
                var characterDrop = obj.GetComponentInChildren<CharacterDrop>();
                if (characterDrop != null)
                {
                    // Both branches set the drop switch; disabling also replaces m_drops with an
                    // empty list.
                    if (enableDrop)
                    {
                        LoggerFactory.Logger.LogDebugInfo("drop items fixed");
                        characterDrop.SetDropsEnabled(true);
                    }
                    else
                    {
                        LoggerFactory.Logger.LogDebugInfo("drop items fixed");
                        characterDrop.SetDropsEnabled(false);
                        characterDrop.m_drops = new List<CharacterDrop.Drop>();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log(string.Format("ProcessDropItems: {0}", ex));
            }
        }

        public static void ProcessHitPoints(GameObject obj, float healthPercent, int hitpointsModifier)
        {
            try
            {
                var character = obj.GetComponentInChildren<Character>();
                if (character != null)
                {
                    float baseMaxHp = character.GetMaxHealth();
                    // Worked example: base max health 200, healthPercent 1.5 and hitpointsModifier
                    // 100 give 200 * 1.5 * 1 = 300, and a modifier of 50 gives 150. Current health
                    // is set to the same value, so the spawn starts at full health.
                    float multiplier = hitpointsModifier / 100f;
                    float result = baseMaxHp * healthPercent * multiplier;
                    character.SetMaxHealth(result);
                    character.SetHealth(result);

                    if (GameProxy.IsDebugMode())
                    {
                        string msg = "ProcessHitPoints for spawn: name " + character.m_name;
                        string details = string.Format("base max hp {0}, new max hp {1}, multiplier HP {2}", baseMaxHp, result, multiplier);
                        LoggerFactory.Logger.LogDebugInfo(msg + ", " + details);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log(string.Format("ProcessHitPoints: {0}", ex));
            }
        }

        public static void ProcessEnemyName(GameObject obj, string name, Player p)
        {
            try
            {
                var character = obj.GetComponentInChildren<Character>();
                if (character != null)
                {
                    // The local name is set first. The name is then stored in the ZDO and sent
                    // with the ZDO id's ID and UserID pair in the bft_ChangeSpawnedMobNames RPC,
                    // so receivers get what they need to identify the same object.
                    character.m_name = name;
                    LoggerFactory.Logger.LogDebugInfo("local name fixed " + name);
                    ZDO zdo = GameProxy.GetZDO(character);
                    if (zdo != null)
                    {
                        zdo.Set(GameProxy.CustomNameId, name);
                        var package = new ZPackage();
                        package.Write(zdo.m_uid.ID);
                        package.Write(zdo.m_uid.UserID);
                        package.Write(name);
                        ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_ChangeSpawnedMobNames", new object[] { package });
                    }
                    // When a player is given, the ZDO also records that player's name under
                    // PlayerNameSpawnId.
                    if(p != null)
                    {
                        zdo.Set(GameProxy.PlayerNameSpawnId, p.GetPlayerName());
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log(string.Format("ProcessEnemyName: {0}", ex));
            }
        }

        public static void ProcessDamageZDO(ZDO zdo, DamageRanges damage, int spawnDamageModifier)
        {
            if (zdo != null)
            {
                // The modifier is a percentage: damage 10 with spawnDamageModifier 150 is stored
                // as 15. Physical bounds are always written. Elemental bounds are written only
                // when the minimum elemental damage is nonzero, so a range with min 0 leaves those
                // keys unset.
                float multiplier = spawnDamageModifier / 100f;
                zdo.Set(Patchers.CharacterRPC_DamagePatcher.CustomMinDamageId, damage.MinPhysicalDamage * multiplier);
                zdo.Set(Patchers.CharacterRPC_DamagePatcher.CustomMaxDamageId, damage.MaxPhysicalDamage * multiplier);
                if(damage.MinElementalDamage != 0)
                {
                    zdo.Set(Patchers.CharacterRPC_DamagePatcher.CustomMinElemDamageId, damage.MinElementalDamage * multiplier);
                    zdo.Set(Patchers.CharacterRPC_DamagePatcher.CustomMaxElemDamageId, damage.MaxElementalDamage * multiplier);
                }
                LoggerFactory.Logger.LogDebugInfo("net data set");
            }
        }

        public static void ProcessEnemyDamage(GameObject obj, DamageRanges damage, int spawnDamageModifier)
        {
            try
            {
                // Only objects with a Humanoid component get damage values written to their ZDO;
                // others keep their prefab damage.
                var humanoid = obj.GetComponentInChildren<Humanoid>();
                if (humanoid != null)
                {
                    LoggerFactory.Logger.LogDebugInfo("Humanoid found");
                    ProcessDamageZDO(GameProxy.GetZDO(humanoid), damage, spawnDamageModifier);
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log(string.Format("ProcessEnemyDamage: {0}", ex));
            }
        }
        
        public static void ProcessDurability(GameObject obj)
        {
            // For item drops, durability is reset to the item's maximum; objects without an
            // ItemDrop are left untouched.
            ItemDrop.ItemData itemData = obj.GetComponentInChildren<ItemDrop>()?.m_itemData;
            if (itemData != null)
            {
                itemData.m_durability = itemData.GetMaxDurability();
            }
        }

        public static void ProcessQuality(GameObject obj, int quality)
        {
            // Quality is written directly, without any range check.
            ItemDrop.ItemData itemData = obj.GetComponentInChildren<ItemDrop>()?.m_itemData;
            if (itemData != null)
            {
                itemData.m_quality = quality;
            }
        }

        public static void ProcessItemName(GameObject obj, string name)
        {
            // The given name goes into the item's crafter name field.
            ItemDrop.ItemData itemData = obj.GetComponentInChildren<ItemDrop>()?.m_itemData;
            if (itemData != null)
            {
                itemData.m_crafterName = name;
            }
        }

        public static int ProcessItemCount(GameObject obj, int count)
        {
            // A negative count is treated as 1; zero passes through and sets an empty stack.
            if (count < 0)
            {
                count = 1;
            }
            ItemDrop.ItemData itemData = obj.GetComponentInChildren<ItemDrop>()?.m_itemData;
            if (itemData != null)
            {
                int maxStackSize = itemData.m_shared.m_maxStackSize;
                // Example: with max stack 50, a count of 120 sets the stack to 50 and returns 70
                // still to spawn, while a count of 30 sets 30 and returns 0. Objects without an
                // ItemDrop also return 0.
                if (maxStackSize < count)
                {
                    itemData.m_stack = maxStackSize;
                    count -= maxStackSize;
                    return count;
                }
                itemData.m_stack = count;
            }
            return 0;
        }

        public static Vector3 GetPointAtHalfOfSphere(Vector3 basePos, Vector3 forward, float radius)
        {
            // The point starts as a random unit-sphere direction times the radius and is then
            // flattened onto the XZ plane, so its horizontal distance ranges from 0 up to the
            // radius.
            var downDirPoint = UnityEngine.Random.onUnitSphere * radius;
            downDirPoint.y = 0;
            var playerFwdXZ = forward;
            playerFwdXZ.y = 0f;
            // Vector3.Angle gives 0 to 180 degrees. A point more than 90 degrees from the
            // flattened forward lies behind the base and is pushed along forward by 2 * magnitude
            // * sin(angle - 90°). At 180° it moves 2 * magnitude, mirroring it in front when
            // forward is a horizontal unit vector; at 120° it moves 1 * magnitude.
            float angle = Vector3.Angle(downDirPoint, playerFwdXZ);
            float angleFixFactor = Mathf.Deg2Rad * (Mathf.Abs(angle) - 90);
            if (angle > 90f || angle < -90f)
            {
                downDirPoint += forward * downDirPoint.magnitude * Mathf.Sin(angleFixFactor) * 2f;
            }
            var point = basePos + downDirPoint;
            return point;
        }

        public static GameObject SpawnSingleObject(GameObject prefab, Vector3 pos)
        {
            // Instantiates a local copy at pos with no rotation. Items get maximum durability and
            // quality 1, and the object is registered with SummonController even if that
            // processing threw.
            GameObject spawned = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
            try
            {
                ProcessDurability(spawned);
                ProcessQuality(spawned, 1);
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log(string.Format("SpawnSingleObject: {0}", ex));
            }
            SummonController.instance.AddCharacter(spawned);
            return spawned;
        }

        public static void SpawnObjects(string name, int count, int level, float hitsPercent, DamageRanges damage, 
            bool enableDrop, IEventsData data, string fxSpawnName = "vfx_spawn_small", Func<Player, Vector3> customPos = null)
        {
            // A missing prefab aborts with a UI-visible log; a missing effect prefab is only
            // logged, and spawning continues without the effect.
            GameObject objectPrefab = ZNetScene.instance.GetPrefab(name);
            if (objectPrefab == null)
            {
                LoggerFactory.LogWithUI("Missing object " + name);
                return;
            }
            GameObject fx = ZNetScene.instance.GetPrefab(fxSpawnName);
            if (fx == null)
            {
                LoggerFactory.Logger.Log("Missing fx object " + fxSpawnName);
            }
            // Every player in GameProxy.TargetPlayers receives count spawns, so 3 players with
            // count 2 yield 6 objects.
            foreach (var player in GameProxy.TargetPlayers)
            {
                Transform playerTransform = player.transform;
                for (int j = 0; j < count; j++)
                {
                    // Each spawn has its own try block, so one failure is logged with its index
                    // and the loop moves on to the next spawn.
                    try
                    {
                        // Default placement is within 6.5 units of the player, biased to the
                        // front; customPos overrides it per player. The object appears one unit
                        // above that point, while the effect sits at the point itself.
                        Vector3 pos = customPos == null ? GetPointAtHalfOfSphere(playerTransform.position, playerTransform.forward, 6.5f) : customPos.Invoke(player);
                        GameObject spawned = SpawnSingleObject(objectPrefab, pos + Vector3.up);
                        // Processing runs in a fixed order: facing, level, effect, drops, health,
                        // name, damage. ProcessHitPoints therefore scales whatever maximum health
                        // the object has after SetLevel.
                        MathUtility.LookAt(spawned.transform, player.transform);
                        ProcessLevel(spawned, level);
                        if (fx != null)
                        {
                            SpawnSingleObject(fx, pos);
                        }
                        ProcessDropItems(spawned, enableDrop);
                        ProcessHitPoints(spawned, hitsPercent, InteractiveMod.Settings.hitpointsModifier);
                        // Without a username the spawn keeps its prefab name, and no spawning
                        // player is recorded.
                        if (data != null && data.Username != null)
                        {
                            ProcessEnemyName(spawned, data.Username, player);
                        }
                        ProcessEnemyDamage(spawned, damage, InteractiveMod.Settings.spawnDamageModifier);
                    }
                    catch (Exception ex)
                    {
                        LoggerFactory.Logger.Log(string.Format("SpawnObjects spawn {0} index {1} error: {2}", name, j, ex));
                    }
                }
            }
        }

        public static void RPC_SpawnObjects(NetworkSpawnData data, string fxSpawnName = "vfx_spawn_small", Func<Player, Vector3> customPos = null)
        {
            // Receiving side of the spawn request: values come from NetworkSpawnData rather than
            // local settings, and spawns are placed only around this client's current player.
            if (data == null)
            {
                LoggerFactory.Logger.Log("RPC_SpawnObjects NetworkSpawnData is null");
                return;
            }
            GameObject objectPrefab = ZNetScene.instance.GetPrefab(data.argName);
            if (objectPrefab == null)
            {
                LoggerFactory.LogWithUI("Missing object " + data.argName);
                return;
            }
            GameObject fx = ZNetScene.instance.GetPrefab(fxSpawnName);
            if (fx == null)
            {
                LoggerFactory.Logger.Log("Missing fx object " + fxSpawnName);
            }
            Player p = GameProxy.CurrentPlayer;
            Transform playerTransform = p.transform;
            for (int j = 0; j < data.argCount; j++)
            {
                try
                {
                    Vector3 pos = customPos == null ? GetPointAtHalfOfSphere(playerTransform.position, playerTransform.forward, 6.5f) : customPos.Invoke(p);
                    GameObject spawned = SpawnSingleObject(objectPrefab, pos + Vector3.up);
                    MathUtility.LookAt(spawned.transform, p.transform);
                    ProcessLevel(spawned, data.argLevel);
                    if (fx != null)
                    {
                        SpawnSingleObject(fx, pos);
                    }
                    ProcessDropItems(spawned, data.isSpawnsHaveDrop);
                    ProcessHitPoints(spawned, data.argHitsPercent, data.hitpointsModifier);
                    if (data.username != null)
                    {
                        ProcessEnemyName(spawned, data.username, p);
                    }
                    // The damage ranges are rebuilt from the four separate values carried in the
                    // data.
                    ProcessEnemyDamage(spawned, new DamageRanges()
                    {
                        MaxElementalDamage = data.argMaxElementalDamage,
                        MaxPhysicalDamage = data.argMaxPhysicalDamage,
                        MinElementalDamage = data.argMinElementalDamage,
                        MinPhysicalDamage = data.argMinPhysicalDamage,
                    }, data.spawnDamageModifier);
                }
                catch (Exception ex)
                {
                    LoggerFactory.Logger.Log(string.Format("RPC_SpawnObjects spawn {0} index {1} error: {2}", data.argName, j, ex));
                }
            }
        }
    }

    public enum DaSpawnMode
    {
        Land,
        Water,
        Animals
    }
}
