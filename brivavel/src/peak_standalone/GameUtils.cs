/*
 * Static helpers built around the game's Character objects: pushing ragdolls, reading look
 * directions, finding players by Photon view ID, teleporting players and converting status names.
 * The local-player helpers read Character.localCharacter, so a local character must exist before
 * they are called. TeleportPlayer first clears climbing state through StopClimbing, then sends a
 * warp RPC to all clients. Private fields are reached through HarmonyLib's Traverse reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Zorro.Core.CLI;
using HarmonyLib;
using UnityEngine;

namespace peak_standalone;

public static class GameUtils
{
    public static void RunGameConsoleCommand(string cmd)
    {
        Utils.logger.LogInfo($"try to run in-game command: {cmd}");
        ConsoleHandler.ProcessCommand(cmd);
    }

    public static void ApplyForceToPlayer(Character ch, in Vector3 dir)
    {
        // The same impulse is added to every ragdoll part's private "rig" Rigidbody. Because of
        // this, the total push grows with the number of parts.
        var parts = ch.refs.ragdoll.partList;
        // This pattern catches both a null list and an empty one.
        if (parts is not { Count: > 0 })
        {
            Utils.logger.LogWarn($"ApplyForceToPlayer empty body parts");
            return;
        }

        foreach (var part in parts)
        {
            var rb = Traverse.Create(part).Field<Rigidbody>("rig").Value;
            rb.AddForce(dir, ForceMode.Impulse);
        }
    }

    public static void ApplyForceToLocalPlayer(in Vector3 dir)
    {
        ApplyForceToPlayer(Character.localCharacter, in dir);
    }

    public static Vector3 GetLocalPlayerForwardOffset(float offsetForward=1f, float offsetHeight=0.5f)
    {
        var tr = Character.localCharacter.transform;
        // The forward vector is normalized, so offsetForward is measured in world units. For
        // example, at position (0,0,0) facing (0,0,1) with the defaults, the result is (0,0.5,1).
        return tr.position + tr.forward.normalized * offsetForward + new Vector3(0f, offsetHeight, 0f);
    }

    /// <summary>
    /// These three return refs into the character's data, so a caller can write through them to
    /// change the stored direction.
    /// </summary>
    public static ref Vector3 GetLocalPlayerForwardWay()
    {
        return ref Character.localCharacter.data.lookDirection_Flat;
    }

    public static ref Vector3 GetLocalPlayerRightWay()
    {
        return ref Character.localCharacter.data.lookDirection_Right;
    }

    public static ref Vector3 GetLocalPlayerUpWay()
    {
        return ref Character.localCharacter.data.lookDirection_Up;
    }

    public static IEnumerable<Character> Players
    {
        get { return Character.AllCharacters; }
    }

    public static IEnumerable<Character> AlivePlayers
    {
        // Where is lazy, so the alive check runs again on each enumeration. Characters with null
        // data are treated as not alive.
        get { return Character.AllCharacters.Where(p => p.data != null && !p.data.dead); }
    }

    /// <summary>
    /// A linear scan that skips null characters and views and returns null when no view ID matches.
    /// </summary>
    public static Character GetCharacterByNetworkID(int id)
    {
        foreach (var p in Players)
        {
            if (p == null || p.photonView == null)
            {
                continue;
            }

            if (p.photonView.ViewID == id)
            {
                return p;
            }
        }

        return null;
    }

    public static void TeleportPlayer(Character player, in Vector3 pos)
    {
        StopClimbing(player);
        // The position and true are passed as RPC arguments, and every client runs the warp.
        player.photonView.RPC("WarpPlayerRPC", RpcTarget.All, pos, true);
    }

    /// <summary>
    /// The four stages sit in separate try blocks, so an exception in one is logged and the next
    /// still runs. However, a return inside the first block exits the whole method. When data is
    /// null or there is no current climb handle, none of the three stop RPCs are sent.
    /// </summary>
    public static void StopClimbing(Character player)
    {
        try
        {
            if (player.data == null)
            {
                Utils.logger.LogWarn($"CancelHandle player.data null");
                return;
            }

            if (player.data.currentClimbHandle == null)
            {
                return;
            }

            if (player.refs.climbing == null)
            {
                Utils.logger.LogWarn($"CancelHandle climbing null");
                return;
            }

            player.refs.climbing.CancelHandle(false);
        }
        catch (Exception e)
        {
            Utils.logger.LogError($"CancelHandle error: {e}");
        }

        try
        {
            // Reads each component's private "view" PhotonView. A null component or field surfaces
            // as an exception, which is logged.
            var view = Traverse.Create(player.refs.climbing).Field<PhotonView>("view");
            view.Value.RPC("StopClimbingRpc", RpcTarget.All, 0f);
        }
        catch (Exception e)
        {
            Utils.logger.LogError($"StopClimbingRpc error: {e}");
        }

        try
        {
            var view = Traverse.Create(player.refs.vineClimbing).Field<PhotonView>("view");
            view.Value.RPC("StopVineClimbingRpc", RpcTarget.All, Array.Empty<object>());
        }
        catch (Exception e)
        {
            Utils.logger.LogError($"StopVineClimbingRpc error: {e}");
        }

        try
        {
            var view = Traverse.Create(player.refs.ropeHandling).Field<PhotonView>("view");
            view.Value.RPC("StopRopeClimbingRpc", RpcTarget.All, Array.Empty<object>());
        }
        catch (Exception e)
        {
            Utils.logger.LogError($"StopRopeClimbingRpc error: {e}");
        }
    }

    public static CharacterAfflictions.STATUSTYPE NameToPlayerStatusType(string name)
    {
        // Matching ignores case. Any unrecognized name falls back to Crab instead of failing.
        if (Enum.TryParse<CharacterAfflictions.STATUSTYPE>(name, true, out var param))
        {
            return param;
        }

        Utils.logger.LogError($"NameToStatusType got unknown status {name}, used default Crab.");
        return CharacterAfflictions.STATUSTYPE.Crab;
    }

    // most common funcs

    public static Bodypart GetCharacterBodypart(BodypartType part)
    {
        // The dictionary indexer throws if the local ragdoll has no entry for the requested part.
        return Character.localCharacter.refs.ragdoll.partDict[part];
    }
}
