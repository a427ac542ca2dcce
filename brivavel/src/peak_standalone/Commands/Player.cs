/*
 * Console commands that act on the local player's character: removing the ticks attached to it,
 * resetting one or all status values, and pushing it along its up, forward or right axis. Each
 * class pairs an Id with an Execute that reads positional arguments through an args reader, with
 * defaults, and then calls game or GameUtils helpers. Ticks are removed over the network, using
 * their private fields read by reflection.
 */
using HarmonyLib;
using ModHelper.Interfaces;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace peak_standalone.Commands
{
    class RemoveTicks : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand
    {
        public string Id => "remove_ticks";

        public bool Execute(IEnumerable<string> args)
        {
            // Finds every Bugfix component in the scene; FindObjectsSortMode.None returns them in
            // no particular order, which is fine because all matching ones are processed.
            var totalTicks = GameObject.FindObjectsByType<Bugfix>(FindObjectsSortMode.None);
            Utils.logger.LogInfo($"Found ticks: {totalTicks?.Length}");
            // Returns false only when the scene holds no ticks at all; if ticks exist but none
            // target this player, the method still returns true after removing nothing.
            if (totalTicks == null || totalTicks.Length == 0)
            {
                return false;
            }

            var myCharacter = Character.localCharacter;
            // targetCharacter is a non-public field, so Traverse reads it; only ticks aimed at
            // this client's own character are kept.
            totalTicks = totalTicks
                .Where(tick => myCharacter == Traverse.Create(tick).Field<Character>("targetCharacter").Value)
                .ToArray();
            Utils.logger.LogInfo($"Filtered ticks: {totalTicks.Length}");

            foreach (var tick in totalTicks)
            {
                // RpcTarget.All makes every client, this one included, run the removal, so the
                // tick disappears everywhere and not just locally.
                Traverse.Create(tick).Field<PhotonView>("photonView").Value.RPC("RPCA_Remove", RpcTarget.All);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class ClearPlayerStatus : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand
    {
        public string Id => "clear_status";

        public bool Execute(IEnumerable<string> args)
        {
            // With no argument the name is an empty string, and it is passed as is to
            // GameUtils.NameToPlayerStatusType.
            var statusName = ArgsReaderFactory.NewReader(args).ReadString("");
            var statusType = GameUtils.NameToPlayerStatusType(statusName);
            // Sets the chosen status to 0 rather than subtracting from it, so any current amount
            // is wiped in one call.
            Character.localCharacter.refs.afflictions.SetStatus(statusType, 0f, true);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class ClearPlayerStatuses : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand
    {
        public string Id => "clear_statuses";

        public bool Execute(IEnumerable<string> args)
        {
            Character.localCharacter.refs.afflictions.ClearAllStatus();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class ApplyForceToPlayer_UpWay : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand
    {
        public string Id => "apply_force_to_player_up";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            // Arguments are amount (default 1000) then an integer direction (default 1); for "500
            // -1" the force is GetLocalPlayerUpWay() * -1 * 500, a push of 500 along the opposite
            // axis. A direction of 0 yields a zero force.
            var forceAmount = reader.ReadFloat(1000f);
            var forceDirection = reader.ReadInt(1);

            var force = GameUtils.GetLocalPlayerUpWay() * forceDirection * forceAmount;
            GameUtils.ApplyForceToLocalPlayer(force);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class ApplyForceToPlayer_ForwardWay : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand
    {
        public string Id => "apply_force_to_player_forward";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var forceAmount = reader.ReadFloat(1000f);
            var forceDirection = reader.ReadInt(1);

            // Same arithmetic as the up variant, but the base axis comes from
            // GetLocalPlayerForwardWay, so a negative direction pushes backward.
            var force = GameUtils.GetLocalPlayerForwardWay() * forceDirection * forceAmount;
            GameUtils.ApplyForceToLocalPlayer(force);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class ApplyForceToPlayer_RightWay : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand
    {
        public string Id => "apply_force_to_player_right";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var forceAmount = reader.ReadFloat(1000f);
            var forceDirection = reader.ReadInt(1);

            // Same arithmetic again with GetLocalPlayerRightWay, so a negative direction pushes to
            // the left.
            var force = GameUtils.GetLocalPlayerRightWay() * forceDirection * forceAmount;
            GameUtils.ApplyForceToLocalPlayer(force);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }
}
