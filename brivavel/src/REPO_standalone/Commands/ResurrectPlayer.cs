/*
 * Revives a player only when GameUtils reports them dead. The local path uses the local player and
 * the network path uses the given target. Both paths share Resurect, which calls Revive(false),
 * and both return true whether or not anyone was revived.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;

namespace REPO_standalone.Commands;

internal class ResurrectPlayer : IRepoStandaloneCommand, INetworkCommand
{
    public string Id => "resurrect_player";

    public bool Execute(IEnumerable<string> args)
    {
        Resurect(GameUtils.LocalPlayer);
        return true;
    }

    public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer)
    {
        Resurect(targetPlayer);
        return true;
    }

    private void Resurect(PlayerAvatar player)
    {
        if (GameUtils.IsPlayerDead(player))
        {
            player.Revive(false);
        }
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
