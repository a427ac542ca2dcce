using ModHelper;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Services;
using REPO_standalone.Wrappers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace REPO_standalone.Commands
{
    class TeleportPlayerToRandomRoom : IRepoStandaloneCommand, IConsoleCommand, INetworkCommand
    {
        public string Id => "teleport_player_rnd_point_rnd_room";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            CommandArgsReaderWrapper a = new(args);
            bool allPlayers = a.ReadBool();
            TeleportPlayers(GameUtils.GetPlayerEventTargets(allPlayers));

            return true;
        }

        /// <summary>
        /// In the network variant, a false flag moves only the given target player, not the player
        /// selection that GetPlayerEventTargets would make.
        /// </summary>
        public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer)
        {
            CommandArgsReaderWrapper a = new(args);
            bool allPlayers = a.ReadBool();
            if (allPlayers)
                TeleportPlayers(GameUtils.GetPlayerEventTargets(true));
            else
                TeleportPlayers(new List<PlayerAvatar>() { targetPlayer });

            return true;
        }

        void TeleportPlayers(List<PlayerAvatar> players)
        {
            var lvls = SemiFunc.LevelPointsGetAll();

            foreach (var p in players)
            {
                Utils.logger.LogInfo(Id + " process " + GameUtils.GetPlayerName(p));
                // Each pick is passed the previous point, and the field keeps it across calls. A
                // null pick skips only that player.
                lastUsedPoint = GameUtils.GetRandomLevelPoint(lvls, lastUsedPoint);
                if (lastUsedPoint == null)
                    continue;

                Utils.logger.LogInfo($"target {lastUsedPoint.transform.position}");
                GameUtils.TeleportPlayer(p, lastUsedPoint.transform.position);
            }
        }

        LevelPoint lastUsedPoint = null;
    }

    class TeleportShufflePlayers : IRepoStandaloneCommand, IConsoleCommand, INetworkCommand
    {
        public string Id => "teleport_shuffle_players";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        /// <summary>
        /// Only one shuffle may be pending at a time. Further calls within that window are logged
        /// and ignored but still count as success.
        /// </summary>
        public bool Execute(IEnumerable<string> args)
        {
            if(ServiceProvider.inst.scheduleManager.IsTaskExists(Id))
            {
                Utils.logger.LogWarning(Id + " spams too much. Old teleport is not finished");
                return true;
            }

            // The swap happens 1 second after the call. Positions and rotations are read when the
            // timer finishes, not when the command arrives.
            ServiceProvider.inst.scheduleManager.NewTimerTask(new()
            {
                id = Id,
                durationInSec = 1f,
                finishAction = () =>
                {
                    // Players without a transform are left out of both lists so that indexes line
                    // up.
                    var players = GameUtils.Players.Where(p => p.transform != null).ToList();
                    var coords = Utils.ShuffleForceRandom(players.Select(p => new GameUtils.Coords() { pos = p.transform.position, rot = p.transform.rotation }));
                    Utils.logger.LogInfo($"{Id} found {players.Count} players and {coords.Count} positions");

                    // If the counts differ, nobody is teleported.
                    if (coords.Count != players.Count)
                    {
                        Utils.logger.LogError(Id + " wrong arr sizes");
                        return;
                    }

                    for (int i = 0; i < players.Count; i++)
                        GameUtils.TeleportPlayer(players[i], coords[i].pos, coords[i].rot);
                }
            });

            return true;
        }

        public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer)
        {
            return Execute(args);
        }
    }

    class TeleportPlayerToStartRoom : IRepoStandaloneCommand, IConsoleCommand, INetworkCommand
    {
        public string Id => "teleport_player_rnd_point_start_room";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            CommandArgsReaderWrapper a = new(args);
            bool allPlayers = a.ReadBool();
            TeleportPlayers(GameUtils.GetPlayerEventTargets(allPlayers));

            return true;
        }
        public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer)
        {
            CommandArgsReaderWrapper a = new(args);
            bool allPlayers = a.ReadBool();
            if (allPlayers)
                TeleportPlayers(GameUtils.GetPlayerEventTargets(true));
            else
                TeleportPlayers(new List<PlayerAvatar>() { targetPlayer });

            return true;
        }

        void TeleportPlayers(List<PlayerAvatar> players)
        {
            var points = GameUtils.GetPlayerSpawnPoints();

            foreach (var p in players)
            {
                Utils.logger.LogInfo(Id + " process " + GameUtils.GetPlayerName(p));
                lastUsedPoint = GameUtils.GetRandomLevelPoint(points, lastUsedPoint);
                // Vector3.zero marks "no point found", so a spawn point exactly at the origin is
                // also skipped.
                if(lastUsedPoint == Vector3.zero)
                {
                    Utils.logger.LogWarning(Id + " zero point got. Executing skipped");
                    continue;
                }

                Utils.logger.LogInfo($"target {lastUsedPoint}");
                GameUtils.TeleportPlayer(p, lastUsedPoint);
            }
        }

        Vector3 lastUsedPoint = Vector3.zero;
    }
}
