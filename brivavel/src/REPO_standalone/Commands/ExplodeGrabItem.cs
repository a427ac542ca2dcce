/*
 * Reads a minimum distance, a chance to double force and a zone radius, then passes them with the
 * target player to ExplodeManager.ExplodeGrabItem. The argument-only Execute targets the local
 * player. It reports success whatever that call does.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Services;
using REPO_standalone.Wrappers;

namespace REPO_standalone.Commands;

internal class ExplodeGrabItem : IRepoStandaloneCommand, INetworkCommand
{
    public string Id => "explode_grab_item";

    public bool Execute(IEnumerable<string> args) => Execute(args, GameUtils.LocalPlayer);

    public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer)
    {
        CommandArgsReaderWrapper wrapper = new CommandArgsReaderWrapper(args);
        float minDistance = wrapper.ReadFloat(2);
        // possibilityToDoubleForce is read as an integer, unlike the other two values.
        int possibilityToDoubleForce = wrapper.ReadInt(5);
        float zoneRadius = wrapper.ReadFloat(1);

        ExplodeManager.ExplodeGrabItem(targetPlayer, minDistance, possibilityToDoubleForce, zoneRadius);
        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
