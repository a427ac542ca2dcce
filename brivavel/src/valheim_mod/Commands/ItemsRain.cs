/*
 * Drops random items from a '|'-separated list around the player for a limited time. Execute
 * stores range, period and item list in fields and calls StartRain. StartRain starts a periodic
 * spawn task and a timer under the same id, and when the timer ends it stops the periodic task.
 */
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace valheim_mod.Commands
{
	public class ItemsRain : IConsoleCommand
	{
		private int maxRange;
		private float rangePeriod;
		private int rangeSpawnHeight;
		private string[] itemsArr;

		public virtual string Id
		{
			get { return "items_rain"; }
		}

		public virtual bool Execute(IEnumerable<string> args)
		{
			var reader = args?.GetEnumerator();
			int duration = CommandsArgsReader.ReadInt(reader, 60);
			// Defaults: duration 60 s, range 30, period 1 s; height is always 13.
			maxRange = CommandsArgsReader.ReadInt(reader, 30);
			rangePeriod = CommandsArgsReader.ReadFloat(reader, 1);
			string items = CommandsArgsReader.ReadString(reader, "");
			rangeSpawnHeight = 13;

			itemsArr = items.Split('|');

			StartRain(duration);
			return true;
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			return true;
		}

		protected void SpawnItem(string itemName, Vector3 pos)
		{
			GameObject.Instantiate(ZNetScene.instance.GetPrefab(itemName), pos, Quaternion.identity);
		}

		public static Vector3 GetPointOfSphere(Vector3 basePos, int height, float radius)
		{
			// onUnitSphere is scaled by radius and then y is replaced, so x and z fall in
			// -radius..radius and the point is always height above basePos; with radius 30 and
			// height 13 the offset is (x, 13, z).
			Vector3 random = UnityEngine.Random.onUnitSphere * radius;
			random.y = height;
			return basePos + random;
		}

		protected void SpawnRandomItem(int maxRange, int height)
		{
			try
			{
				var itemName = UtilityRandom.GetRandomItemFromList(itemsArr);
				var spawnPos = GetPointOfSphere(GameProxy.CurrentPlayer.transform.position, height, maxRange);
				SpawnItem(itemName, spawnPos);
			}
			catch (Exception ex)
			{
				LoggerFactory.Logger.Log($"Spawn items rain error: {ex}");
			}
		}

		protected void InitRangeTask(string id, int max, float period, int height)
		{
			// A running task is kept, so a repeat call neither restarts it nor changes its
			// captured range and height; itemsArr is read on each tick, though, so a new item list
			// takes effect at once.
			if (!GameProxy.ScheduleManager.IsTaskExists(id))
			{
				var rangeTask = new PeriodicTaskData()
				{
					id = id,
					periodInSec = period,
					periodicAction = () => { SpawnRandomItem(max, height); }
				};

				GameProxy.ScheduleManager.NewPeriodicTask(rangeTask);
			}
		}

		public void StartRain(int duration)
		{
			LoggerFactory.Logger.Log($"Start rain for {duration}");
			InitRangeTask(Id, maxRange, rangePeriod, rangeSpawnHeight);

			var finishTask = new TimerTaskData()
			{
				id = Id,
				durationInSec = duration,
				finishAction = () =>
				{
					GameProxy.ScheduleManager.FinishImmediatlyPeriodicTask(Id);
					LoggerFactory.Logger.Log("Rain is finished");
				}
			};

			GameProxy.ScheduleManager.AppendTimerTask(finishTask);
		}
	}
}
