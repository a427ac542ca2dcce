/*
 * Kills the local player through PlayerDeath(-1), but only if GameUtils reports that player alive.
 * Repeating it on a dead player does nothing and still returns true.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class ExplodePlayer : IRepoStandaloneCommand
{
    public string Id => "explode_player";

    public bool Execute(IEnumerable<string> args)
    {
        if (GameUtils.IsPlayerAlive(GameUtils.LocalPlayer))
        {
            GameUtils.LocalPlayer.PlayerDeath(-1);
        }
        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
