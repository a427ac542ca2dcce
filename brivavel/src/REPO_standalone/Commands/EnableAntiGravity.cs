/*
 * Gives the player anti-gravity for a duration through PlayerController.AntiGravity. It extends
 * any time still left, which it reads from the private antiGravityTimer field, and ForceEnd calls
 * AntiGravity(0).
 */
using System;
using System.Collections.Generic;
using ModHelper;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;
using Object = System.Object;

namespace REPO_standalone.Commands;

internal class EnableAntiGravity : IRepoStandaloneCommand, IForceEnd
{
	public string Id => "enable_anti_gravity";
	public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
	public bool IsActive { get; private set; } = false;

	public bool Execute(IEnumerable<string> args)
	{
		var argsList = new CommandArgsReaderWrapper(args);

		var duration = argsList.ReadFloat();

		var playerController = PlayerController.instance;

		var antiGravField = HarmonyLib.Traverse.Create(playerController).Field<float>("antiGravityTimer");
		// The time still left is read before the call, because AntiGravity receives the total
		// duration.
		var oldValue = antiGravField.Value;
		// For example, 2 s left and a 10 s command gives AntiGravity(12). A negative leftover adds
		// nothing.
		playerController.AntiGravity(duration + Mathf.Max(0, oldValue));

		return true;
	}

	public void ForceEnd()
	{
		var playerController = PlayerController.instance;
		if (playerController != null)
		{
			playerController.AntiGravity(0);
		}
		else
		{
			Utils.logger.LogWarning($"{Id}->ForceEnd PlayerController null");
		}
	}
}
