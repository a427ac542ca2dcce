/*
 * Knocks the local player into a tumble along a world-space direction given by three float
 * arguments. GameUtils.ActivateTumble gets the player's private tumble component, read through
 * Traverse.
 */
using System.Collections.Generic;
using HarmonyLib;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class ApplyForceRigitBody : IRepoStandaloneCommand
{
    public string Id => "force_rb";

    public bool Execute(IEnumerable<string> args)
    {
        CommandArgsReaderWrapper wrapper = new CommandArgsReaderWrapper(args);
        float arg1 = wrapper.ReadFloat(0);
        float arg2 = wrapper.ReadFloat(0);
        float arg3 = wrapper.ReadFloat(0);
        // The fourth read gives the force handed to ActivateTumble alongside the direction.
        float force = wrapper.ReadFloat(10);

        PlayerAvatar localPlayer = GameUtils.LocalPlayer;
        GameUtils.ActivateTumble(Traverse.Create(localPlayer).Field<PlayerTumble>("tumble").Value, localPlayer,
            new Vector3(arg1, arg2, arg3), force);

        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
