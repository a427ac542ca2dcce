/*
 * Overrides the local player's gravity for a duration. Execute registers a per-update handler
 * that, while IsActive is set, keeps writing the requested gravity into
 * PlayerController.CustomGravity and its private playerOriginalCustomGravity field. A timer keyed
 * by Id later clears IsActive and writes back the values saved when the override began. ForceEnd
 * finishes that timer early, so ending early restores the values the same way.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using ModHelper;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;
using static REPO_standalone.Services.ServiceProvider;
using Object = System.Object;

namespace REPO_standalone.Commands;

internal class SetCustomPlayerGravity : IRepoStandaloneCommand, IForceEnd
{
	public string Id => "set_player_gravity";
	public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
	public bool IsActive { get; private set; } = false;

	/// <summary>
	/// These two values are restored by the finish action. 20 is used if they were never captured.
	/// </summary>
	private float oldCustomGravity = 20;
	private float oldPlayerGravity = 20;
	/// <summary>
	/// Holds the gravity from the previous call. It starts at 0, so a first call that asks for
	/// gravity 0 counts as a repeat.
	/// </summary>
	private float currentGravity = 0;

	public bool Execute(IEnumerable<string> args)
	{
		var argsList = new CommandArgsReaderWrapper(args);

		var duration = argsList.ReadFloat();

		var gravity = argsList.ReadFloat();

		// The handler is stored under Id, so repeated calls keep one handler instead of stacking
		// them.
		inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

		var timerTaskData = new TimerTaskData()
		{
			id = Id,
			durationInSec = duration,
			finishAction = () =>
			{
				IsActive = false;
				Utils.logger.LogInfo($"{Id} ends");
				var playerController = PlayerController.instance;

				if (playerController != null)
				{
					playerController.CustomGravity = oldCustomGravity;
					Traverse.Create(playerController).Field<float>("playerOriginalCustomGravity").Value = oldPlayerGravity;
				}
				else
				{
					Utils.logger.LogWarning($"{Id}->ForceEnd PlayerController null");
				}
			}
		};

		// A repeat of the last gravity value goes through AppendTimerTask. A different value uses
		// NewTimerTask instead.
		if (gravity == currentGravity)
		{
			inst.scheduleManager.AppendTimerTask(timerTaskData, false);
		}
		else
		{
			inst.scheduleManager.NewTimerTask(timerTaskData, false);
		}

		currentGravity = gravity;

		// Saving and anti-gravity cancelling happen only when the override starts. Later calls
		// during the same period only change currentGravity and the timer.
		if (!IsActive)
		{
			IsActive = true;

			var playerController = PlayerController.instance;
			if (playerController == null)
			{
				Utils.logger.LogWarning($"{Id}->Execute PlayerController null");
				return false;
			}

			var antiGravField = Traverse.Create(playerController).Field<float>("antiGravityTimer");
			var value = antiGravField.Value;
			// A running anti-gravity effect is ended so it doesn't act alongside the custom
			// gravity.
			if (value > 0)
			{
				playerController.AntiGravity(0);
			}
			// If the player already has the requested gravity, nothing is saved and the earlier
			// saved values, or the defaults of 20, stay in place.
			if (currentGravity != playerController.CustomGravity)
			{
				oldCustomGravity = playerController.CustomGravity;
				oldPlayerGravity = Traverse.Create(playerController).Field<float>("playerOriginalCustomGravity").Value;
			}
		}
		return true;
	}

	private void OnUpdate(object sender, float dtInSec)
	{
		if (!IsActive)
		{
			return;
		}

		var playerController = PlayerController.instance;

		// Both fields are rewritten only when CustomGravity differs, so a change made elsewhere is
		// undone on the next update.
		if (playerController != null && playerController.CustomGravity != currentGravity)
		{
			playerController.CustomGravity = currentGravity;
			Traverse.Create(playerController).Field<float>("playerOriginalCustomGravity").Value = currentGravity;
		}
	}

	public void ForceEnd()
	{
		inst.scheduleManager.FinishImmediatlyTimerTask(Id);
	}
}
