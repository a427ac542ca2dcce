using HarmonyLib;
using ModHelper;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace REPO_standalone
{
    /// <summary>
    /// Static helpers that read or change match state; several read private game fields by name
    /// through Harmony Traverse, so a renamed field yields a default value or an exception rather
    /// than a compile error.
    /// </summary>
    public static class GameUtils
    {
        public struct Coords
        {
            public Vector3 pos;
            public Quaternion rot;
        }

        public static PlayerAvatar LocalPlayer
        {
            get
            {
                PlayerController controller = PlayerController.instance;
                if (controller == null) return null;
                return controller.playerAvatarScript;
            }
        }

        public static IEnumerable<PlayerAvatar> Players => SemiFunc.PlayerGetAll().Where(p => p != null);

        public static Vector3 GetPlayerForward(float length = 1.0f)
        {
            return GetPlayerForward(LocalPlayer.transform, length);
        }

        public static Vector3 GetForwardOffset(float length = 1.0f, float height = 0.5f)
        {
            return GetForwardOffset(LocalPlayer.transform, length, height);
        }

        public static Vector3 GetPlayerForward(Transform tr, float length = 1.0f)
        {
            return tr.position + tr.forward.normalized * length;
        }

        public static Vector3 GetForwardOffset(Transform tr, float length = 1.0f, float height = 0.5f)
        {
            return tr.forward.normalized * length + new Vector3(0, height, 0);
        }

        public static void SetHealthPercentage(PlayerAvatar player, float percents, bool keepAlive)
        {
            // A negative percentage is clamped to 0 rather than rejected, so it acts as a kill
            // request unless keepAlive is set.
            if (percents < 0) { 
                percents = 0;
                Utils.logger.LogWarning("SetHealth got negative percents value");    
            }
            if (player == null)
            {
                Utils.logger.LogWarning("SetHealth got null player");
                return;
            }
            if (player.playerHealth == null) 
            {
                Utils.logger.LogWarning("SetHealth playerHealth null"); 
                return;
            }
            if (!player.playerHealth.enabled)
            {
                // Execution continues when the component is disabled; only a warning is logged and
                // the heal or damage is still sent.
                Utils.logger.LogWarning("SetHealth playerHealth disabled");
            }
            int maxHealth = GetPlayerMaxHealth(player.playerHealth);
            int currHealth = GetPlayerHealth(player.playerHealth);
            // Ceiling rounds any nonzero percentage up to at least 1 HP, e.g. max 100 at 0.5%
            // gives 1, and max 150 at 33% gives 49.5, which becomes 50.
            int targetHealth = (int)Math.Ceiling(maxHealth * (percents / 100f));
            // With keepAlive a request of 0% still leaves 1 HP; without it the target can be 0 and
            // the damage path may kill the player.
            if (keepAlive && targetHealth <= 0) targetHealth = 1;
            if (currHealth == targetHealth) return;

            if (currHealth < targetHealth)
            {
                int healAmount = targetHealth - currHealth;
                Utils.logger.LogInfo($"SetHealth calc playerHealth heal: {healAmount} from {currHealth} to {targetHealth} with keep alive {keepAlive}");
                player.playerHealth.HealOther(healAmount, true);
            } else
            {
                int damage = currHealth - targetHealth;
                Utils.logger.LogInfo($"SetHealth calc playerHealth damage: {damage} from {currHealth} to {targetHealth} with kill {keepAlive}");
                IsolatedHurtyOther(player, damage);
            }
        }

        /// <summary>
        /// Every damage path goes through this single method, so the HurtOther arguments are
        /// defined in one place.
        /// </summary>
        private static void IsolatedHurtyOther(PlayerAvatar player, int damage)
        {
            player.playerHealth.HurtOther(damage, Vector3.zero, false, -1, false);
        }

        public static void SetHealthAmount(PlayerAvatar player, int amount, bool keepAlive)
        {
            // Unlike SetHealthPercentage, a negative amount aborts the call instead of being
            // clamped.
            if (amount < 0)
            {
                Utils.logger.LogWarning("SetHealthAmount got negative amount value");
                return;
            }
            if (player == null)
            {
                Utils.logger.LogWarning("SetHealthAmount got null player");
                return;
            }
            if (player.playerHealth == null)
            {
                Utils.logger.LogWarning("SetHealthAmount playerHealth null");
                return;
            }
            if (!player.playerHealth.enabled)
            {
                Utils.logger.LogWarning("SetHealthAmount playerHealth disabled");
            }
            int currHealth = GetPlayerHealth(player.playerHealth);
            // This early exit compares against the raw amount before keepAlive is applied, so
            // amount 0 on a player already at 0 returns here untouched.
            if (currHealth == amount) return;

            if (currHealth < amount)
            {
                int healAmount = amount - currHealth;
                Utils.logger.LogInfo($"SetHealthAmount calc playerHealth heal: {healAmount} from {currHealth} to {amount}");
                player.playerHealth.HealOther(healAmount, true);
            }
            else
            {
                int actualAmount = amount;
                // keepAlive is only applied on the damage branch, because the heal branch already
                // targets a value above the current health.
                if (keepAlive && actualAmount <= 0) actualAmount = 1;
                // Damage can be 0 when current health is 1 and amount is 0 with keepAlive, e.g. 1
                // - 1 = 0, and HurtOther is still called with 0.
                int damage = currHealth - actualAmount;
                Utils.logger.LogInfo($"SetHealthAmount calc playerHealth damage: {damage} from {currHealth} to {actualAmount}");
                IsolatedHurtyOther(player, damage);
            }
        }


        public static string GetPlayerName(PlayerAvatar player)
        {
            // Returns an empty string when the private field is null, so callers never receive
            // null.
            return Traverse.Create(player).Field("playerName").GetValue<string>() ?? "";
        }

        public static int GetPlayerMaxHealth(PlayerHealth health)
        {
            return Traverse.Create(health).Field("maxHealth").GetValue<int>();
        }
        public static int GetPlayerHealth(PlayerHealth health)
        {
            return Traverse.Create(health).Field("health").GetValue<int>();
        }

        /// <summary>
        /// "Dead" here means the avatar's private isDisabled flag is set.
        /// </summary>
        public static bool IsPlayerDead(PlayerAvatar p)
        {
            return Traverse.Create(p).Field("isDisabled").GetValue<bool>();
        }

        public static bool IsPlayerAlive(PlayerAvatar p) { return !IsPlayerDead(p); }

        public static int GetAlivePlayersCount()
        {
            return Players.Count(IsPlayerAlive);
        }

        public static bool AnyPlayerAlive()
        {
            return Players.Any(IsPlayerAlive);
        }

        public static List<PlayerAvatar> AlivePlayers => Players.Where(IsPlayerAlive).ToList();
        public static List<PlayerAvatar> DeadPlayers => Players.Where(IsPlayerDead).ToList();

        /// <summary>
        /// In single player only the local avatar is checked; the list then holds zero or one
        /// entry.
        /// </summary>
        public static List<PlayerAvatar> GetAlivePlayerEventTargets(bool isMultiplayer)
        {
            if (isMultiplayer) return AlivePlayers;

            // This reads LocalPlayer twice, and IsPlayerDead on a null avatar goes through
            // Traverse, so it needs a spawned local player.
            if (IsPlayerAlive(LocalPlayer)) return new List<PlayerAvatar> { LocalPlayer };
            return new List<PlayerAvatar> ();
        }

        public static List<PlayerAvatar> GetDeadPlayerEventTargets(bool isMultiplayer)
        {
            if (isMultiplayer) return DeadPlayers;

            if (IsPlayerDead(LocalPlayer)) return new List<PlayerAvatar> { LocalPlayer };
            return new List<PlayerAvatar> ();
        }

        public static List<PlayerAvatar> GetPlayerEventTargets(bool isMultiplayer)
        {
            // In single player the list holds LocalPlayer even when it is null.
            return isMultiplayer? Players.ToList() : new List<PlayerAvatar>{ LocalPlayer };
        }

        public static bool IsLocalPlayer(PlayerAvatar player)
        {
            // Outside multiplayer, or when an avatar has no PhotonView, it counts as local, so the
            // controller reset in TeleportPlayer still runs.
            return !GameManager.Multiplayer() || player.photonView == null || player.photonView.IsMine;
        }

        public static bool IsMaster
        {
            get
            {
                // Single player is treated as master so host-only logic runs there too.
                return !GameManager.Multiplayer() || PhotonNetwork.IsMasterClient;
            }
        }


        public static void TeleportPlayer(PlayerAvatar player, Vector3 pos) => TeleportPlayer(player, pos, player.transform.rotation);

        public static void TeleportPlayer(PlayerAvatar player, Vector3 pos, Quaternion rot)
        {
            // A held object is released first so it is not dragged along or left attached across
            // the jump.
            PhysGrabber g = player.physGrabber;
            if (g != null)
            {
                g.ReleaseObject(-1, 0.2f);
            }
            // Spawn moves the avatar, but the tumble body, visuals and controller keep their own
            // positions, so the following steps overwrite each one.
            player.Spawn(pos, rot, false);
            // The tumble physics object is moved separately; a failure here is logged and the rest
            // of the teleport still runs.
            try
            {
                PlayerTumble tmbl = Traverse.Create(player).Field<PlayerTumble>("tumble").Value;
                var phys = Traverse.Create(tmbl).Field<PhysGrabObject>("physGrabObject").Value;
                phys.Teleport(pos, rot);
            }
            catch (Exception e)
            {
                Utils.logger.LogWarning($"TeleportPlayer tumble/grab error: {e}");
            }
            player.transform.position = pos;
            player.transform.rotation = rot;
            // Visuals are snapped, and their cached visualPosition is set as well, so they do not
            // lerp over from the old spot.
            player.playerAvatarVisuals.transform.position = pos;
            Traverse.Create(player.playerAvatarVisuals).Field<Vector3>("visualPosition").Value = pos;

            // Only the owning client drives PlayerController, so velocities and cached client or
            // spawn positions are cleared only there.
            if (IsLocalPlayer(player))
            {
                PlayerController c = PlayerController.instance;
                c.CollisionController.ResetFalling();
                // Both velocities and all pending forces are zeroed so no momentum or fall state
                // carries over to the new location.
                c.VelocityRelative = Vector3.zero;
                c.Velocity = Vector3.zero;
                var rb = Traverse.Create(c).Field<Rigidbody>("rb").Value;
                rb.velocity = Vector3.zero;
                rb.position = pos;
                rb.rotation = rot;

                Traverse.Create(c).Field<Vector3>("clientPosition").Value = pos;
                Traverse.Create(c).Field<Vector3>("clientPositionCurrent").Value = pos;

                Traverse.Create(c).Field<Quaternion>("clientRotation").Value = rot;
                Traverse.Create(c).Field<Quaternion>("clientRotationCurrent").Value = rot;

                // The spawn position and rotation are overwritten so any later respawn logic that
                // reads them uses the teleport target.
                Traverse.Create(c).Field<Vector3>("spawnPosition").Value = pos;
                Traverse.Create(c).Field<Quaternion>("spawnRotation").Value = rot;

                Traverse.Create(c).Field<Vector3>("rbVelocityRaw").Value = Vector3.zero;

                Traverse.Create(c).Field<float>("MoveForceAmount").Value = 0f;
                Traverse.Create(c).Field<Vector3>("VelocityImpulse").Value = Vector3.zero;
            }
        }

        public static GameObject SpawnItem(string name, Vector3 spawnPos, Quaternion rot, bool needLog = true)
        {
            Services.ChaosItemManager.SpawnItem item = Services.ServiceProvider.inst.itemManager.GetSpawnItem(name);

            // The master spawns a network room object by prefab path so every client gets it;
            // clients in multiplayer spawn nothing and get null.
            if (SemiFunc.IsMasterClient())
            {
                if (needLog)
                    Utils.logger.LogInfo($"master network spawn item '{item.name}'");

                // This checks item.name but then spawns by item.path, and item is dereferenced
                // before the check, so a missing entry fails earlier.
                if (string.IsNullOrEmpty(item.name))
                {
                    Utils.logger.LogError($"master network spawn item invalid path");
                    return null;
                }
                return PhotonNetwork.InstantiateRoomObject(item.path, spawnPos, rot, 0);
            }
            else if (!SemiFunc.IsMultiplayer())
            {
                if (needLog)
                    Utils.logger.LogInfo($"single mode spawn item '{item.name}'");

                if (item.prefab == null)
                {
                    Utils.logger.LogError($"single mode spawn item invalid prefab");
                    return null;
                }
                return GameObject.Instantiate(item.prefab, spawnPos, rot);
            }
            return null;
        }

        public static void RegisterItemInGame(string assetName)
        {
            if (string.IsNullOrEmpty(assetName)) return;
            // Only asset names starting with "Item " are counted; any other name is ignored
            // without a log.
            if (!assetName.StartsWith("Item ")) return;

            StatsManager manager = StatsManager.instance;
            var dict = manager.itemDictionary;
            // Both the per-run and total purchase counters go up by one, creating the entry at 1
            // if missing.
            if (dict != null && dict.ContainsKey(assetName))
            {
                Utils.logger.LogInfo($"register item");
                if (manager.itemsPurchased.TryGetValue(assetName, out int currCount))
                {
                    manager.itemsPurchased[assetName] = currCount + 1;
                }
                else
                {
                    manager.itemsPurchased[assetName] = 1;
                }
                if (manager.itemsPurchasedTotal.TryGetValue(assetName, out int totalCount))
                {
                    manager.itemsPurchasedTotal[assetName] = totalCount + 1;
                }
                else
                {
                    manager.itemsPurchasedTotal[assetName] = 1;
                }
            }
            else
            {
                Utils.logger.LogWarning($"registering item in game is skipped");
            }

        }

        internal static void ChargeItem(GameObject obj, float delayInSec, int amount = -1)
        {
            if (obj == null) { return; }

            // The battery is looked up on the object or its parents; a missing ItemBattery is not
            // checked before use.
            ItemBattery battery = obj.GetComponentInParent<ItemBattery>();
            CoroutineUtils.StartCoroutine(battery, delayInSec, () =>
            {
                // A negative amount means the battery's current full bar count.
                int val = amount < 0 ? battery.batteryBars : amount;
                bool IsFull = true;
                var t = Traverse.Create(battery);
                PhotonView photonView = t.Field<PhotonView>("photonView").Value;
                // This invokes the private BatteryFullPercentChange through reflection with the
                // bar value and two true flags after the delay.
                t.Method("BatteryFullPercentChange", new object[] { val, IsFull, true }).GetValue();
            });
        }


        /// <summary>
        /// Avoids repeating lastUsedPoint; when it is the only candidate, it is returned anyway
        /// unless disabled.
        /// </summary>
        public static T GetRandomLevelPoint<T>(IEnumerable<T> points, T lastUsedPoint, bool useLastUsedPointIfNoOthers = true, bool needLog = true)
        {
            HashSet<T> ignore = new HashSet<T> { lastUsedPoint };
            T point = GetRandomLevelPoint(points, ignore, needLog);
            // point == null works as the "none found" check only for reference types; for value
            // types default(T) is not null.
            if (point == null && useLastUsedPointIfNoOthers)
            {
                return lastUsedPoint;
            }
            return point;
        }

        public static T GetRandomLevelPoint<T>(IEnumerable<T> points, HashSet<T> pointsToIgnore, bool needLog = true)
        {
            // Nulls and ignored points are dropped; an empty result returns default(T).
            List<T> valid = points.Where(p => p != null && !pointsToIgnore.Contains(p)).ToList();
            if (valid.Count == 0)
            {
                if (needLog)
                    Utils.logger.LogError("can't find points");
                return default(T);
            }

            if (needLog)
                Utils.logger.LogInfo($"found {valid.Count()} valid points of total {points.Count()}");

            if (valid.Count == 1)
            {
                // one option only
                return valid[0];
            }
            return UtilityRandom.GetRandomItemFromList(valid);
        }

        /// <summary>
        /// Returns the nearest tagged object that passes the filter; a null filter keeps all.
        /// Squared distance avoids the square root and keeps the same order.
        /// </summary>
        public static GameObject GetClosestObjectByTag(Vector3 pos, string tag, Func<GameObject, bool> filter, bool needLog = true)
        {
            if (tag == null) return null;
            var objects = GameObject.FindGameObjectsWithTag(tag);
            int objectsCount = objects.Length;
            if (needLog)
                Utils.logger.LogInfo($"GetClosestObjectByTag {tag} found {objectsCount}");
            if (objectsCount == 0) return null;
            if (filter != null) {
                objects = objects.Where(filter).ToArray();
                objectsCount = objects.Length;
                if (needLog)
                    Utils.logger.LogInfo($"GetClosestObjectByTag filtered size {objectsCount}");
            }
            // This repeated check handles a filter that removed everything.
            if (objectsCount == 0) return null;
            if (objectsCount == 1) return objects[0];
            GameObject closest = objects[0];
            float minSqrDist = (pos - closest.transform.position).sqrMagnitude;
            for (int i = 1; i < objectsCount; i++)
            {
                GameObject obj = objects[i];
                float curSqrDist = (pos - obj.transform.position).sqrMagnitude;
                if (curSqrDist < minSqrDist)
                {
                    closest = obj; minSqrDist = curSqrDist;
                }
            }
            return closest;
        }

        public static ValuableObject GetClosestValuableObject(Vector3 pos, Func<ValuableObject, bool> filter, bool needLog = true)
        {
            var objects = GameObject.FindObjectsOfType<ValuableObject>();
            int objectsCount = objects.Length;
            if (needLog)
                Utils.logger.LogInfo($"GetClosestValuableObject found {objectsCount}");
            if (objectsCount == 0) return null;
            if (filter != null) {
                objects = objects.Where(filter).ToArray();
                objectsCount = objects.Length;
                if (needLog)
                    Utils.logger.LogInfo($"GetClosestValuableObject filtered size {objectsCount}");
            }
            if (objectsCount == 0) return null;
            if (objectsCount == 1) return objects[0];
            ValuableObject closest = objects[0];
            float minSqrDist = (pos - closest.transform.position).sqrMagnitude;
            for (int i = 1; i < objectsCount; i++)
            {
                ValuableObject obj = objects[i];
                float curSqrDist = (pos - obj.transform.position).sqrMagnitude;
                if (curSqrDist < minSqrDist)
                {
                    closest = obj; minSqrDist = curSqrDist;
                }
            }
            return closest;
        }

        public static GameObject GetClosestCart(Vector3 pos)
        {
            // Cart-tagged objects count only if a PhysGrabCart is on them or a parent, which skips
            // tagged child parts of other objects.
            return GetClosestObjectByTag(pos, "Cart", item => item.GetComponentInParent<PhysGrabCart>() != null);
        }

        public static GameObject[] GetObjectsByTag(string tag, Func<GameObject, bool> filter, bool needLog = true)
        {
            if (tag == null) return new GameObject[0];
            var objects = GameObject.FindGameObjectsWithTag(tag);
            int objectsCount = objects.Length;
            if (needLog)
                Utils.logger.LogInfo($"GetObjectsByTag found {objectsCount}");
            if (objectsCount == 0) return new GameObject[0];
            if (filter != null)
            {
                objects = objects.Where(filter).ToArray();
                objectsCount = objects.Length;
                if (needLog)
                    Utils.logger.LogInfo($"GetObjectsByTag filtered size {objectsCount}");
            }
            return objects;
        }

        public static GameObject[] GetCarts()
        {
            return GetObjectsByTag("Cart", item => item.GetComponentInParent<PhysGrabCart>() != null);
        }

        public static List<PhysGrabInCart.CartObject> GetCartItems(GameObject cart)
        {
            var physCart = cart.GetComponentInParent<PhysGrabCart>();
            // Returns null rather than an empty list on any failure, so callers must check for
            // null.
            if (physCart == null) { Utils.logger.LogWarning("can't find PhysGrabCart"); return null; }

            var physGrabCart = physCart.physGrabInCart;
            if (physGrabCart == null) { Utils.logger.LogWarning("can't find PhysGrabCart"); return null; }

            // This is the cart's live private list, not a copy, so changing it changes cart state.
            var inCartObjects = Traverse.Create(physGrabCart).Field<List<PhysGrabInCart.CartObject>>("inCartObjects").Value;
            if (inCartObjects == null) { Utils.logger.LogWarning("inCartObjects null"); return null; }
            return inCartObjects;
        }

        public static Enemy[] GetEnemies()
        {
            return GameObject.FindObjectsOfType<Enemy>();
        }

        public static Enemy GetClosestEnemy(Vector3 pos)
        {
            var enemies = GameObject.FindObjectsOfType<Enemy>();
            int enemiesCount = enemies.Length;
            Utils.logger.LogInfo($"found {enemiesCount} enemies");
            if (enemiesCount == 0) return null;
            if (enemiesCount == 1) return enemies[0];
            Enemy closestEnemy = enemies[0];
            float minSqrDist = (pos - closestEnemy.transform.position).sqrMagnitude;
            for (int i = 1; i < enemiesCount; i++)
            {
                Enemy enemy = enemies[i];
                float curSqrDist = (pos - enemy.transform.position).sqrMagnitude;
                if (curSqrDist < minSqrDist)
                {
                    closestEnemy = enemy; minSqrDist = curSqrDist;
                }
            }
            return closestEnemy;
        }

        public static void ActivateTumble(PlayerTumble tumble, PlayerAvatar p, Vector3 force, float rotatePower)
        {
            tumble.TumbleSet(true, false, false);
            tumble.TumbleForce(force);
            tumble.TumbleTorque(tumble.transform.right * rotatePower);
            try
            {
                Traverse.Create(tumble).Method("BreakFree", new object[] { p.localCamera.transform.forward }).GetValue();
            }
            catch (Exception e)
            {
                Utils.logger.LogError($"BreakFree error: {e}");
            }
        }

        public static ExtractionPoint GetCurrentExtractionPoint()
        {
            return Traverse.Create(RoundDirector.instance).Field<ExtractionPoint>("extractionPointCurrent").Value;
        }

        public static Dictionary<RoomVolume, List<LevelPoint>> GetLevelPointsByRoom(bool excludePlayerRooms)
        {
            var dict = new Dictionary<RoomVolume, List<LevelPoint>>();
            List<LevelPoint> points = SemiFunc.LevelPointsGetAll();
            // Points inside occupied rooms are fetched once and skipped, so events land away from
            // players.
            List<LevelPoint> playerRoomPoints = excludePlayerRooms ? SemiFunc.LevelPointsGetInPlayerRooms() : new List<LevelPoint>();
            // A null list from the game gives an empty dictionary, not an exception.
            if (points == null) { return dict; }
            foreach (var point in points)
            {
                if (point == null) continue;
                if (excludePlayerRooms && playerRoomPoints.Contains(point))
                    continue;
                if (!dict.TryGetValue(point.Room, out var roomPoints))
                {
                    roomPoints = new List<LevelPoint>();
                    dict[point.Room] = roomPoints;
                }
                roomPoints.Add(point);
            }
            return dict;
        }

        public static List<LevelPoint> GetLevelPoints(bool excludePlayerRooms)
        {
            // Unlike GetLevelPointsByRoom, this has no null guard; a null list throws when
            // filtered.
            var points = SemiFunc.LevelPointsGetAll();
            if (excludePlayerRooms)
            {
                var playerRoomPoints = SemiFunc.LevelPointsGetInPlayerRooms();
                return points.Where(p => !playerRoomPoints.Contains(p)).ToList();
            }
            return points;
        }

        public static Vector3 GetPlayerSpawnPoint()
        {
            var playerSpawnPoints = UnityEngine.Object.FindFirstObjectByType<SpawnPoint>();
            // Throws when no SpawnPoint exists, since the result is not null-checked.
            return playerSpawnPoints.transform.position;
        }

        public static Vector3[] GetPlayerSpawnPoints()
        {
            var playerSpawnPoints = UnityEngine.Object.FindObjectsOfType<SpawnPoint>();
            return playerSpawnPoints.Where(p => p.transform != null).Select(p => p.transform.position).ToArray();
        }

        /// <summary>
        /// Returns start itself when no candidate point is farther than 0, e.g. an empty list or
        /// all players in every room.
        /// </summary>
        public static Vector3 GetFreeOfPlayersFarPointFrom(Vector3 start)
        {
            var points = GetLevelPoints(true);
            Vector3 furthestPoint = start;
            float maxDistance = 0;

            foreach (var point in points)
            {
                float distance = (point.transform.position - start).sqrMagnitude;
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    furthestPoint = point.transform.position;
                }
            }

            return furthestPoint;
        }

        /// <summary>
        /// Despite the name, this searches level points outside player rooms, not SpawnPoint
        /// objects; with none it returns start.
        /// </summary>
        public static Vector3 GetClosestSpawnPointTo(Vector3 start)
        {
            var points = GetLevelPoints(true);
            Vector3 closestPoint = start;
            float minDistance = float.MaxValue;

            foreach (var point in points)
            {
                float distance = (point.transform.position - start).sqrMagnitude;
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestPoint = point.transform.position;
                }
            }

            return closestPoint;
        }

        public static void SendTruckChatMessage(string message)
        {
            var truckText = TruckScreenText.instance;
            if (truckText == null){ Utils.logger.LogWarning($"TruckScreenText null"); return; }
            // The arrow tokens wrap the text for the truck screen's formatting; the empty first
            // argument is passed as is.
            truckText.MessageSendCustom("", "{arrowright}" + message + "{arrowleft}", 0);
        }

        public static void SendPlayerTTS(string message, bool crouching)
        {
            var player = LocalPlayer; if (player == null) return;
            // Speech is sent in the current locale's TTS code through the avatar's private method.
            Traverse.Create(player).Method("ChatMessageSpeak", new object[] { message, crouching, LocalizationManager.instance.TTSLocaleGetCode() }).GetValue();
        }

        public static void ShowUIMessage(string message)
        {
            var missionUI = MissionUI.instance;
            if (missionUI == null) { Utils.logger.LogWarning($"MissionUI null"); return; }
            // Shown in magenta for 5 seconds.
            missionUI.MissionText(message, Color.magenta, Color.magenta, 5f);
        }

        public static ItemEquippable GetGrabbedItem(PhysGrabber grabber)
        {
            if (grabber == null) return null;
            try
            {
                // Returns null if nothing is held or the held object is not equippable; reflection
                // errors are logged, not thrown.
                var physGrabObject = Traverse.Create(grabber).Field<PhysGrabObject>("grabbedPhysGrabObject").Value;
                if (physGrabObject == null)
                    return null;
                return physGrabObject.GetComponent<ItemEquippable>();
            }
            catch (Exception e)
            {
                Utils.logger.LogWarning($"grabber {e}");
            }

            return null;
        }
    }
}
