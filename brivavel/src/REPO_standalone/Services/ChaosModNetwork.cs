using ModHelper;
using ModHelper.Interfaces;
using Photon.Pun;
using REPO_standalone.Commands.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace REPO_standalone.Services
{
    /// <summary>
    /// Added to every player avatar. A client sends an event that holds a network command to the
    /// master, which runs those commands for the client's avatar; any player tells the others to
    /// show the notice of an event it ran.
    /// </summary>
    public class ChaosModNetwork : MonoBehaviour
    {
        private struct DataSource
        {
            public int playerViewID;
            public string eventID;
            public string lang;
            public string username;
        }

        private static readonly Queue<DataSource> commandQueue = new Queue<DataSource>();

        /// <summary>
        /// Handed in by ProcessNetworkEvents, which the mod calls every ready frame before any
        /// event is read.
        /// </summary>
        private static ICommandManager commandManager;
        private static Dictionary<string, IRepoStandaloneCommand> commands;

        /// <summary>
        /// True when the event's command line holds a network command (one that runs on the
        /// master for a target player).
        /// </summary>
        public static bool NeedRunFromHost(string eventID)
        {
            string commandLine = commandManager?.GetCommandData(eventID)?.Trim();
            if (string.IsNullOrEmpty(commandLine))
                return false;

            return UtilityConsole.ParseCommandLine(commandLine)
                .Select(UtilityConsole.ParseArgs)
                .Any(args => args.Length > 0 && commands.TryGetValue(args[0], out var cmd) && cmd is INetworkCommand);
        }

        public static void RequestClientEventRPC(int playerViewID, string eventID, string lang, string username)
        {
            Utils.logger.LogInfo($"ChaosModNetwork->RequestClientEventRPC {eventID} for {playerViewID}");
            try
            {
                GameUtils.LocalPlayer.photonView.RPC(nameof(ClientEventRPC), RpcTarget.MasterClient, playerViewID, eventID, lang, username);
            }
            catch (Exception e)
            {
                Utils.logger.LogError($"ChaosModNetwork->RequestClientEventRPC error: {e}");
            }
        }

        public static void RequestNotifyOtherRPC(string eventID, string lang, string username)
        {
            try
            {
                GameUtils.LocalPlayer.photonView.RPC(nameof(NotifyOtherRPC), RpcTarget.Others, eventID, lang, username);
            }
            catch (Exception e)
            {
                Utils.logger.LogError($"ChaosModNetwork->RequestNotifyOtherRPC error: {e}");
            }
        }

        [PunRPC]
        private void ClientEventRPC(int playerViewID, string eventID, string lang, string username)
        {
            Utils.logger.LogInfo($"ChaosModNetwork->ClientEventRPC {eventID} for {playerViewID}");
            commandQueue.Enqueue(new DataSource { playerViewID = playerViewID, eventID = eventID, lang = lang, username = username });
        }

        /// <summary>
        /// The truck chat is the game's own and reaches every player, so only the UI message is
        /// shown here.
        /// </summary>
        [PunRPC]
        private void NotifyOtherRPC(string eventID, string lang, string username)
        {
            InteractiveMod.inst.NotifyEvent(eventID, lang, username, true);
        }

        /// <summary>
        /// Runs on the master the network commands of the events the clients sent, each for the
        /// sender's avatar; other commands of those events are left to the sender.
        /// </summary>
        public static void ProcessNetworkEvents(ICommandManager cm, Dictionary<string, IRepoStandaloneCommand> commands)
        {
            commandManager = cm;
            ChaosModNetwork.commands = commands;
            while (commandQueue.Count > 0)
            {
                DataSource ds = commandQueue.Dequeue();
                try
                {
                    PlayerAvatar target = GameUtils.Players.FirstOrDefault(p => p.photonView != null && p.photonView.ViewID == ds.playerViewID);
                    if (target == null)
                    {
                        Utils.logger.LogError($"ChaosModNetwork->ProcessNetworkEvents can't find player {ds.playerViewID}");
                        continue;
                    }

                    string commandLine = cm.GetCommandData(ds.eventID, true)?.Trim();
                    if (string.IsNullOrEmpty(commandLine))
                    {
                        Utils.logger.LogWarning($"ChaosModNetwork->ProcessNetworkEvents can't find commands for {ds.eventID}");
                        continue;
                    }

                    foreach (string command in UtilityConsole.ParseCommandLine(commandLine))
                    {
                        string[] args = UtilityConsole.ParseArgs(command);
                        if (args.Length > 0 && commands.TryGetValue(args[0], out var cmd) && cmd is INetworkCommand networkCommand)
                        {
                            Utils.logger.LogInfo($"ChaosModNetwork->ProcessNetworkEvents '{command}' for {GameUtils.GetPlayerName(target)}");
                            networkCommand.Execute(args.Skip(1), target);
                        }
                    }
                }
                catch (Exception e)
                {
                    Utils.logger.LogError($"ChaosModNetwork->ProcessNetworkEvents {ds.eventID} error: {e}");
                }
            }
        }
    }
}

namespace REPO_standalone.Services.Implementations
{
}
