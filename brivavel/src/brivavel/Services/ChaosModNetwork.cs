/*
 * Carries chaos events between host and clients as specially framed chat messages and runs them
 * later on the game thread. A message holds the prefix, then side, player id, event id, language
 * and username joined by '|', then the check character. The chat patch passes every incoming line
 * to HandleChatMessage, which decodes it and queues it when this machine is the targeted side.
 * ProcessNetworkEvents drains the static queue: the host forwards each request to clients and runs
 * host-only command actions for the target players. A client runs an event locally when it targets
 * everyone or that client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EventsIO.Interfaces;
using UnityEngine.Events;

namespace brivavel.Services
{
    public class ChaosModNetwork
    {
        /// <summary>
        /// Marks the start of a mod message; any chat line without it is left to the game.
        /// </summary>
        const string CHAT_PREFIX = "[CHAOS_TRICKS]";
        const string SIDE_HOST = "1";
        const string SIDE_CLIENT = "2";
        /// <summary>
        /// used to check virgin messages in chat
        /// </summary>
        const string CHECK_BLOCK = "\u3164";
        /// <summary>
        /// Player id meaning every client. ApplyCommandsHostEffectsForOthers excludes the host from
        /// it, and the host-side handler rejects it as a request.
        /// </summary>
        public const ulong ANY_PLAYER_ID = ulong.MaxValue; 
        /// <summary>
        /// Filled by AddEvent from chat callbacks and emptied by ProcessNetworkEvents.
        /// </summary>
        private static readonly Queue<DataSource> commandQueue = new Queue<DataSource>();

        /// <summary>
        /// used to check if this message is ours
        /// side is a target side of the message
            /// "1" - host; 
            /// "2" - clients;
        /// playerID is a target player id.
        /// </summary>
        public static bool HandleChatMessage(string msg, PlayerInfo sender)
        {
            Utils.logger.LogDebugInfo($"HandleChatMessage debug: {msg}");

            // Returns false for anything not framed as a mod message, so the game handles it
            // normally. From here on, every framed message returns true and is swallowed, even
            // when malformed.
            if (msg == null || !msg.StartsWith(CHAT_PREFIX) || !msg.EndsWith(CHECK_BLOCK))
            {
                return false;
            }

            if(msg.Length == CHAT_PREFIX.Length)
            {
                Utils.logger.LogWarning($"HandleChatMessage warn: wrong msg len");
                return true;
            }

            // Strips the prefix and the trailing check character; for example,
            // "[CHAOS_TRICKS]2|5|ev|en|bob" plus the check character yields "2|5|ev|en|bob".
            var rawData = msg.Substring(CHAT_PREFIX.Length, msg.Length - CHAT_PREFIX.Length - CHECK_BLOCK.Length);

            // Blank fields are removed before reading, so any later fields move up one position.
            var itemsEnumerable = rawData
                .Split('|')
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(x => x.Trim());
            // Fewer than three fields is only logged; decoding continues with whatever fields
            // exist.
            if(itemsEnumerable.Count() < 3)
            {
                Utils.logger.LogError($"HandleChatMessage error: wrong items count, got {itemsEnumerable.Count()}");
            }
            var items = itemsEnumerable.GetEnumerator();
            // The first field picks the side: "1" is handled on the host and "2" on clients;
            // anything else is logged and dropped.
            string side = items.ReadStringOrDefault();
            var data = new DataSource(items);

            switch(side)
            {
                case SIDE_HOST: 
                    ActivateHostEvent_ChatCallback(data);
                    break;
                case SIDE_CLIENT: 
                    ActivateClientEvent_ChatCallback(data);
                    break;
                default:
                    Utils.logger.LogError($"HandleChatMessage error: wrong target side {side}");
                    break;
            }

            return true;
        }

        /// <summary>
        /// Side-1 messages are queued only on the host; every other machine ignores them.
        /// </summary>
        static void ActivateHostEvent_ChatCallback(DataSource data)
        {
            try
            {
                if(!GameUtils.IsHost())
                {
                    return;
                }

                Utils.logger.LogInfo($"{nameof(ChaosModNetwork)}->{nameof(ActivateHostEvent_ChatCallback)} triggered");

                AddEvent(data);
            }
            catch (Exception ex)
            {
                Utils.logger.LogError($"{nameof(ChaosModNetwork)}->{nameof(ActivateHostEvent_ChatCallback)} error: {ex}");
            }
        }
        
        /// <summary>
        /// Side-2 messages are ignored on the host and queued everywhere else; the per-player
        /// filter comes later in ProcessNetworkEvents_OnClientSide.
        /// </summary>
        static void ActivateClientEvent_ChatCallback(DataSource data)
        {
            try
            {
                if(GameUtils.IsHost())
                {
                    return;
                }

                Utils.logger.LogInfo($"{nameof(ChaosModNetwork)}->{nameof(ActivateClientEvent_ChatCallback)} triggered");

                AddEvent(data);
            }
            catch (Exception ex)
            {
                Utils.logger.LogError($"{nameof(ChaosModNetwork)}->{nameof(ActivateClientEvent_ChatCallback)} error: {ex}");
            }
        }

        /// <summary>
        /// call this only for host side
        /// </summary>
        public static void ActivateEventOnHostSide(ulong playerID, IEventsData data)
        {
            Utils.logger.LogInfo($"{nameof(ChaosModNetwork)}->{nameof(ActivateEventOnHostSide)} triggered for {playerID} {data.EventID}");
            try
            {
                // Sends a side-1 message asking the host to run the event for playerID. Every
                // machine receives it through chat, but only the host queues it.
                TextChatManager.SendChatMessage($"{CHAT_PREFIX}{SIDE_HOST}|{playerID}|{data.EventID}|{data.Lang}|{data.Username}{CHECK_BLOCK}");
            }
            catch(Exception ex)
            {
                Utils.logger.LogError($"{nameof(ChaosModNetwork)}->{nameof(ActivateEventOnHostSide)} error: {ex}");
            }
        }

        public static void ActivateEventForOthers(DataSource data)
        {
            Utils.logger.LogInfo($"{nameof(ChaosModNetwork)}->{nameof(ActivateEventForOthers)} triggered for {data.playerID} {data.eventID}");
            try
            {
                // Sends a side-2 message; each client then compares the player id with its own.
                TextChatManager.SendChatMessage($"{CHAT_PREFIX}{SIDE_CLIENT}|{data.playerID}|{data.eventID}|{data.lang}|{data.username}{CHECK_BLOCK}");
            }
            catch(Exception ex)
            {
                Utils.logger.LogError($"{nameof(ChaosModNetwork)}->{nameof(ActivateEventForOthers)} error: {ex}");
            }
        }

        /// <summary>
        /// Reports whether any command line names a command implementing INetworkApplyOnce, and the
        /// first such command sets sendToOtherClients. A name missing from the dictionary throws on
        /// lookup, which is logged and makes the whole result false, even if a later line would
        /// match.
        /// </summary>
        static bool AnyCommandRequiresOnlyApplyOnce(string[] eventCommands, Dictionary<string, Commands.Interfaces.IInternalStandaloneCommand> commands, out bool sendToOtherClients)
        {
            foreach(var cmdLine in eventCommands)
            {
                // The first parsed token is the command name and the rest are its arguments.
                var args = ModHelper.CommandConsole.ParseArgs(cmdLine);
                var cmdName = args[0];
                try
                {
                    var cmd = commands[cmdName] as Commands.Interfaces.INetworkApplyOnce;
                    if(cmd != null)
                    {
                        sendToOtherClients = cmd.ShouldTriggerClientSideForOthers();
                        return true;
                    }
                }
                catch(Exception ex)
                {
                    Utils.logger.LogError($"{nameof(ChaosModNetwork)}->AnyCommandRequiresNetworkSync: {ex}");
                    sendToOtherClients = false;
                    return false;
                }
            }
            sendToOtherClients = false;
            return false;
        }

        static void AddEvent(DataSource data)
        {
            Utils.logger.LogInfo($"{nameof(ChaosModNetwork)}->{nameof(AddEvent)} triggered for {data.playerID} {data.eventID}");
            if(commandQueue == null)
            {
                Utils.logger.LogError($"{nameof(ChaosModNetwork)}->{nameof(AddEvent)} an attempt to store events before initiating");
                return;
            }
            // Only queues the event; nothing runs until ProcessNetworkEvents drains the queue.
            commandQueue.Enqueue(data);
        }

        /// <summary>
        /// should be called only from game main thread, i.e.not from chat callbacks
        /// </summary>
        public static void ProcessNetworkEvents(
            ModHelper.Interfaces.ICommandManager cm,
            Dictionary<string, Commands.Interfaces.IInternalStandaloneCommand> commands,
            Action<IEventsData> activateEventLocally)
        {
            // Host status is read once for the whole drain. Each helper dequeues one entry before
            // doing anything else, so an entry that throws is logged and not retried, and the loop
            // goes on.
            bool isHost = GameUtils.IsHost();
            while (commandQueue.Count > 0)
            {
                try
                {
                    if(isHost)
                    {
                        ProcessNetworkEvents_OnHostSide(cm, commands, activateEventLocally);
                        continue;
                    }
                    
                    ProcessNetworkEvents_OnClientSide(activateEventLocally);
                }
                catch (Exception ex)
                {
                    Utils.logger.LogError($"{nameof(ChaosModNetwork)}->{nameof(ProcessNetworkEvents)} (host {isHost}): {ex}");
                }
            }
        }

        /// <summary>
        /// Handles one request from a client; requests aimed at everyone or at the host are
        /// rejected. If any command is apply-once, the event is forwarded once, to every client
        /// when that command asks or otherwise to the sender. Host actions then run only for the
        /// sender. Otherwise the event goes to the sender, or, with applyEffectsToAll, to every
        /// client and the host itself, and host actions run for those clients.
        /// </summary>
        static void ProcessNetworkEvents_OnHostSide(
            ModHelper.Interfaces.ICommandManager cm,
            Dictionary<string, Commands.Interfaces.IInternalStandaloneCommand> commands,
            Action<IEventsData> activateEventLocally)
        {
            var data = commandQueue.Dequeue();
            Utils.logger.LogInfo($"{nameof(ChaosModNetwork)}->{nameof(ProcessNetworkEvents_OnHostSide)} event id {data.eventID} for {data.playerID}");

            if(data.playerID == ANY_PLAYER_ID || data.playerID == GameUtils.GetCurrentPlayerGUID())
            {
                Utils.logger.LogError($"{nameof(ChaosModNetwork)}->{nameof(ProcessNetworkEvents_OnHostSide)} should not get here any player ID or host ID (got {data.playerID})");
                return;
            }
            
            // trigger commands for a host
            var eventCommands = cm.GetCommandData(data.eventID, true)?.Trim();
            if(string.IsNullOrEmpty(eventCommands))
            {
                Utils.logger.LogWarning($"{nameof(ChaosModNetwork)}->{nameof(ProcessNetworkEvents_OnHostSide)} can't find commands");
                return;
            }
            var splittedCommands = ModHelper.CommandConsole.ParseCommandLine(eventCommands);
            var sendForAll = SettingsManager.Data.applyEffectsToAll;
            var playerID = sendForAll ? ANY_PLAYER_ID : data.playerID;
            bool onlyOnceApply = AnyCommandRequiresOnlyApplyOnce(splittedCommands, commands, out bool sendToOtherClients);
            if(onlyOnceApply)
            {
                var senderID = data.playerID;
                if(sendToOtherClients)
                    data.playerID = ANY_PLAYER_ID;
                ActivateEventForOthers(data);
                ApplyCommandsHostEffectsForOthers(splittedCommands, senderID, commands);
            }
            else
            {
                data.playerID = playerID;
                ActivateEventForOthers(data);
                if (sendForAll)
                {
                    // With effects for everyone, the host also runs the event locally.
                    activateEventLocally.Invoke(data.ToEventData());
                }
                ApplyCommandsHostEffectsForOthers(splittedCommands, playerID, commands);
            }
        }

        /// <summary>
        /// call this only from the host side
        /// </summary>
        public static void ActivateNetworkEventByHost(
            ModHelper.Interfaces.ICommandManager cm,
            Dictionary<string, Commands.Interfaces.IInternalStandaloneCommand> commands,
            IEventsData data)
        {
            // Used when the host itself triggers an event. An apply-once command that asks for
            // others sends the event to all clients and stops there. Otherwise, only with
            // applyEffectsToAll set, the event goes to all clients and host actions run for them;
            // with the setting off, nothing is sent.
            var eventCommands = cm.GetCommandData(data.EventID, true)?.Trim();
            var splittedCommands = ModHelper.CommandConsole.ParseCommandLine(eventCommands);
            bool anyOnlyOnceApply = AnyCommandRequiresOnlyApplyOnce(splittedCommands, commands, out bool sendToOtherClients);
            if(anyOnlyOnceApply && sendToOtherClients)
            {
                ActivateEventForOthers(new DataSource(ANY_PLAYER_ID, data));
                return;
            }
            if(SettingsManager.Data.applyEffectsToAll)
            {
                ActivateEventForOthers(new DataSource(ANY_PLAYER_ID, data));
                ApplyCommandsHostEffectsForOthers(splittedCommands, ANY_PLAYER_ID, commands);
            }
        }

        /// <summary>
        /// For each target player, runs every command line whose command implements
        /// IHostNetworkCommand, passing the arguments after the name and the target. ANY_PLAYER_ID
        /// targets every player but the local host; a single id must resolve to a non-host player,
        /// or nothing runs.
        /// </summary>
        static void ApplyCommandsHostEffectsForOthers(
            string[] eventCommands,
            ulong targetPlayerID,
            Dictionary<string, Commands.Interfaces.IInternalStandaloneCommand> commands)
        {
            PlayerInfo[] targetPlayers;
            if(targetPlayerID == ANY_PLAYER_ID)
            {
                var hostPlayer = GameUtils.GetCurrentPlayer();
                targetPlayers = GameUtils.Players.Where(ch => ch != hostPlayer).ToArray();
            }
            else if(targetPlayerID != GameUtils.GetCurrentPlayerGUID())
            {
                var targetPlayer = GameUtils.GetPlayerByNetworkID(targetPlayerID);
                if(targetPlayer == null)
                {
                    Utils.logger.LogError($"{nameof(ChaosModNetwork)}->{nameof(ApplyCommandsHostEffectsForOthers)}: null target");
                    return;
                }
                targetPlayers = new[] { targetPlayer };
            }
            else
            {
                Utils.logger.LogError($"{nameof(ChaosModNetwork)}->{nameof(ApplyCommandsHostEffectsForOthers)}: target player is host");
                return;
            }

            foreach(var targetPlayer in targetPlayers)
            {
                foreach(var cmdLine in eventCommands)
                {
                    var args = ModHelper.CommandConsole.ParseArgs(cmdLine);
                    var cmdName = args[0];
                    try
                    {
                        var cmd = commands[cmdName] as Commands.Interfaces.IHostNetworkCommand;
                        if(cmd != null)
                        {
                            cmd.ExecuteHostAction(args.Skip(1), targetPlayer);
                        }
                    }
                    catch(Exception ex)
                    {
                        // An unknown command or a failing action is logged with the target's name
                        // and id, and the remaining lines and players still run.
                        string playerName = GameUtils.GetPlayerName(targetPlayer);
                        ulong id = GameUtils.GetPlayerGUID(targetPlayer);
                        Utils.logger.LogError($"{nameof(ChaosModNetwork)}->{nameof(ApplyCommandsHostEffectsForOthers)} cmd {cmdLine}, target {playerName}, id {id}: {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Runs the event locally only if it targets everyone or this client's own id; other events
        /// are logged and dropped.
        /// </summary>
        static void ProcessNetworkEvents_OnClientSide(Action<IEventsData> activateEventLocally)
        {
            var data = commandQueue.Dequeue();
            if(data.playerID == ANY_PLAYER_ID || data.playerID == GameUtils.GetCurrentPlayerGUID())
            {
                Utils.logger.LogInfo($"{nameof(ChaosModNetwork)}->{nameof(ProcessNetworkEvents_OnClientSide)} event id {data.eventID} for {data.playerID}");
                activateEventLocally.Invoke(data.ToEventData());
            }
            else
            {
                Utils.logger.LogInfo($"{nameof(ChaosModNetwork)}->{nameof(ProcessNetworkEvents_OnClientSide)} event id {data.eventID} for other player {data.playerID}. Skipped.");
            }
        }

        /// <summary>
        /// One event's wire fields, in the same order as the chat message after the side field.
        /// </summary>
        public struct DataSource
        {
            public ulong playerID;
            public string eventID;
            public string lang;
            public string username;

            public DataSource(ulong id, IEventsData data)
            {
                playerID = id;
                eventID = data.EventID;
                lang = data.Lang;
                username = data.Username;
            }

            public DataSource(IEnumerator<string> e)
            {
                // Fields are read in message order. ulong.Parse throws when the first field is not
                // an unsigned number, while the other fields fall back to empty, "en" and
                // "unknown".
                this.playerID = ulong.Parse(e.ReadStringOrDefault());
                this.eventID = e.ReadStringOrDefault("");
                this.lang = e.ReadStringOrDefault("en");
                this.username = e.ReadStringOrDefault("unknown");
            }

            /// <summary>
            /// Converts back to the event form used for local activation; playerID is not carried
            /// over.
            /// </summary>
            public EventsIO.EventsData ToEventData()
            {
                return new EventsIO.EventsData()
                {
                    Username = username,
                    EventID = eventID,
                    Lang = lang
                };
            }
        }
    }
}
