/*
 * Relays chaos events between players over Photon. A request arrives as ActivateClientEventRPC and
 * waits in a static queue until ProcessNetworkEvents drains it. On the master, the event's command
 * text is looked up and split into commands. If any command needs network sync, the host activates
 * the event itself, runs host actions on every other player and broadcasts it with ANY_PLAYER_ID.
 * Otherwise it runs host actions on the one target and forwards the request unchanged. A client
 * runs a queued event locally only if it is addressed to ANY_PLAYER_ID or to its own ViewID.
 */
using EventsIO;
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using peak_standalone.Commands.Interfaces;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace peak_standalone.Services
{
    public class ChaosModNetwork : MonoBehaviour
    {
        /// <summary>
        /// Sentinel player id meaning "every other player". It is sent by the host only; a host
        /// that dequeues it drops the request.
        /// </summary>
        public const int ANY_PLAYER_ID = -42;

        public struct DataSource
        {
            public int playerID;
            public string eventID;
            public string username;
            public string lang;

            public DataSource(int playerID, IEventsData e)
            {
                this.playerID = playerID;

                eventID = e.EventID;
                username = e.Username;
                lang = e.Lang;
            }

            /// <summary>
            /// The element order must match ActivateClientEventRPC's parameters: playerID, eventID,
            /// lang, username.
            /// </summary>
            public object[] ToNetworkArray()
            {
                return new object[] { playerID, eventID, lang, username };
            }

            public EventsData ToEventData()
            {
                return new() { Username = username, EventID = eventID, Lang = lang };
            }
        }

        [PunRPC]
        private void ActivateClientEventRPC(int playerID, string eventID, string lang, string username)
        {
            Utils.logger.LogInfo($"ChaosModNetwork->ActivateClientEventRPC triggered for {playerID} {eventID}");
            if (commandQueue == null)
            {
                Utils.logger.LogError("ChaosModNetwork->ActivateClientEventRPC an attempt to store events before initiating");
                return;
            }

            // The RPC only stores the request. It runs later, when ProcessNetworkEvents drains the
            // queue.
            commandQueue.Enqueue(new()
            {
                eventID = eventID,
                playerID = playerID,
                username = username,
                lang = lang,
            });
        }

        public static void RequestEventRPC(RpcTarget rpcTarget, DataSource data)
        {
            Utils.logger.LogInfo($"ChaosModNetwork->RequestEventRPC triggered for {data.playerID} {data.eventID}");

            try
            {
                // Sends through the local character's PhotonView. CharacterPatcher gives each
                // character a ChaosModNetwork, so the receiving object has this RPC method. A
                // missing local character ends up in the catch and is logged.
                Character.localCharacter.photonView.RPC(nameof(ActivateClientEventRPC), rpcTarget, data.ToNetworkArray());
            }
            catch (Exception e)
            {
                Utils.logger.LogError($"ChaosModNetwork->RequestEventRPC error: {e}");
            }
        }

        /// <summary>
        /// Static, so all ChaosModNetwork components feed one queue, whichever character object
        /// received the RPC.
        /// </summary>
        private static readonly Queue<DataSource> commandQueue = new();

        public static void ProcessNetworkEvents(ICommandManager cm, Dictionary<string, IInternalStandaloneCommand> commands, Action<IEventsData> activateEventLocally)
        {
            // Each branch dequeues exactly one item as its first step, so the loop always
            // progresses. An exception drops that item and moves on to the next. Master status is
            // checked per item.
            while (commandQueue.Count > 0)
            {
                try
                {
                    if (PhotonNetwork.IsMasterClient)
                    {
                        ProcessNetworkEvents_OnHostSide(cm, commands, activateEventLocally);
                    }
                    else
                    {
                        ProcessNetworkEvents_OnClientSide(activateEventLocally);
                    }
                }
                catch (Exception e)
                {
                    Utils.logger.LogError($"ChaosModNetwork->ProcessNetworkEvents (host {PhotonNetwork.IsMasterClient}): {e}");
                }
            }
        }

        private static void ProcessNetworkEvents_OnHostSide(ICommandManager cm, Dictionary<string, IInternalStandaloneCommand> commands, Action<IEventsData> activateEventLocally)
        {
            DataSource ds = commandQueue.Dequeue();
            Utils.logger.LogInfo($"ChaosModNetwork->ProcessNetworkEvents_OnHostSide event id {ds.eventID} for {ds.playerID}");

            // Only the host sends ANY_PLAYER_ID, so a host that receives it treats the request as
            // invalid.
            if (ds.playerID == ANY_PLAYER_ID)
            {
                Utils.logger.LogError($"ChaosModNetwork->ProcessNetworkEvents_OnHostSide should not get here any player ID");
                return;
            }

            string rawCommand = cm.GetCommandData(ds.eventID)?.Trim();
            if (string.IsNullOrEmpty(rawCommand))
            {
                Utils.logger.LogWarn($"ChaosModNetwork->ProcessNetworkEvents_OnHostSide can't find commands");
                return;
            }
            string[] eventCommands = CommandConsole.ParseCommandLine(rawCommand);

            // Worked path for an event whose commands include a sync command, with three other
            // players: the host activates it locally, host actions run once per command for each
            // of the three, and one broadcast with ANY_PLAYER_ID reaches them all.
            if (AnyCommandRequiresNetworkSync(eventCommands, commands))
            {
                activateEventLocally.Invoke(ds.ToEventData());

                ApplyCommandsHostEffects(eventCommands, ANY_PLAYER_ID, commands);

                DataSource anyPlayerDs = ds;
                anyPlayerDs.playerID = ANY_PLAYER_ID;
                RequestEventRPC(RpcTarget.Others, anyPlayerDs);
            }
            else
            {
                // The request is forwarded with its original playerID; clients other than that
                // player skip it.
                ApplyCommandsHostEffects(eventCommands, ds.playerID, commands);

                RequestEventRPC(RpcTarget.Others, ds);
            }
        }

        public static bool AnyCommandRequiresNetworkSync(string[] eventCommands, Dictionary<string, IInternalStandaloneCommand> commands)
        {
            foreach (string command in eventCommands)
            {
                // The first token of each command is its id. An unknown id throws on the
                // dictionary lookup, and the catch returns false for the whole event without
                // checking the rest.
                string commandId = CommandConsole.ParseArgs(command)[0];

                try
                {
                    // Commands that do not implement INetworkSyncCommand count as not needing
                    // sync.
                    if ((commands[commandId] as INetworkSyncCommand)?.NeedSendToOthers() == true)
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Utils.logger.LogError($"ChaosModNetwork->AnyCommandRequiresNetworkSync: {e}");
                    return false;
                }
            }

            return false;
        }

        public static void ApplyCommandsHostEffects(string[] eventCommands, int playerID, Dictionary<string, IInternalStandaloneCommand> commands)
        {
            Character[] targets;
            if (playerID == ANY_PLAYER_ID)
            {
                // The host's own character is excluded because the host already ran the event
                // through activateEventLocally.
                targets = GameUtils.Players.Where(ch => ch != null && ch != Character.localCharacter).ToArray();
            }
            else
            {
                // playerID is matched as a network id, the same value clients compare against
                // photonView.ViewID.
                var target = GameUtils.GetCharacterByNetworkID(playerID);
                if (target == null)
                {
                    Utils.logger.LogError($"ChaosModNetwork->ApplyCommandsHostEffect: null target");
                    return;
                }

                targets = new[] { target };
            }

            foreach (Character target in targets)
            {
                foreach (string command in eventCommands)
                {
                    // Arguments after the id go to ExecuteHostAction. Commands that are not
                    // IHostNetworkCommand are skipped, and a failure is logged per command and
                    // target so the others still run.
                    string[] parsedCommands = CommandConsole.ParseArgs(command);
                    string commandId = parsedCommands[0];

                    try
                    {
                        (commands[commandId] as IHostNetworkCommand)?.ExecuteHostAction(parsedCommands.Skip(1), target);
                    }
                    catch (Exception e)
                    {
                        Utils.logger.LogError($"ChaosModNetwork->ApplyCommandsHostEffect cmd {command}, target {target.name}, id {target.photonView.ViewID}: {e}");
                    }
                }
            }
        }

        private static void ProcessNetworkEvents_OnClientSide(Action<IEventsData> activateEventLocally)
        {
            DataSource ds = commandQueue.Dequeue();
            // Local activation happens only for broadcast events or events addressed to this
            // client's ViewID.
            if (ds.playerID == ANY_PLAYER_ID || ds.playerID == Character.localCharacter.photonView.ViewID)
            {
                Utils.logger.LogInfo($"ChaosModNetwork->ProcessNetworkEvents_OnClientSide event id {ds.eventID} for {ds.playerID}");

                activateEventLocally.Invoke(ds.ToEventData());
            }
            else
            {
                Utils.logger.LogInfo($"ChaosModNetwork->ProcessNetworkEvents_OnClientSide event id {ds.eventID} for other player {ds.playerID}. Skipped.");
            }
        }
    }
}
