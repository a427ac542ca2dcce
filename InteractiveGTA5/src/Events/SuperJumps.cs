/*
 * Grants super jumps for a limited time, defaulting to 120 seconds. OnUpdate is registered under
 * Id and reapplies the one-frame jump effect while IsActive is true. The timer task with the same
 * Id clears the flag when it finishes, and ForceEnd finishes that task early.
 */
using GTA;
using GTA.Native;
using GTA.Math;
using System.Collections.Generic;
using ModHelper;

namespace InteractiveGTA5.Events
{
	public class SuperJumps : IStoryModeConsoleCommand, ModHelper.Interfaces.IConsoleCommand, IForceEnd, IDuration
	{
		public string Id => "super_jumps";
		public bool IsActive { get; private set; }
		public bool Execute(IEnumerable<string> args)
		{
			float duration = HelperServices.inst.commandArgsReader.ReadFloat(args?.GetEnumerator(), 120);
			IsActive = true;
			ActivateSuperJumpsTimer(duration);
			return true;
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			return true;
		}

		private void OnUpdate(object sender, float dt)
		{
			// The jump setter covers only the current frame, so it has to be called every frame.
			if (IsActive) Game.Player.SetSuperJumpThisFrame();
		}

		private void ActivateSuperJumpsTimer(float timer)
		{
			HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
			HelperServices.inst.scheduleManager.AppendTimerTask(new ModHelper.TimerTaskData()
			{
				id = Id,
				durationInSec = timer,
				finishAction = () =>
				{
					IsActive = false;
					Tools.Log("super jumps ends");
				}
			}, false);
		}

		public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

		public void ForceEnd()
		{
			HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
		}
	}
}
