/*
 * Gives the player explosive melee hits and explosion immunity for a limited time, defaulting to
 * 90 seconds. OnUpdate applies both effects each frame while IsActive is true. The timer task
 * keyed by Id clears IsActive and turns explosion proofing back off when it finishes.
 */
using GTA;
using GTA.Native;
using GTA.Math;
using System.Collections.Generic;
using ModHelper;

namespace InteractiveGTA5.Events
{
	public class OnePunchMan : IStoryModeConsoleCommand, ModHelper.Interfaces.IConsoleCommand, IForceEnd, IDuration
	{
		public string Id => "one_punch_man";
		public bool IsActive { get; private set; }
		public bool Execute(IEnumerable<string> args)
		{
			float duration = HelperServices.inst.commandArgsReader.ReadFloat(args?.GetEnumerator(), 90f);
			IsActive = true;
			ActivateOnePunchManTimer(duration);
			return true;
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			return true;
		}

		private void OnUpdate(object sender, float dt)
		{
			if (IsActive)
			{
				Game.Player.SetExplosiveMeleeThisFrame();
				// This is set every frame, so it also applies to a new player character that
				// appears mid-effect. Without it the player would be hurt by the blasts of their
				// own punches.
				Game.Player.Character.IsExplosionProof = true;
			}
		}

		private void ActivateOnePunchManTimer(float timer)
		{
			HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
			HelperServices.inst.scheduleManager.AppendTimerTask(new ModHelper.TimerTaskData()
			{
				id = Id,
				durationInSec = timer,
				finishAction = () =>
				{
					IsActive = false;
					// Proofing is reset only here; ending the effect any other way leaves the
					// character explosion-proof.
					Game.Player.Character.IsExplosionProof = false;
					Tools.Log("one punch man ends");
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
