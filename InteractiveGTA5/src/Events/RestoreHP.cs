/*
 * Console command that refills the player character's health to its maximum and clears visible and
 * blood damage.
 */
using GTA;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
	public class RestoreHP : IStoryModeConsoleCommand, ModHelper.Interfaces.IConsoleCommand
	{
		public string Id => "restore_hp";
		public bool Execute(IEnumerable<string> args)
		{
			Ped ped = Game.Player.Character;
			ped.Health = ped.MaxHealth;
			ped.ClearVisibleDamage();
			ped.ClearBloodDamage();
			return true;
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			return true;
		}
	}
}
