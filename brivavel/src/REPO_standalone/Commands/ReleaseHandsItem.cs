/*
 * Makes the local player drop whatever the phys grabber holds. The one argument is used both as
 * the release delay and as the value of the private grabDisableTimer. When the player has no
 * grabber it logs an error and returns false.
 */
using System.Collections.Generic;
using HarmonyLib;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;

namespace REPO_standalone.Commands;

internal class ReleaseHandsItem : IRepoStandaloneCommand
{
    public string Id => "release_hands_item";

    public bool Execute(IEnumerable<string> args)
    {
        // Only the first argument is read.
        float delay = new CommandArgsReaderWrapper(args).ReadFloat(0.1f);

        PhysGrabber physGrabber = GameUtils.LocalPlayer.physGrabber;
        if (physGrabber == null)
        {
            Utils.logger.LogError($"{Id} can't find grabber");
            return false;
        }

        physGrabber.ReleaseObject(-1, delay);
        Traverse.Create(physGrabber).Field<float>("grabDisableTimer").Value = delay;

        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
