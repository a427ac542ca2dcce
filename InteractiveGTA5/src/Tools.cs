/*
 * Shared static helpers for the mod: logging through a buffered file logger, invariant-culture
 * number parsing, helper initialisation, and tracking of spawned entities for later removal.
 * Spawned peds, vehicles and props are added to near-range or long-range lists. OnUpdate checks
 * every list once per 5 seconds and deletes entries that are farther from the player than 300 or
 * 600 units. It also drops entries that no longer exist. Count-based trimming removes the oldest
 * entries, and PeriodicAction offers a separate reusable timer.
 */
using GTA;
using GTA.Native;
using GTA.Math;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Drawing;

namespace InteractiveGTA5
{
	public class Tools
	{
		/// <summary>
		/// Seeded with the current millisecond, so there are only 1000 possible seeds.
		/// </summary>
		public static Random rnd = new Random(DateTime.Now.Millisecond);
		private const float removeRange = 300;
		private const float removeRangeLong = 600;
		/// <summary>
		/// Entities in the near lists are deleted beyond removeRange, and entities in the long
		/// lists beyond removeRangeLong. Every list is ordered oldest first.
		/// </summary>
		private static readonly List<Entity> isNeedMarkRemoveVeh = new List<Entity>(30);
		private static readonly List<Entity> isNeedMarkRemoveLongVeh = new List<Entity>(30);
		private static readonly List<Entity> isNeedMarkRemovePed = new List<Entity>(30);
		private static readonly List<Entity> isNeedMarkRemoveLongPed = new List<Entity>(30);
		private static readonly List<Entity> isNeedMarkRemoveProp = new List<Entity>(30);
		private static readonly List<Entity> isNeedMarkRemoveLongProp = new List<Entity>(30);
		/// <summary>
		/// Vehicles the player has used, checked at the long range and trimmed to the newest 20 by
		/// CheckPlayerVehDespawnTrackList.
		/// </summary>
		private static readonly List<Entity> isNeedMarkPlayerVeh = new List<Entity>(30);

		private const float checkPeriod = 5f;
		/// <summary>
		/// Seconds accumulated since the last cleanup pass in OnUpdate.
		/// </summary>
		private static float lastTime = 0;

		private const string LOG_FNAME = "latest_log.txt";
		private static readonly string logFolder = Path.Combine("scripts", "ChaosTricksStoryMod");
		private static readonly string logPath = Path.Combine(logFolder, LOG_FNAME);
		public static readonly ModHelper.BufferedLogger logger = new ModHelper.BufferedLogger(logFolder, LOG_FNAME, false, 50);
		/// <summary>
		/// Remaining budget of LimitedOnUpdateLogError; nothing shown here resets it.
		/// </summary>
		private static int logUpdateCount = 5;
		public static float ScaleCoeffFPS
		{
			get
			{
				// The value is 60 divided by the frame rate, capped at 1. At 30 FPS it is 2,
				// capped to 1; at 120 FPS it is 0.5. This keeps per-frame forces from growing as
				// frames get more frequent.
				float c = 60f / Game.FPS;
				return c > 1f ? 1f : c; 
			}
		}

		#region loging
		public static void Log(string text)
		{
			logger.Log(text);
		}
		public static void LogInfo(string text)
		{
			logger.LogInfo(text);
		}
		public static void LogWarning(string text)
		{
			logger.LogWarning(text);
		}
		public static void LogError(string text)
		{
			logger.LogError(text);
		}
		public static void LimitedOnUpdateLogError(string text)
		{
			// Only the first five calls write anything, which keeps a per-frame error from
			// flooding the log.
			if (logUpdateCount <= 0) return;
			logger.LogError(text);
			logUpdateCount--;
		}

		// отображает данные на экране
		public static void LogUI(string s)
		{
			// Shows the text as an on-screen subtitle for 2500 milliseconds.
			GTA.UI.Screen.ShowSubtitle(s, 2500);
		}
		public static void LogClear()
		{
			FileInfo logFInfo = new FileInfo( logPath );
			// The log is cleared only when the file already exists and is larger than 200000
			// bytes.
			if ( logFInfo.Exists && logFInfo.Length > 200000 )
				logger.LogClear();

		}

		#endregion

		// получение значений из консоли
		public static bool ParseFloat(string source, out float result, bool isLog = true)
		{
			// NumberStyles.Number with the invariant culture accepts "1.5" and treats a comma as a
			// group separator, so "1,500" parses as 1500. On failure the result is 0.
			if (float.TryParse(source, NumberStyles.Number, CultureInfo.InvariantCulture, out result))
			{
				if (isLog) Tools.Log($"parsed number = {result}");
				return true;
			}
			if (isLog) Tools.Log("parse number is failed from source '" + source + "'");
			return false;
		}

		// получение значений из консоли
		public static bool ParseInt(string source, out int result, bool isLog = true)
		{
			// NumberStyles.Integer allows surrounding whitespace and a leading sign, but no
			// separators or decimals.
			if (int.TryParse(source, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
			{
				if (isLog) Tools.Log($"parsed number = {result}");
				return true;
			}
			if (isLog) Tools.Log("parse number is failed from source '" + source + "'");
			return false;
		}

		public static void InitTools()
		{
			// Errors from helper initialisation are logged rather than rethrown, so a failure
			// leaves later helpers uninitialised.
			try
			{
				HelperPeds.Init();
				HelperVehicles.Init();
				HelperWeapons.Init();
			}
			catch (Exception ex)
			{
				Log($"tools init err: {ex}");
			}
		}

		#region debug
		/// <summary>
		/// The debug helpers have empty bodies, so calls to them have no effect.
		/// </summary>
		public static void Debug(string msg, int time = 1500)
		{
		}
		public static void DebugLog(string msg)
		{
		}
		public static void DebugLight(Entity unit, System.Drawing.Color color, int time = 2000)
		{
		}
		public static void DebugOnUpdate(float dt)
		{
		}
		#endregion

		public static void OnUpdate(float dt)
		{
			#region debug
			DebugOnUpdate(dt);
			#endregion

			// Time is added until it reaches checkPeriod. The next call then runs cleanup instead
			// of adding, and the overshoot is dropped. With dt 1, cleanup runs on every sixth
			// call.
			if (lastTime < checkPeriod)
			{
				lastTime += dt;
				return;
			}
			lastTime = 0f;

			#region delete objects
			SafeRemoveAtRangeOrInvalid(isNeedMarkRemovePed, removeRange);
			SafeRemoveAtRangeOrInvalid(isNeedMarkRemoveLongPed, removeRangeLong);
			SafeRemoveAtRangeOrInvalid(isNeedMarkRemoveVeh, removeRange);
			SafeRemoveAtRangeOrInvalid(isNeedMarkRemoveLongVeh, removeRangeLong);
			SafeRemoveAtRangeOrInvalid(isNeedMarkRemoveProp, removeRange);
			SafeRemoveAtRangeOrInvalid(isNeedMarkRemoveLongProp, removeRangeLong);
			//всегда проверяем, чтоб был контроль над машинами игрока, которых он хоть раз водил
			SafeRemoveAtRangeOrInvalid(isNeedMarkPlayerVeh, removeRangeLong);
			#endregion
		}

		private static void RemoveAtRangeOrInvalid(List<Entity> items, float range)
		{
			Ped player = Game.Player.Character;
			// Iterating from the end lets RemoveAt run without skipping the following item.
			for (int i = items.Count - 1; i >= 0; i--)
			{
				Entity item = items[i];
				// Null, zero-handle or vanished entities are only dropped from the list, not
				// deleted.
				if (!IsValidSpawnedEntity(item) || !item.Exists())
				{
					items.RemoveAt(i);
				}
				else
				{
					// A range of 0 or less deletes every valid entity in the list.
					if (range <= 0 || !item.IsInRange(player.Position, range))
					{
						HelperEntities.SafeDelete(item);
						Tools.DebugLog("triggered remove by range");
						items.RemoveAt(i);
					}
				}
			}
		}

		public static void SafeRemoveAtRangeOrInvalid(List<Entity> items, float range)
		{
			try { RemoveAtRangeOrInvalid(items, range); }
			catch (Exception ex) { DebugLog($"ERROR SafeRemoveAtRange: {ex}"); }
		}

		const int ENTITY_WORLD_SAFE_LIMIT_OFFSET = 20;
		public static bool IsCanSpawnVeh()
		{
			// Spawning is allowed only while at least 20 slots of world capacity remain. The same
			// margin applies to peds and props.
			return World.VehicleCount <= World.VehicleCapacity - ENTITY_WORLD_SAFE_LIMIT_OFFSET;
		}
		public static bool IsCanSpawnPed()
		{
			return World.PedCount <= World.PedCapacity - ENTITY_WORLD_SAFE_LIMIT_OFFSET;
		}
		public static bool IsCanSpawnProp()
		{
			return World.PropCount <= World.PropCapacity - ENTITY_WORLD_SAFE_LIMIT_OFFSET;
		}

		public static bool IsValidSpawnedEntity(Entity entity)
		{
			return entity != null && entity.Handle != 0;
		}

		public static void SafeRemoveLimitFromStart(List<Entity> items, int max, bool isIgnorePlayerOwn = false)
		{
			// Deletes entries from the front until only max remain. When isIgnorePlayerOwn is set,
			// the player's current and last vehicle are kept. removedCount counts those kept
			// entries and is also the index of the next candidate. i - removedCount is the number
			// deleted so far. Example: 5 items, max 2, with item 0 as the player's car. That car
			// is skipped, the next three are deleted, and the car plus one item remain.
			if (max < 0) max = 0;
			int removeCount = items.Count - max;
			if (removeCount <= 0) return; //ничего удалять не нужно
			Log($"to remove {removeCount} from {items.Count}");
			try
			{
				Vehicle currVeh = isIgnorePlayerOwn ? Game.Player.Character.CurrentVehicle : null;
				Vehicle lastVeh = isIgnorePlayerOwn ? Game.Player.Character.LastVehicle : null;
				int listCurrSize = items.Count;
				int removedCount = 0;
				// The second condition stops the loop if every remaining entry has been skipped.
				for (int i = 0; i - removedCount < removeCount && removedCount < listCurrSize; i++)
				{
					Entity item = items[removedCount];
					if (isIgnorePlayerOwn)
						if (item == currVeh || item == lastVeh)
						{
							removedCount++;
							continue;
						}
					Log($"  {item.Handle}");
					HelperEntities.SafeDelete(item);
					items.RemoveAt(removedCount);
				}
			}
			catch (Exception ex) { DebugLog($"ERROR SafeRemoveLimitFromStart: {ex}"); }
		}

		private static int GetLimitForList(int countToRemove, int listSize)
		{
			// Returns the size to keep. A list of 10 with 3 to remove keeps 7; a list of 2 with 3
			// to remove keeps 0.
			if (listSize > countToRemove) return listSize - countToRemove;
			return 0;
		}

		private static void InnerForceRemove(List<Entity> nearRangeTargets, List<Entity> longRangeTargets, int countToRemove, bool isIgnorePlayerOwn)
		{
			// countToRemove applies to each list separately, so up to n entries can go from each
			// of the two lists.
			SafeRemoveLimitFromStart(nearRangeTargets, GetLimitForList(countToRemove, nearRangeTargets.Count), isIgnorePlayerOwn);
			SafeRemoveLimitFromStart(longRangeTargets, GetLimitForList(countToRemove, longRangeTargets.Count), isIgnorePlayerOwn);
		}

		public static void ForceRemovePedsByCount(int n)
		{
			InnerForceRemove(isNeedMarkRemovePed, isNeedMarkRemoveLongPed, n, false);
		}
		public static void ForceRemoveVehiclesByCount(int n)
		{
			InnerForceRemove(isNeedMarkRemoveVeh, isNeedMarkRemoveLongVeh, n, true);
		}
		public static void ForceRemovePropByCount(int n)
		{
			InnerForceRemove(isNeedMarkRemoveProp, isNeedMarkRemoveLongProp, n, false);
		}

		public static void SafeRemoveAll<T>(List<T> entityList) where T : Entity
		{
			if (entityList == null) return;
			try
			{
				DebugLog($"SafeRemoveAll to delete: {entityList.Count}");
				// Clearing happens in its own try, so the list is emptied even if a deletion
				// throws.
				foreach (T ent in entityList) HelperEntities.SafeDelete(ent);
			}
			catch (Exception ex) { DebugLog($"ERROR SafeRemoveAll: {ex}"); }
			try { entityList.Clear(); }
			catch (Exception ex) { DebugLog($"ERROR SafeRemoveAll at clearing stage: {ex}"); }
		}

		public static void SafeRemoveAllVehiclesAndPeds()
		{
			SafeRemoveAll(isNeedMarkRemovePed);
			SafeRemoveAll(isNeedMarkRemoveLongPed);
			SafeRemoveAll(isNeedMarkRemoveVeh);
			SafeRemoveAll(isNeedMarkRemoveLongVeh);
			SafeRemoveAll(isNeedMarkRemoveProp);
			SafeRemoveAll(isNeedMarkRemoveLongProp);
			SafeRemoveAll(isNeedMarkPlayerVeh);
		}

		public static void AddVehToDespawnTrackList(Vehicle veh)
		{
			isNeedMarkRemoveVeh.Add(veh);
		}

		public static void AddVehToLongDespawnTrackList(Vehicle veh)
		{
			isNeedMarkRemoveLongVeh.Add(veh);
		}

		public static void AddPlayerVehToDespawnTrackList(Vehicle veh)
		{
			isNeedMarkPlayerVeh.Add(veh);
		}

		public static void RemovePlayerVehFromDespawnTrackList(Vehicle veh)
		{
			isNeedMarkPlayerVeh.Remove(veh);
		}

		public static void CheckPlayerVehDespawnTrackList()
		{
			// Keeps the 20 newest player vehicles and never deletes the current or last vehicle.
			SafeRemoveLimitFromStart(isNeedMarkPlayerVeh, ENTITY_WORLD_SAFE_LIMIT_OFFSET, true);
		}

		public static void AddPedToDespawnTrackList(Ped ped)
		{
			isNeedMarkRemovePed.Add(ped);
		}

		public static void AddPedToLongDespawnTrackList(Ped ped)
		{
			isNeedMarkRemoveLongPed.Add(ped);
		}
		public static void AddPropToDespawnTrackList(Prop prop)
		{
			isNeedMarkRemoveProp.Add(prop);
		}

		public static void AddPropToLongDespawnTrackList(Prop prop)
		{
			isNeedMarkRemoveLongProp.Add(prop);
		}
	}

	/// <summary>
	/// Calls an action once the time accumulated through OnTick exceeds the period, then starts
	/// counting from zero again.
	/// </summary>
	public class PeriodicAction
	{
		private readonly float checkPeriod = 0;
		private float lastCheckTime = 0;

		public delegate void DoAction();
		private readonly DoAction onTickAction;

		public PeriodicAction(float period, DoAction action)
		{
			onTickAction = action;
			checkPeriod = period;
			lastCheckTime = 0;
		}
		public void OnTick(float dt)
		{
			lastCheckTime += dt;
			// The comparison is strict and the overshoot is discarded. With period 1 and dt 0.5,
			// the action fires on every third tick.
			if (lastCheckTime > checkPeriod)
			{
				lastCheckTime = 0;
				onTickAction?.Invoke();
			}
		}
	}
}
