/*
 * Turns off player aiming for a number of seconds by writing the game InputManager's private
 * disableAimingTimer field through Harmony's Traverse. Execute adds the new duration to any time
 * still left, and ForceEnd sets the timer to zero.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;
using static REPO_standalone.Services.ServiceProvider;
using Object = System.Object;

namespace REPO_standalone.Commands;

internal class DisablePlayerAiming : IRepoStandaloneCommand, IForceEnd
{
	public string Id => "disable_player_aiming";
	public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
	public bool IsActive { get; private set; } = false;

	public bool Execute(IEnumerable<string> args)
	{
		var argsList = new CommandArgsReaderWrapper(args);

		var duration = argsList.ReadFloat();

		var inputAimingTimer = GetAimingTimerField();
		if (inputAimingTimer == null)
		{
			Utils.logger.LogError($"{Id} target field null");
			return false;
		}

		// Leftover time below zero counts as zero. For example, 3 s left plus a 5 s command gives
		// 8 s, while -1 left plus 5 gives 5.
		inputAimingTimer.Value = duration + Mathf.Max(0, inputAimingTimer.Value);
		return true;
	}

	/// <summary>
	/// Logs and returns null when no InputManager instance exists, so callers must check the result
	/// before they use Value.
	/// </summary>
	HarmonyLib.Traverse<float> GetAimingTimerField()
	{
		var controller = InputManager.instance;
		if (controller == null)
		{
			Utils.logger.LogError($"{Id} InputManager null");
			return null;
		}

		return HarmonyLib.Traverse.Create(controller).Field<float>("disableAimingTimer");
	}

	public void ForceEnd()
	{
		var inputAimingTimer = GetAimingTimerField();
		if (inputAimingTimer != null)
		{
			// Zero clears whatever aiming lockout time remains.
			inputAimingTimer.Value = 0;
		}
		else
		{
			Utils.logger.LogWarning($"{Id} field null when ForceEnd");
		}
	}
}
