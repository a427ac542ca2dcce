/*
 * Bridges the mod to Valheim runtime objects. It runs console commands with cheats switched on,
 * reads private game fields by reflection, and spawns and aims projectiles. It also maps a
 * player's body armor to difficulty tiers, which select per-tier values from '|'-separated
 * strings. Shared static state includes a lazily created ScheduleManager, a one-shot flag that
 * limits HUD error logging, a cached debug flag from a marker file, and a debugArmor override that
 * works only in debug mode. Most methods catch exceptions, log them and return null or false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using Object = UnityEngine.Object;

namespace valheim_mod
{
    public static class GameProxy
    {
        /// <summary>
        /// ZDO string key holding a creature's custom display name, read by UpdateEnemyHudNames.
        /// </summary>
        public static readonly string CustomNameId = "custom_name";

        public static readonly string PlayerNameSpawnId = "PlayerNameSpawn";

        public static readonly string CustomSpeedTriggerId = "CustomSpeedTrigger";

        /// <summary>
        /// Created on first access through the ScheduleManager property and replaced by
        /// ReinitScheduleManager.
        /// </summary>
        private static ScheduleManager scheduleManager;

        /// <summary>
        /// Cleared after the first HUD error is logged, so a failure that repeats on every call is
        /// written only once per session.
        /// </summary>
        private static bool isNeedHudsErrorLog = true;

        public static void RunGameConsoleCommand(string command)
        {
            try
            {
                // devcommands goes through InstantlyRunCommand while the requested command is only
                // queued, so the cheat toggle is issued ahead of it.
                if (!IsCheater())
                {
                    LoggerFactory.Logger.Log("Standard command try to enable cheats");
                    StandardConsoleManager.instance.InstantlyRunCommand("devcommands");
                }

                StandardConsoleManager.instance.AddCommandToQueue(command);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"Standard command error: {e}");
            }
        }

        public static bool IsCheater()
        {
            try
            {
                // Before the console exists, cheats count as off, which makes
                // RunGameConsoleCommand send devcommands.
                if (Console.instance == null)
                {
                    return false;
                }
                return Console.instance.IsCheatsEnabled();
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"IsCheater error: {e}");
                return false;
            }
        }

        private static void DebugLogReflection(string msg)
        {
            LoggerFactory.Logger.Log(msg);
        }

        private static void VerboseDebugLogReflection(string msg, bool isVerboseDebugLog)
        {
            if (isVerboseDebugLog)
            {
                LoggerFactory.Logger.LogDebugInfo(msg);
            }
        }

        /// <summary>
        /// Overwrites enemy HUD name labels with each creature's custom name from its ZDO. EnemyHud
        /// keeps its entries in the private m_huds dictionary keyed by Character, and each entry
        /// exposes a public UI Text field m_name. Players, null entries and creatures with no
        /// custom name keep their normal label.
        /// </summary>
        public static void UpdateEnemyHudNames(bool isVerboseDebugLog = false)
        {
            EnemyHud hud = EnemyHud.instance;
            if (hud == null)
            {
                return;
            }

            try
            {
                FieldInfo fieldInfo = typeof(EnemyHud).GetField("m_huds", BindingFlags.Instance | BindingFlags.NonPublic);
                if (fieldInfo == null)
                {
                    DebugLogReflection("UpdateEnemyHudNames info null");
                    return;
                }

                object dictHudData = fieldInfo.GetValue(hud);
                if (dictHudData == null)
                {
                    DebugLogReflection("UpdateEnemyHudNames dictHudData null");
                    return;
                }

                // The non-generic IDictionary allows iterating without referring to the entry
                // type.
                IDictionary m_huds = dictHudData as IDictionary;
                if (m_huds == null)
                {
                    DebugLogReflection("UpdateEnemyHudNames m_huds null");
                    return;
                }

                VerboseDebugLogReflection($"UpdateEnemyHudNames m_huds {m_huds.Count}", isVerboseDebugLog);
                foreach (object key in m_huds.Keys)
                {
                    object objData = m_huds[key];
                    if (objData == null)
                    {
                        VerboseDebugLogReflection("UpdateEnemyHudNames objData null", isVerboseDebugLog);
                        continue;
                    }

                    Character character = key as Character;
                    if (character == null || character.IsPlayer())
                    {
                        VerboseDebugLogReflection($"UpdateEnemyHudNames char skipped {character == null}", isVerboseDebugLog);
                        continue;
                    }

                    ZDO zdo = GetZDO(character);
                    int charId = character.GetInstanceID();
                    uint zdoId = zdo.m_uid.ID;
                    // An empty default means no custom name, so the label is left as the game set
                    // it.
                    string customName = zdo.GetString(CustomNameId, "");

                    VerboseDebugLogReflection($"UpdateEnemyHudNames: {customName}, id {charId}, idZDO {zdoId}, zdoid {zdo.GetZDOID(CustomNameId).ID}", isVerboseDebugLog);
                    if (!string.IsNullOrEmpty(customName))
                    {
                        FieldInfo textFieldInfo = objData.GetType().GetField("m_name", BindingFlags.Instance | BindingFlags.Public);
                        if (textFieldInfo == null)
                        {
                            DebugLogReflection("UpdateEnemyHudNames textField null");
                        }
                        else
                        {
                            Text text = textFieldInfo.GetValue(objData) as Text;
                            if (text != null)
                            {
                                text.text = customName;
                                VerboseDebugLogReflection("UpdateEnemyHudNames name is set", isVerboseDebugLog);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The flag is never reset, so only the first exception of the session reaches the
                // log.
                if (isNeedHudsErrorLog)
                {
                    isNeedHudsErrorLog = false;
                    LoggerFactory.Logger.Log($"UpdateEnemyHudNames error: {e}");
                }
            }
        }

        public static ZNetView GetZNetView(object obj)
        {
            try
            {
                // Reads the private m_nview field; a null object or a missing field throws, and
                // the error is logged and null returned.
                FieldInfo fieldInfo = obj.GetType().GetField("m_nview", BindingFlags.Instance | BindingFlags.NonPublic);

                return (ZNetView)fieldInfo.GetValue(obj);
            }
            catch (Exception e)
            {
                DebugLogReflection($"GetZNetView error: {e}");
                return null;
            }
        }

        public static ZDO GetZDO(Character obj)
        {
            try
            {
                return ZDOMan.instance.GetZDO(obj.GetZDOID());
            }
            catch (Exception e)
            {
                DebugLogReflection($"GetZDO error: {e}");
                return null;
            }
        }

        public static ZDO GetZDO(GameObject obj)
        {
            try
            {
                // Searches the object and its children and takes the first ZNetView found; without
                // one there is no ZDO.
                ZNetView nw = obj.GetComponentInChildren<ZNetView>();
                if (nw == null)
                {
                    return null;
                }

                return nw.GetZDO();
            }
            catch (Exception e)
            {
                DebugLogReflection($"gameObject GetZDO error: {e}");
                return null;
            }
        }

        public static void TriggerConsoleInputText()
        {
            try
            {
                // Calls Console's private InputText on the live instance; a missing method or null
                // console is logged, not thrown.
                MethodInfo methodInfo = typeof(Console).GetMethod("InputText", BindingFlags.Instance | BindingFlags.NonPublic);
                methodInfo.Invoke(Console.instance, null);
            }
            catch (Exception e)
            {
                DebugLogReflection($"TriggerConsoleInputText error: {e}");
            }
        }

        public static Player CurrentPlayer => Player.m_localPlayer;

        public static Player[] TargetPlayers
        {
            get
            {
                // The settings flag chooses between the local player alone, who may be null, and
                // every player the game lists.
                if (!InteractiveMod.Settings.isAllPlayers)
                {
                    return new Player[] { CurrentPlayer };
                }

                return Player.GetAllPlayers().ToArray();
            }
        }

        public static ScheduleManager ScheduleManager
        {
            get
            {
                if (scheduleManager == null)
                {
                    scheduleManager = new ScheduleManager(LoggerFactory.Logger);
                }
                return scheduleManager;
            }
        }

        /// <summary>
        /// Сброс очереди отложенных действий: незавершённые задачи выполняются сразу,
        /// после чего создаётся новый менеджер
        /// </summary>
        public static void ReinitScheduleManager()
        {
            // On the first call there is no old manager to flush.
            scheduleManager?.FinishAllImmediatly();
            scheduleManager = new ScheduleManager(LoggerFactory.Logger);
        }

        public static GameObject SpawnProjectile(Vector3 pos, string name)
        {
            try
            {
                if (ZNetScene.instance == null)
                {
                    LoggerFactory.Logger.LogError("SpawnProjectile ZNetScene null");
                    return null;
                }

                // The prefab is looked up by name and cloned at pos with no rotation; an unknown
                // name logs and returns null.
                GameObject originalProjectile = ZNetScene.instance.GetPrefab(name);
                if (originalProjectile == null)
                {
                    LoggerFactory.Logger.LogError($"Missing projectile prefab{name}");
                    return null;
                }
                return Object.Instantiate(originalProjectile, pos, Quaternion.identity);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.LogError($"SpawnProjectile error: {e}");
            }
            return null;
        }

        public static Projectile SetupProjectilePhysics(Character owner, GameObject gameObject, Vector3 target, float velocity = 10f, float accuracy = 5f)
        {
            try
            {
                if (gameObject == null)
                {
                    LoggerFactory.Logger.LogError("SetupProjectile gameObject null");
                    return null;
                }

                Projectile projectile = gameObject.GetComponent<Projectile>();
                if (projectile == null)
                {
                    LoggerFactory.Logger.LogError("SetupProjectile Projectile null error");
                    return null;
                }

                // Aims from the projectile's own position toward target, then rotates the
                // direction twice by a random angle in [-accuracy, accuracy] degrees. The first
                // rotation turns around the axis perpendicular to the aim and world up (pitch),
                // and the second turns around world up (yaw). With accuracy 5, each rotation is
                // within ±5 degrees.
                Vector3 normalized = (target - projectile.transform.position).normalized;
                Vector3 axis = Vector3.Cross(normalized, Vector3.up);
                normalized = Quaternion.AngleAxis(UnityEngine.Random.Range(-accuracy, accuracy), axis) * normalized;
                normalized = Quaternion.AngleAxis(UnityEngine.Random.Range(-accuracy, accuracy), Vector3.up) * normalized;
                // The speed comes from scaling the unit direction, so velocity 10 gives a launch
                // vector of length 10.
                projectile.Setup(owner, normalized * velocity, -1f, null, null, null);
                return projectile;
            }
            catch (Exception e)
            {
                // Unlike the other failures here, this one is also shown on the local player's
                // screen.
                LoggerFactory.LogWithUI($"SetupProjectile error: {e}");
            }
            return null;
        }

        public static void DebugComponents(GameObject gameObject)
        {
            Component[] cs = gameObject.GetComponents<Component>();
            if (cs == null)
            {
                LoggerFactory.Logger.Log("components not found");
                return;
            }

            StringBuilder sb = new StringBuilder();
            foreach (Component c in cs)
            {
                // Null entries in the component list are skipped, not printed.
                if (c == null)
                {
                    continue;
                }

                sb.AppendLine(c.GetType().Name);
            }
            LoggerFactory.Logger.Log($"components list:\n{sb}");
        }

        // отладка: печать состава урона
        public static void DebugDamage(HitData.DamageTypes damage)
        {
            LoggerFactory.Logger.Log($"m_damage: {damage.m_damage}");
            LoggerFactory.Logger.Log($"m_blunt: {damage.m_blunt}");
            LoggerFactory.Logger.Log($"m_chop: {damage.m_chop}");
            LoggerFactory.Logger.Log($"m_fire: {damage.m_fire}");
            LoggerFactory.Logger.Log($"m_frost: {damage.m_frost}");
            LoggerFactory.Logger.Log($"m_lightning: {damage.m_lightning}");
            LoggerFactory.Logger.Log($"m_pickaxe: {damage.m_pickaxe}");
            LoggerFactory.Logger.Log($"m_pierce: {damage.m_pierce}");
            LoggerFactory.Logger.Log($"m_poison: {damage.m_poison}");
            LoggerFactory.Logger.Log($"m_slash: {damage.m_slash}");
            LoggerFactory.Logger.Log($"m_spirit: {damage.m_spirit}");
        }

        /// <summary>
        /// A negative value disables the override; at 0 or above, and only in debug mode, GetArmor
        /// returns it instead of the real armor.
        /// </summary>
        public static float debugArmor = -1f;

        // armor boundaries of the difficulty tiers
        private static readonly float[] tiersArmor = new float[] { 10f, 21f, 41f, 61f, 81f, 101f, 121f };
        /// <summary>
        /// Seven boundaries give eight tiers, numbered 0 to 7.
        /// </summary>
        public static int tiersCount = tiersArmor.Length + 1;

        private static bool isDebugInited = false;
        private static bool isDebug = false;

        /// <summary>
        /// The result is cached after the first call, so creating or deleting the .debug file later
        /// has no effect for the rest of the session.
        /// </summary>
        public static bool IsDebugMode()
        {
            if (isDebugInited)
            {
                return isDebug;
            }
            isDebugInited = true;
            isDebug = File.Exists(Path.Combine(UtilitySettings.BaseFolder, ".debug"));
            return isDebug;
        }

        public static float GetArmor(Player p)
        {
            if (debugArmor >= 0f && IsDebugMode())
            {
                return debugArmor;
            }
            return p.GetBodyArmor();
        }

        /// <summary>
        /// Returns the index of the first boundary the armor is below. Armor 9 gives tier 0, armor
        /// 25 gives tier 2 (below 41), and armor 121 or more gives tier 7.
        /// </summary>
        public static int GetTierIndex(Player p)
        {
            float armor = GetArmor(p);
            for (int i = 0; i < tiersArmor.Length; i++)
            {
                if (armor < tiersArmor[i])
                {
                    return i;
                }
            }
            return tiersArmor.Length;
        }

        public static string GetCurrentTier() => GetTierIndex(CurrentPlayer).ToString();

        public const char TIER_SEPARATOR = '|';

        // список per-tier значений через '|' (например "0|1|1|2"):
        // одно значение применяется для всех дифф-тиров, иначе порядок соответствует дифф-тирам
        public static string SelectByTier(string values, Player p)
        {
            string[] chuncks = values?.Split(TIER_SEPARATOR);
            if (values == null || chuncks.Length == 0)
            {
                return "";
            }
            // A single value with no separator applies to every tier.
            if (chuncks.Length == 1)
            {
                return values;
            }
            // Scales the tier into the number of values. With 4 values and 8 tiers, tier 5 gives
            // 5*4/8 = 2; tiers 0–1 use value 0 and tiers 6–7 use value 3. With 10 values, tier 7
            // gives 70/8 = 8.
            int index = GetTierIndex(p) * chuncks.Length / tiersCount;
            return index < chuncks.Length ? chuncks[index] : chuncks[chuncks.Length - 1];
        }

        public static bool IsPlayerCloseToOthers(Player p, ICollection<Player> others, float range)
        {
            if (p == null || others == null || others.Count == 0)
            {
                return false;
            }

            // A zero or negative range turns off the distance test, so any non-empty collection
            // counts as close.
            if (range <= 0f)
            {
                return true;
            }

            Vector3 pos = p.transform.position;
            foreach (Player tp in others)
            {
                // The distance test is inclusive; if others contains p itself, it matches at
                // distance 0.
                if (Vector3.Distance(tp.transform.position, pos) <= range)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
