/*
 * Gives the player fire ammunition for a limited time, defaulting to 90 seconds. The per-frame
 * OnUpdate handler and the timer task are both keyed by Id. OnUpdate reapplies the one-frame ammo
 * effect while IsActive is true. The timer's finish action clears the flag, which turns the
 * handler into a no-op.
 */
using GTA;
using GTA.Native;
using GTA.Math;
using System.Collections.Generic;
using ModHelper;

namespace InteractiveGTA5.Events
{
	public class FlamingBullets : IStoryModeConsoleCommand, ModHelper.Interfaces.IConsoleCommand, IForceEnd, IDuration
	{
		public string Id => "flaming_bullets";
		public bool IsActive { get; private set; }
		public bool Execute(IEnumerable<string> args)
		{
			float duration = HelperServices.inst.commandArgsReader.ReadFloat(args?.GetEnumerator(), 90f);
			IsActive = true;
			ActivateFlamingBulletsTimer(duration);
			return true;
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			return true;
		}

		private void OnUpdate(object sender, float dt)
		{
			// This must run every frame, because the ammo setter only covers the current frame.
			if (IsActive) Game.Player.SetFireAmmoThisFrame();
		}

		private void ActivateFlamingBulletsTimer(float timer)
		{
			HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
			HelperServices.inst.scheduleManager.AppendTimerTask(new ModHelper.TimerTaskData()
			{
				id = Id,
				durationInSec = timer,
				finishAction = () =>
				{
					IsActive = false;
					Tools.Log("flaming bullets ends");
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
