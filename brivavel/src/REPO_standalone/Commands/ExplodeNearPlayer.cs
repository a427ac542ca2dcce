/*
 * Creates an explosion near the target player by forwarding a minimum distance, a maximum
 * distance, a chance to double force and a trigger range to
 * ExplodeManager.CreateExplodeNearPlayer. Without a network target the local player is used. It
 * always returns true.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Services;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class ExplodeNearPlayer : IRepoStandaloneCommand, INetworkCommand
{
    public string Id => "explode_near_player";

    public bool Execute(IEnumerable<string> args) => Execute(args, GameUtils.LocalPlayer);

    public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer)
    {
        CommandArgsReaderWrapper wrapper = new CommandArgsReaderWrapper(args);
        float minDistance = wrapper.ReadFloat(2);
        // The arguments are read in the same order the manager call takes them.
        float maxDistance = wrapper.ReadFloat(2);
        int possibilityToDoubleForce = wrapper.ReadInt(5);
        float triggerRange = wrapper.ReadFloat(1);

        ExplodeManager.CreateExplodeNearPlayer(targetPlayer, minDistance, maxDistance, possibilityToDoubleForce,
            triggerRange);
        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
