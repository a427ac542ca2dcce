/*
 * Once activated, checks the player every half second of accumulated update time. If they are
 * below spawnFallingThreshold it puts them back at spawnCenter, and if they have no parachute and
 * are not using one it gives them one. InitCheckFallingTask hooks OnUpdate into the shared emitter
 * under a fixed id, so calling it again replaces the check rather than doubling it.
 */
using GTA;
using GTA.Math;

namespace GardaTec.Services
{
	public class TeleportationService
	{
		private float currentTime;
		private const float START_OFFSET = 3;
		private const float START_PLAYER_OFFSET = 5;
		private const float CHECK_TIME = 0.5f;
		public bool isActivated;
		public readonly Vector3 spawnCenter;
		private readonly float spawnFallingThreshold;

		public TeleportationService(Vector3 spawnCenter, float spawnFallingThreshold)
		{
			this.spawnFallingThreshold = spawnFallingThreshold;

			// The spawn point is 3 units along Y and 5 up in Z from the given centre.
			this.spawnCenter = spawnCenter + new Vector3 (0f,START_OFFSET, START_PLAYER_OFFSET);
		}

		public void CharacterStartPosition()
		{
			var ped = Game.Player.Character;

			ped.Position = spawnCenter;
		}

		public void InitCheckFallingTask()
		{
			ServiceProvider.inst.eventEmitter.ReplaceOrAddOnUpdateHandler("falling_task", OnUpdate);
		}
		
		private void OnUpdate(object sender, float dt)
		{
			if (!isActivated) return;
			currentTime += dt;
			if (currentTime > CHECK_TIME)
			{
				currentTime = 0;
				var ped = Game.Player.Character;
				if (ped.Position.Z < spawnFallingThreshold)
				{
					ServiceProvider.inst.logger.LogInfo("trigger teleportation");
					CharacterStartPosition();
				}

				if (!ped.Weapons.HasWeapon(WeaponHash.Parachute) && ped.ParachuteState == ParachuteState.None)
				{
					ped.Weapons.Give(WeaponHash.Parachute, 1, true, true);
				}
			}
		}
	}
}
