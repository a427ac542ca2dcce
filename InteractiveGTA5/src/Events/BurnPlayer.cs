/*
 * Sets the player character on fire for a limited time, defaulting to 4 seconds when no duration
 * argument is given. Execute marks the effect active, pulls the player out of any vehicle, starts
 * the fire and appends a timer task keyed by Id. The timer's finish action clears IsActive and
 * puts the fire out. DurationInSec and ForceEnd look up that same Id in the schedule manager, so
 * they only work while the task exists.
 */
using GTA;
using GTA.Native;
using GTA.Math;
using System.Collections.Generic;
using ModHelper;

namespace InteractiveGTA5.Events
{
	public class BurnPlayer : IStoryModeConsoleCommand, ModHelper.Interfaces.IConsoleCommand, IForceEnd, IDuration
	{
		public string Id => "burn_player";
		public bool IsActive { get; private set; }
		public bool Execute(IEnumerable<string> args)
		{
			float duration = HelperServices.inst.commandArgsReader.ReadFloat(args?.GetEnumerator(), 4);
			IsActive = true;
			ActivateBurnPlayerTimer(duration);
			return true;
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			return true;
		}

		private void ActivateBurnPlayerTimer(float timer)
		{
			Ped NPCPed = Game.Player.Character;
			{
				if (NPCPed.IsInVehicle())
				{
					Function.Call(Hash.TASK_LEAVE_VEHICLE, NPCPed.Handle, NPCPed.CurrentVehicle.Handle, 4160);
				}
				Function.Call<bool>(Hash.START_ENTITY_FIRE, NPCPed.Handle);
				// If the Enter control is disabled at this moment, the player's last vehicle is
				// passed to InputUnlocker and the "input_unlocker" event hook is run.
				if (!Game.IsControlEnabled(GTA.Control.Enter))
				{
					InputUnlocker.TargetVehicle = NPCPed.LastVehicle;
					EventsSharedData.ExecuteEventHook("input_unlocker");
				}
			}
			HelperServices.inst.scheduleManager.AppendTimerTask(new ModHelper.TimerTaskData() {  id = Id, durationInSec = timer,
				finishAction = () =>
				{
					IsActive = false;
					// The lambda captures the ped from activation time, so the fire is stopped on
					// that ped even if the player character has changed since.
					Function.Call<bool>(Hash.STOP_ENTITY_FIRE, NPCPed.Handle);
					Tools.Log("burn player ends");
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
