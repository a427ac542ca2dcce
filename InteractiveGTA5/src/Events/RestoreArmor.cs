/*
 * Console command that sets the player character's armor to the player's maximum armor.
 */
using GTA;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
	public class RestoreArmor : IStoryModeConsoleCommand, ModHelper.Interfaces.IConsoleCommand
	{
		public string Id => "restore_armor";
		public bool Execute(IEnumerable<string> args)
		{
			Game.Player.Character.Armor = Game.Player.MaxArmor;
			return true;
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			return true;
		}
	}
}
