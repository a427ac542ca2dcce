/*
 * Revives one player picked by UtilityRandom from GameUtils.DeadPlayers. It ignores its arguments
 * and always returns true, even when nobody is revived.
 */
using System.Collections.Generic;
using ModHelper;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;

namespace REPO_standalone.Commands;

internal class ResurrectRandomPlayer : IRepoStandaloneCommand
{
	public string Id => "resurrect_random_player";
	public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

	public bool Execute(IEnumerable<string> args)
	{
		var deadPlayer = UtilityRandom.GetRandomItemFromList(GameUtils.DeadPlayers);
		// A null pick is taken to mean there are no dead players, so the command only logs.
		if (deadPlayer == null)
		{
			Utils.logger.LogInfo($"{Id} all players are alive");
			return true;
		}

		Utils.logger.LogInfo($"{Id} try to resurrect player {GameUtils.GetPlayerName(deadPlayer)}");
		deadPlayer.Revive(false);
		return true;
	}
}
