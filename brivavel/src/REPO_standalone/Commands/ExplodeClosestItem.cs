/*
 * Triggers an explosion on a valuable near the target player through
 * ExplodeManager.ExplodeClosestItem, then throws that valuable with a random impulse. Without a
 * network target it uses the local player. If no valuable comes back the command still succeeds. A
 * valuable with no PhysGrabObject among its parents only logs a warning.
 */
using System.Collections.Generic;
using HarmonyLib;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Services;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class ExplodeClosestItem : IRepoStandaloneCommand, INetworkCommand
{
    public string Id => "explode_closest_item";

    public bool Execute(IEnumerable<string> args) => Execute(args, GameUtils.LocalPlayer);
    
    public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer)
    {
        CommandArgsReaderWrapper wrapper = new CommandArgsReaderWrapper(args);
        // Seven reads in order: minimum distance, chance to double force, zone radius, then the
        // vertical and horizontal impulse ranges.
        float minDistance = wrapper.ReadFloat(2);
        int possibilityToDoubleForce = wrapper.ReadInt(5);
        float zoneRadius = wrapper.ReadFloat(1);

        float minY = wrapper.ReadFloat(1);
        float maxY = wrapper.ReadFloat(5);

        float minXZ = wrapper.ReadFloat(1);
        float maxXZ = wrapper.ReadFloat(5);

        ValuableObject value = ExplodeManager.ExplodeClosestItem(targetPlayer, minDistance,
            possibilityToDoubleForce, zoneRadius);

        if (value == null)
        {
            return true;
        }

        PhysGrabObject physGrabObject = value.GetComponentInParent<PhysGrabObject>();
        if (physGrabObject != null)
        {
            // X and Z each get a random sign, while Y is never flipped, so with positive Y bounds
            // the item goes upward. For example, ranges of 1–5 could give (-3, 4, 2).
            float forceX = Utils.GetRandomBetween(minXZ, maxXZ) * MathUtility.GetRandomSign();
            float forceY = Utils.GetRandomBetween(minY, maxY);
            float forceZ = Utils.GetRandomBetween(minXZ, maxXZ) * MathUtility.GetRandomSign();
            physGrabObject.rb.AddForce(new Vector3(forceX, forceY, forceZ), ForceMode.Impulse);
        }
        else
        {
            Utils.logger.LogWarning($"{Id} target object no phys grab");
        }

        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
