/*
 * Sets the player's JumpForce for a duration. While IsActive is set, OnUpdate writes the requested
 * force on every update. A timer keyed by Id restores the force saved at activation and clears
 * IsActive, and ForceEnd finishes that timer early through the same path.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using static REPO_standalone.Services.ServiceProvider;
using Object = System.Object;

namespace REPO_standalone.Commands;

internal class SetJumpPower : IRepoStandaloneCommand, IForceEnd
{
	public string Id => "set_player_jump_power";
	public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
	public bool IsActive { get; private set; } = false;

	/// <summary>
	/// This value is restored when the timer ends. 20 is used if it was never captured.
	/// </summary>
	private float oldJumpForce = 20;
	private float currentJumpForce = 0;

	public bool Execute(IEnumerable<string> args)
	{
		var argsList = new CommandArgsReaderWrapper(args);
		var duration = argsList.ReadFloat();

		// A new value applies from the next update even while the effect is already running, but
		// the saved original stays as it is.
		currentJumpForce = argsList.ReadFloat();

		// The handler is registered under Id, so repeated commands keep one handler.
		inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

		// Every call goes through AppendTimerTask, whatever the requested force is.
		inst.scheduleManager.AppendTimerTask(new TimerTaskData()
		{
			id = Id,
			durationInSec = duration,
			finishAction = () =>
			{
				IsActive = false;
				var playerController = PlayerController.instance;
				if (playerController != null)
				{
					playerController.JumpForce = oldJumpForce;
				}

				Utils.logger.LogInfo($"{Id} ends");
			}
		}, false);

		// The original force is captured only when the effect starts. If JumpForce already equals
		// the request, the earlier saved value or 20 is kept.
		if (!IsActive)
		{
			IsActive = true;

			var playerController = PlayerController.instance;
			if (playerController != null)
			{
				if (currentJumpForce != playerController.JumpForce)
				{
					oldJumpForce = playerController.JumpForce;
				}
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

		// Writes only when the values differ, so outside changes are reverted on the next update.
		if (playerController != null && playerController.JumpForce != currentJumpForce)
		{
			playerController.JumpForce = currentJumpForce;
		}
	}

	public void ForceEnd()
	{
		inst.scheduleManager.FinishImmediatlyTimerTask(Id);
	}
}
