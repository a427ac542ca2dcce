/*
 * Revives every player in GameUtils.DeadPlayers and logs each name. A null or empty list is logged
 * as everyone being alive. Execute ignores its arguments and always returns true.
 */
using System.Collections.Generic;
using ModHelper;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;

namespace REPO_standalone.Commands;

internal class ResurrectAllPlayers : IRepoStandaloneCommand
{
	public string Id => "resurrect_all_players";
	public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

	public bool Execute(IEnumerable<string> args)
	{
		var deadPlayers = GameUtils.DeadPlayers;
		// Null and empty lists both mean nobody to revive, and this is still reported as success.
		if (deadPlayers == null || deadPlayers.Count == 0)
		{
			Utils.logger.LogInfo($"{Id} all players are alive");
			return true;
		}

		foreach (var p in deadPlayers)
		{
			Utils.logger.LogInfo($"{Id} try to resurrect player {GameUtils.GetPlayerName(p)}");
			p.Revive(false);
		}
		return true;
	}
}
