/*
 * Speeds up running and swimming for a limited time. The first argument is the duration (default
 * 120 seconds) and the second is the multiplier (default 6). While active, OnUpdate makes the ped
 * collision-proof and applies the multipliers each frame. When the sprint key is held on foot, it
 * also snaps a hovering ped down to the ground and pushes it forward. The timer task keyed by Id
 * resets the multipliers and collision proofing when it finishes.
 */
using GTA;
using GTA.Native;
using GTA.Math;
using System.Collections.Generic;
using ModHelper;

namespace InteractiveGTA5.Events
{
	public class SuperSpeed : IStoryModeConsoleCommand, ModHelper.Interfaces.IConsoleCommand, IForceEnd, IDuration
	{
		public string Id => "super_speed";
		public bool IsActive { get; private set; }
		/// <summary>
		/// Run and swim speed multiplier, never below 2 after Execute; it also scales the forward
		/// push.
		/// </summary>
		private float mult;
		/// <summary>
		/// False only when the multiplier argument was exactly -1, which disables the sprint push
		/// and ground snap.
		/// </summary>
		private bool extraSpeed;
		public bool Execute(IEnumerable<string> args)
		{
			IEnumerator<string> arg = args?.GetEnumerator();
			CommandArgsReader cmdReader = HelperServices.inst.commandArgsReader;
			float duration = cmdReader.ReadFloat(arg, 120);
			mult = cmdReader.ReadFloat(arg, 6);
			// The -1 check runs before clamping, so "-1" gives multiplier 2 without extras. "1"
			// also gives multiplier 2, but with extras on.
			extraSpeed = !(mult == -1);
			if (mult < 2) mult = 2;
			IsActive = true;
			ActivateSuperSpeedTimer(duration);
			return true;
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			return true;
		}

		private void OnUpdate(object sender, float dt)
		{
			if (!IsActive) return;
			Player player = Game.Player;
			Ped ped = player.Character;
			ped.IsCollisionProof = true;
			player.SetRunSpeedMultThisFrame(mult);
			player.SetSwimSpeedMultThisFrame(mult);
			// extra
			if (!extraSpeed || !Game.IsControlPressed(GTA.Control.Sprint)) return;
			if (ped.IsDead || ped.IsInVehicle()) return;
			if (ped.IsGettingUp || ped.IsClimbing || ped.IsGoingIntoCover || ped.IsInParachuteFreeFall
				|| ped.IsFalling || ped.ParachuteState == ParachuteState.Deploying
				|| ped.ParachuteState == ParachuteState.Gliding || ped.ParachuteState == ParachuteState.LandingOrFallingToDoom
				|| ped.IsJumping
				) return;
			// antstuck
			float hOff = ped.HeightAboveGround;
			// When the ped is more than 2 units above ground, it casts a ray 10 units straight
			// down that ignores the ped. On a hit, it places the ped at the hit point raised by
			// the Y span of its model dimensions plus 0.05.
			if (hOff > 2f)
			{
				var raytest = World.Raycast(ped.Position, new Vector3(0, 0, -1), 10f, IntersectFlags.Everything, ped);
				var bound = ped.Model.Dimensions;
				float deltaZPedBound = (bound.Item2 - bound.Item1).Y;
				if (raytest.DidHit)
					ped.PositionNoOffset = raytest.HitPosition + new Vector3(0f, 0f, deltaZPedBound + 0.05f);
			}
			// try resist gravity
			if (ped.IsOnFoot && !ped.IsInAir && hOff < 1.4f)
			{
				Vector3 forvard = ped.ForwardVector.Normalized;
				ped.ApplyForce((forvard * 0.3f) * mult * Tools.ScaleCoeffFPS, Vector3.Zero, ForceType.MaxForceRot);
			}
		}

		private void ActivateSuperSpeedTimer(float timer)
		{
			HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
			HelperServices.inst.scheduleManager.AppendTimerTask(new ModHelper.TimerTaskData()
			{
				id = Id,
				durationInSec = timer,
				finishAction = () =>
				{
					IsActive = false;
					Player player = Game.Player;
					// These calls set the multipliers back to 1 for the frame in which the timer
					// finishes.
					player.SetRunSpeedMultThisFrame(1f);
					player.SetSwimSpeedMultThisFrame(1f);
					player.Character.IsCollisionProof = false;
					Tools.Log("super speed ends");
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
