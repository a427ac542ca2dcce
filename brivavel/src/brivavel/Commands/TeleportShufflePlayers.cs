/*
 * Moves players to a random rearrangement of their own positions after a one-second delay. Execute
 * makes the local player leave a golf cart, and only the host goes on to ExecuteHostAction. That
 * method refuses to queue a second timer while one with the same Id is pending. The timer's finish
 * action collects the other players plus the local one, shuffles their positions and teleports
 * each player to the position at its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using brivavel.Commands.Interfaces;
using ModHelper.Interfaces;

namespace brivavel.Commands
{
    internal class TeleportShufflePlayers : IInternalStandaloneCommand, IHostNetworkCommand, INetworkApplyOnce
    {
        public string Id => "teleport_shuffle_players";

        public bool Execute(IEnumerable<string> args)
        {
            GameUtils.GetCurrentPlayer().ExitGolfCart();
            // Clients other than the host stop after leaving the cart and report success.
            if (!GameUtils.IsHost()) return true; // Since mod installed for all players, server customizations will be made defaultly
            return ExecuteHostAction(args);
        }

        public bool ExecuteHostAction(IEnumerable<string> args, PlayerInfo targetCharacter = null)
        {
            // A pending task means an earlier teleport is still waiting out its delay, so the call
            // reports success without scheduling another.
            if (Services.ServiceProvider.inst.scheduleManager.IsTaskExists(Id))
            {
                Utils.logger.LogWarning($"{Id} spams too much. Old teleport is not finished");
                return true;
            }

            Services.ServiceProvider.inst.scheduleManager.NewTimerTask(new ModHelper.TimerTaskData()
            {
                id = Id,
                durationInSec = 1,
                finishAction = () =>
                {
                    List<PlayerInfo> players = new List<PlayerInfo>(GameUtils.Players);
                    players.Add(GameUtils.GetCurrentPlayer());
                    // The list includes the local player, so a count of 1 means no other players
                    // were found.
                    if (players.Count <= 1) // Players doesn't exist
                    {
                        Utils.logger.LogWarning($"{Id} can't apply teleport, other players doesn't found");
                        return;
                    }

                    List<Vector3> oldPos = ModHelper.RandomUtils.ShuffleForceRandom(players.Select(p => p.Movement.Position)); 
                    Utils.logger.LogInfo($"{Id} found {players.Count} players and {oldPos.Count} positions");

                    // Position i goes to player i below, so both lists must have the same length.
                    if (oldPos.Count != players.Count)
                    {
                        Utils.logger.LogError($"{Id} wrong arr sizes");
                        return;
                    }

                    for (int i = 0; i < players.Count; i++)
                    {
                        PlayerInfo player = players[i];
                        Vector3 pos = oldPos[i];
                        GameUtils.TeleportPlayer(player, in pos);
                    }
                }
            }, false);

            return true;
        }

        public bool ShouldTriggerClientSideForOthers() => true;
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
    }
}
