using System;
using System.Collections.Generic;
using ModHelper;
using Photon.Pun;
using Photon.Realtime;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Services;
using REPO_standalone.Services.Implementations;
using REPO_standalone.Wrappers;
using UnityEngine;
using static REPO_standalone.Services.ServiceProvider;

namespace REPO_standalone.Commands;
internal class SpawnItemsFromPlayer : IRepoStandaloneCommand, INetworkCommand
{
	public string Id => "spawn_items_from_player";
	public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

	public bool Execute(IEnumerable<string> args)
	{
		return Execute(args, GameUtils.LocalPlayer);
	}

	public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer)
	{
		var argsList = new CommandArgsReaderWrapper(args);
		var rawItemOrList = argsList.ReadString();
		var duration = argsList.ReadFloat();
		var period = argsList.ReadFloat();
		var height = argsList.ReadFloat();

		var backOffset = argsList.ReadFloat();

		var forcePower = argsList.ReadFloat();


		string groubName = null;
		string itemName = null;

		// A group name picks a random drop on every spawn. Otherwise one item path is parsed once
		// and reused.
		var isGroup = inst.commandListArgManager.IsSimpeGroup(rawItemOrList);
		if (isGroup)
		{
			groubName = rawItemOrList;
		}
		else
		{
			itemName = CommandArgsReaderWrapper.ParseItemPath(rawItemOrList);
		}



		// The task id includes the player's view id, so each player has a separate spawner and a
		// repeat call for the same player reuses its id.
		var taskID = $"{Id}_{targetPlayer.photonView.ViewID}";

		inst.scheduleManager.NewPeriodicTask(new PeriodicTaskData()
		{
			id = taskID,
			periodicAction = () =>
			{
				// The transform is captured rather than a position, so each spawn follows where
				// the player is at that moment.
				PeriodicSpawn(targetPlayer.transform, isGroup, height,
				backOffset, forcePower,
				itemName, groubName);
			},
			periodInSec = period
		}, false);


		inst.scheduleManager.AppendTimerTask(new TimerTaskData
		{
			id = taskID,
			durationInSec = duration,
			finishAction = () =>
			{
				// When the duration ends, the periodic spawner with the same id is removed.
				inst.scheduleManager.RemovePeriodicTask(taskID);
			}
		}, true);

		return true;
	}

	void PeriodicSpawn(Transform trans,
		bool isGroup, float height,
		float backOffset, float forcePower,
		string itemName, string groupName)
	{

		// The item appears above the player and behind them. Example: player at (0,0,0) facing +z,
		// height 2, backOffset 1 gives (0,2,-1).
		var startPos = trans.position + new Vector3(0, height, 0);
		startPos -= trans.forward.normalized * backOffset;
		var gameObject = GameUtils.SpawnItem(isGroup ? inst.commandListArgManager.GetRandomDropFromSimpleGroup(groupName) : itemName,
											startPos, Quaternion.identity,
											false);

		if (gameObject == null)
		{
			Utils.logger.LogWarning("spawned item null object. Ignoring activating / force moving.");
			return;
		}

		ActivateItem(gameObject);

		var rigidbody = gameObject.GetComponentInChildren<Rigidbody>();
		var script = gameObject.GetComponentInChildren<MonoBehaviour>();

		// The coroutine runs on the item's own script, so it stops if the item is destroyed. Items
		// without a script are neither pushed nor have their impact fields changed.
		if (script == null)
		{
			Utils.logger.LogWarning("spawned item hasn't a script to start delayed task");
			return;
		}
		script.StartCoroutine(MoveItem(rigidbody, trans, forcePower));

		var impact = gameObject.GetComponentInChildren<PhysGrabObjectImpactDetector>();
		if (impact != null)
		{
			// The impact fields are changed one frame after spawn so they overwrite the values set
			// while spawning, leaving the item breakable.
			CoroutineUtils.StartCoroutineInFrames(impact, 1, () =>
			{
				impact.destroyDisable = false;
				var traverse = HarmonyLib.Traverse.Create(impact);
				traverse.Field<bool>("isIndestructible").Value = false;
				traverse.Field<float>("indestructibleSpawnTimer").Value = 0;
				traverse.Field<bool>("destroyDisableTeleport").Value = false;
				traverse.Field<bool>("indestructibleBreakEffects").Value = false;
			});
		}
	}
	IEnumerator<object> MoveItem(Rigidbody rb, Transform trans, float forcePower)
	{
		// Waits one frame after spawn, then gives three impulses 0.2 s apart. Each impulse pushes
		// backward from the player's current facing and adds a random spin of magnitude up to 2.
		yield return null;

		var forwardVec = -trans.forward.normalized * forcePower;
		for (int i = 0; i < 3; ++i)
		{
			rb.AddTorque(UnityEngine.Random.insideUnitSphere * 2f, ForceMode.Impulse);
			rb.AddForce(forwardVec, ForceMode.Impulse);
			yield return new WaitForSeconds(0.2f);
		}
	}

	void ActivateItem(GameObject obj)
	{
		var toggle = obj.GetComponent<ItemToggle>();
		if (toggle == null)
		{
			return;
		}

		// The item is switched on one frame after spawn rather than immediately.
		CoroutineUtils.StartCoroutineInFrames(toggle, 1, () =>
		{
			toggle.ToggleItem(true, -1);
		});
	}
}
