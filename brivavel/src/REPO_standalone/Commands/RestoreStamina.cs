/*
 * Refills the local player's stamina by setting PlayerController's EnergyCurrent back to
 * EnergyStart. With no PlayerController instance it changes nothing and still returns true.
 * ForceEnd finishes any scheduled timer task under this command's id.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Services;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class RestoreStamina : IRepoStandaloneCommand
{
    public string Id => "restore_stamina";

    public bool Execute(IEnumerable<string> args)
    {
        PlayerController playerController = PlayerController.instance;
        if (playerController != null)
        {
            playerController.EnergyCurrent = playerController.EnergyStart;
        }

        return true;
    }

    public void ForceEnd()
    {
        ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
