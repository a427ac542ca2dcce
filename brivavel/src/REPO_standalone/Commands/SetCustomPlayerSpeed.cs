/*
 * Overrides the player's speed multiplier for a duration through PlayerController.OverrideSpeed.
 * Repeating the same multiplier extends the time left in the private overrideSpeedTimer field,
 * while a new multiplier replaces it. ForceEnd calls OverrideSpeed(1, 0).
 */
using System;
using System.Collections.Generic;
using ModHelper;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Patchers;
using REPO_standalone.Wrappers;
using UnityEngine;
using static REPO_standalone.Services.ServiceProvider;
using Object = System.Object;

namespace REPO_standalone.Commands;

internal class SetCustomPlayerSpeed : IRepoStandaloneCommand, IForceEnd
{
	public string Id => "set_player_speed_mult";
	public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
	public bool IsActive { get; private set; } = false;
	/// <summary>
	/// Holds the last multiplier applied. It starts at 0, so a first call with power 0 is treated
	/// as a repeat, and ForceEnd does not reset it.
	/// </summary>
	float oldPower;

	public bool Execute(IEnumerable<string> args)
	{
		var argsList = new CommandArgsReaderWrapper(args);
		var duration = argsList.ReadFloat();

		var power = argsList.ReadFloat();
		var playerController = PlayerController.instance;

		if( oldPower == power)
		{
			var speedField = HarmonyLib.Traverse.Create(playerController).Field<float>("overrideSpeedTimer");
			var oldTime = speedField.Value;

			// For example, with 4 s left and the same power of 1.5, a 10 s command calls
			// OverrideSpeed(1.5, 14). Negative leftover time adds nothing.
			duration += Mathf.Max(0, oldTime);
		}
		else
		{
			// A new multiplier starts from the given duration alone, without any time left over.
			oldPower = power;
		}
		playerController.OverrideSpeed(power, duration);
		return true;
	}

	public void ForceEnd()
	{
		var playerController = PlayerController.instance;

		if (playerController != null)
		{
			playerController.OverrideSpeed(1, 0);
		}
		else
		{
			Utils.logger.LogWarning($"{Id}->ForceEnd PlayerController null");
		}
	}
}
