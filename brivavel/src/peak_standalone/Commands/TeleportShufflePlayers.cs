/*
 * On the master client, after a one second timer, moves alive players among one another's
 * positions. It shuffles their centers and teleports each player to the shuffled entry at the
 * player's own index. Non-host clients return true without acting, and a pending timer with the
 * same id blocks repeats. The player list and positions are read when the timer fires, not when
 * the command is issued.
 */
using ModHelper;
using ModHelper.Interfaces;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Photon.Pun;
using System.Collections.Generic;
using System.Linq;

namespace peak_standalone.Commands
{
    // ReSharper disable once UnusedType.Global
    internal class TeleportShufflePlayers : IInternalStandaloneCommand, IHostNetworkCommand
    {
        public string Id => "teleport_shuffle_players";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            // Passing null is harmless because ExecuteHostAction never reads targetCharacter.
            return this.ExecuteHostAction(args, null);
        }

        public bool ExecuteHostAction(IEnumerable<string> args, Character targetCharacter)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return true;
            }

            if (ServiceProvider.inst.scheduleManager.IsTaskExists(this.Id))
            {
                Utils.logger.LogWarn(this.Id + " spams too much. Old teleport is not finished");
                return true;
            }

            ServiceProvider.inst.scheduleManager.NewTimerTask(new TimerTaskData
            {
                id = this.Id,
                durationInSec = 1.0f,
                finishAction = () =>
                {
                    var players = GameUtils.AlivePlayers.ToList();
                    // At least two alive players are needed for a swap to move anyone.
                    if (players.Count <= 1)
                    {
                        Utils.logger.LogWarn(this.Id + " can't apply teleport, other players doesn't found");
                        return;
                    }

                    var poses = RandomUtils.ShuffleForceRandom(players.Select(p => p.Center));
                    Utils.logger.LogInfo($"{this.Id} found {players.Count} players and {poses.Count} positions");
                    // Both lists are indexed in step below, so there must be exactly one position
                    // per player.
                    if (poses.Count != players.Count)
                    {
                        Utils.logger.LogError($"{this.Id} wrong arr sizes");
                        return;
                    }

                    for (var index = 0; index < players.Count; index++)
                    {
                        var player = players[index];
                        var pos = poses[index];
                        GameUtils.TeleportPlayer(player, pos);
                    }
                }
            }, false);
            return true;
        }}
}
