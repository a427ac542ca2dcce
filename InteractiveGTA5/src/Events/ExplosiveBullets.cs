/*
 * Gives the player explosive ammunition for a limited time, defaulting to 90 seconds. Activation
 * registers OnUpdate under Id and appends a timer task with the same Id. The ammo setter covers a
 * single frame, so OnUpdate reapplies it every frame. When the timer's finish action clears
 * IsActive, the handler stays registered but does nothing.
 */
using GTA;
using GTA.Native;
using GTA.Math;
using System.Collections.Generic;
using ModHelper;

namespace InteractiveGTA5.Events
{
	public class ExplosiveBullets : IStoryModeConsoleCommand, ModHelper.Interfaces.IConsoleCommand, IForceEnd, IDuration
	{
		public string Id => "explosive_bullets";
		public bool IsActive { get; private set; }
		public bool Execute(IEnumerable<string> args)
		{
			float duration = HelperServices.inst.commandArgsReader.ReadFloat(args?.GetEnumerator(), 90f);
			IsActive = true;
			ActivateExplosiveBulletsTimer(duration);
			return true;
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			return true;
		}

		private void OnUpdate(object sender, float dt)
		{
			// The effect lasts one frame, so skipping a frame leaves that frame with normal
			// ammunition.
			if (IsActive) Game.Player.SetExplosiveAmmoThisFrame();
		}

		private void ActivateExplosiveBulletsTimer(float timer)
		{
			HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
			HelperServices.inst.scheduleManager.AppendTimerTask(new ModHelper.TimerTaskData()
			{
				id = Id,
				durationInSec = timer,
				finishAction = () =>
				{
					IsActive = false;
					Tools.Log("explosive bullets ends");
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
