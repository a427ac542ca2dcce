/*
 * Pushes the local player with a world-space impulse built from three float arguments, passed
 * straight to the avatar's ForceImpulse.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class ApplyForceMoveImpulse : IRepoStandaloneCommand
{
    public string Id => "force_move";

    public bool Execute(IEnumerable<string> args)
    {
        CommandArgsReaderWrapper argsReaderWrapper = new CommandArgsReaderWrapper(args);
        // Three successive ReadFloat calls supply the x, y and z components, in that order.
        float arg1 = argsReaderWrapper.ReadFloat(0);
        float arg2 = argsReaderWrapper.ReadFloat(0);
        float arg3 = argsReaderWrapper.ReadFloat(0);

        GameUtils.LocalPlayer.ForceImpulse(new Vector3(arg1, arg2, arg3));
        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
