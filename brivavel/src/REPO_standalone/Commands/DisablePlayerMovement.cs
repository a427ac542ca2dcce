/*
 * Turns off player movement for a number of seconds by writing the game InputManager's private
 * disableMovementTimer field through Harmony's Traverse. Execute extends any time still left, and
 * ForceEnd sets the timer to zero.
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

internal class DisablePlayerMovement : IRepoStandaloneCommand, IForceEnd
{
	public string Id => "disable_player_movement";
	public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
	public bool IsActive { get; private set; } = false;

	public bool Execute(IEnumerable<string> args)
	{
		var argsList = new CommandArgsReaderWrapper(args);

		var duration = argsList.ReadFloat();

		var inputMovementTimer = GetMovementTimerField();
		if (inputMovementTimer == null)
		{
			Utils.logger.LogError($"{Id} target field null");
			return false;
		}

		// Negative leftover time is clamped to zero before the new duration is added. For example,
		// 2 s left plus 4 gives 6, and -0.5 left plus 4 gives 4.
		inputMovementTimer.Value = duration + Mathf.Max(0, inputMovementTimer.Value);
		return true;
	}

	/// <summary>
	/// Logs and returns null when InputManager.instance is missing, which both callers check for.
	/// </summary>
	HarmonyLib.Traverse<float> GetMovementTimerField()
	{
		var controller = InputManager.instance;
		if (controller == null)
		{
			Utils.logger.LogError($"{Id} InputManager null");
			return null;
		}

		return HarmonyLib.Traverse.Create(controller).Field<float>("disableMovementTimer");
	}

	public void ForceEnd()
	{
		var inputMovementTimer = GetMovementTimerField();
		if (inputMovementTimer != null)
		{
			// Setting the timer to zero drops any remaining lockout time.
			inputMovementTimer.Value = 0;
		}
		else
		{
			Utils.logger.LogWarning($"{Id} field null when ForceEnd");
		}
	}
}
