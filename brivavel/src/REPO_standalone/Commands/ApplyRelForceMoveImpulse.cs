/*
 * Pushes the local player relative to the way the avatar faces. The first argument scales its
 * forward axis, the second scales its right axis, and the sum goes to ForceImpulse. When the
 * player is crouching or crawling, the same vector also starts a tumble with force 10.
 */
using System.Collections.Generic;
using HarmonyLib;
using ModHelper;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class ApplyRelForceMoveImpulse : IRepoStandaloneCommand
{
    public string Id => "rel_force_move";

    public bool Execute(IEnumerable<string> args)
    {
        CommandArgsReaderWrapper wrapper = new CommandArgsReaderWrapper(args);
        float forward = wrapper.ReadFloat(0);
        float right = wrapper.ReadFloat(0);

        Transform transform = GameUtils.LocalPlayer.transform;
        Vector3 fwd = transform.forward.normalized * forward;
        // The right component is negated, so a positive second argument pushes toward the player's
        // left. For example, forward 2 and right 3 give 2·forward − 3·right.
        Vector3 rght = transform.right.normalized * -right;

        PlayerAvatar localPlayer = GameUtils.LocalPlayer;
        Traverse localPlayerTraverse = Traverse.Create(localPlayer);

        Vector3 vec = fwd + rght;
        localPlayer.ForceImpulse(vec);

        bool isCrouching = localPlayerTraverse.Field<bool>("isCrouching").Value ||
                           localPlayerTraverse.Field<bool>("isCrawling").Value;
        if (isCrouching)
        {
            Utils.logger.LogInfo("add push v2");
            GameUtils.ActivateTumble(localPlayerTraverse.Field<PlayerTumble>("tumble").Value, localPlayer, vec, 10f);
        }

        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
