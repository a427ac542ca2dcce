/*
 * Throws the local player into a tumble along the camera's facing direction. The first argument
 * scales the camera's forward vector and the second is the force given to
 * GameUtils.ActivateTumble. The tumble component is read from the player through Traverse.
 */
using System.Collections.Generic;
using HarmonyLib;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class KnockdownPlayer : IRepoStandaloneCommand
{
    public string Id => "knockdown_player";

    public bool Execute(IEnumerable<string> args)
    {
        CommandArgsReaderWrapper wrapper = new CommandArgsReaderWrapper(args);
        float arg1 = wrapper.ReadFloat(5);
        float arg2 = wrapper.ReadFloat(10);

        PlayerAvatar localPlayer = GameUtils.LocalPlayer;
        GameUtils.ActivateTumble(Traverse.Create(localPlayer).Field<PlayerTumble>("tumble").Value, localPlayer,
            localPlayer.localCamera.transform.forward * arg1, arg2);
        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
