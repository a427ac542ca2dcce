/*
 * Kills one player picked at random from the alive players, logging the chosen name first. Execute
 * ignores its arguments and the network overload ignores its target, so every caller gets a random
 * pick. When the pick is null, treated as nobody alive, it logs and still succeeds.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;

namespace REPO_standalone.Commands;

internal class ExplodeRandomPlayer : IRepoStandaloneCommand, INetworkCommand
{
    public string Id => "explode_random_player";

    public bool Execute(IEnumerable<string> args)
    {
        PlayerAvatar targetPlayer = ModHelper.UtilityRandom.GetRandomItemFromList(GameUtils.AlivePlayers);

        if (targetPlayer == null)
        {
            Utils.logger.LogInfo($"{Id} all players are dead");
            return true;
        }

        Utils.logger.LogInfo($"{Id} try to kill player {GameUtils.GetPlayerName(targetPlayer)}");
        targetPlayer.PlayerDeath(-1);
        return true;
    }

    public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer) => Execute(args);
    
    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
