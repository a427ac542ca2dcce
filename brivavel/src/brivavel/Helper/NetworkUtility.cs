using EventsIO.Interfaces;
using ModHelper;
using System.Collections.Generic;

namespace brivavel.Helper
{
    /// <summary>
    /// Used to send events from host to the clients in the game; Client to Host or ALL
    /// </summary>
    class NetworkUtility
    {
        /// <summary>
        /// One shared instance handles every send and receive.
        /// </summary>
        public static NetworkUtility Instance { get; private set; } = new NetworkUtility();
        /// <summary>
        /// Separates the four fields of an event message, so a field holding this character no
        /// longer splits into the same four parts.
        /// </summary>
        public const char EVENT_MESSAGE_SEPARATOR = '&';

        /// <summary>
        /// Ids match exactly and case-sensitively; an id in none of these sets fails all three
        /// checks.
        /// </summary>
        readonly HashSet<string> onlyHostEvents = new HashSet<string> { "time_day", "time_night", "weather_clear", "weather_rain", "save_game" };
        readonly HashSet<string> onlyClientEvents = new HashSet<string> { "item_rain_coconuts", "item_rain_stones", "item_rain_logs", "player_suicide" };
        readonly HashSet<string> forAllEvents = new HashSet<string> { "kill_all_enemies" };

        /// <summary>
        /// Check if event should be executed only by session master
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsOnlyHostEvent(string id)
        {
            return onlyHostEvents.Contains(id);
        }

        /// <summary>
        /// Check if event should be executed only by all except for the host
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsOnlyClientEvent(string id)
        {
            return onlyClientEvents.Contains(id);
        }

        /// <summary>
        /// Check if event should be executed by all players
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsForAllEvent(string id)
        {
            return forAllEvents.Contains(id);
        }

        /// <summary>
        /// Multiplayer or singleplayer?
        /// </summary>
        public bool IsMultiplayer { get => P2PSession.Instance.GetGameVisibility() != P2PGameVisibility.Singleplayer; }

        /// <summary>
        /// Multiplayer master or not?
        /// </summary>
        public bool IsSessionMaster { get => P2PSession.Instance.GetSessionMaster(false).m_Address == P2PSession.Instance.LocalPeer.m_Address; }

        /// <summary>
        /// Convert IEventsData to the string to transmit it over the network
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string GetEventMessage(IEventsData data)
        {
            // Field order must match the indexes read in GetDataFromMessage: id, cost, lang,
            // username. Example: "save_game&100&en&viewer".
            return data.EventID + EVENT_MESSAGE_SEPARATOR + data.Cost + EVENT_MESSAGE_SEPARATOR + data.Lang + EVENT_MESSAGE_SEPARATOR + data.Username;
        }

        /// <summary>
        /// Convert string to IEventsData
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private EventsIO.EventsData GetDataFromMessage(string message)
        {
            LoggerFactory.Logger.Log("GetDataFromMessage message " + message);
            // A null payload gives null, and both handlers then drop the message without acting.
            if (message == null)
            {
                return null;
            }

            // Fewer than four parts is rejected; parts past the fourth are ignored.
            string[] splited = message.Split(EVENT_MESSAGE_SEPARATOR);
            if (splited.Length < 4)
            {
                LoggerFactory.Logger.Log("GetDataFromMessage malformed message " + message);
                return null;
            }

            return new EventsIO.EventsData()
            {
                EventID = splited[0],
                Cost = splited[1],
                Lang = splited[2],
                Username = splited[3]
            };
        }

        /// <summary>
        /// Register network handlers for EventMessage. Handler for events and handler for alert msgs
        /// </summary>
        public void RegEventMessage()
        {
            // Type 57 carries events to execute and must match the id written by SendMessageToAll
            // and SendMessageToHost.
            P2PSession.Instance.RegisterHandler(57, (msg) =>
            {
                LoggerFactory.Logger.Log(string.Format("RegEventMessage event {0}", msg));
                // Reads the single string the sender wrote with writer.Write.
                string sender_addr = msg.m_Reader.ReadString();
                EventsIO.EventsData data = GetDataFromMessage(sender_addr);
                if (data == null)
                {
                    return;
                }
                InteractiveMod.Instace.ProcessCommands(data);
            });

            // Type 58 carries alerts: the event is only shown, never executed.
            P2PSession.Instance.RegisterHandler(58, (msg) =>
            {
                LoggerFactory.Logger.Log(string.Format("RegEventMessage alert {0}", msg));
                string sender_addr = msg.m_Reader.ReadString();
                EventsIO.EventsData data = GetDataFromMessage(sender_addr);
                if (data == null)
                {
                    return;
                }
                InteractiveMod.Instace.ShowAlert(data);
            });
        }

        /// <summary>
        /// Send message to all players through the network
        /// </summary>
        /// <param name="msg"></param>
        public void SendMessageToAll(string msg)
        {
            P2PNetworkWriter writer = new P2PNetworkWriter();

            // Must match the event handler id registered in RegEventMessage.
            writer.StartMessage(57);
            writer.Write(msg);
            writer.FinishMessage();

            P2PSession.Instance.SendWriterToAll(writer, 0);
        }

        /// <summary>
        /// Send alert msg to all players through the network
        /// </summary>
        /// <param name="msg"></param>
        public void SendAllertToAll(string msg)
        {
            P2PNetworkWriter writer = new P2PNetworkWriter();

            // 58 routes to the alert handler, so receivers display it without running it.
            writer.StartMessage(58);
            writer.Write(msg);
            writer.FinishMessage();

            P2PSession.Instance.SendWriterToAll(writer, 0);
        }

        /// <summary>
        /// Send message to host through the network
        /// </summary>
        /// <param name="msg"></param>
        public void SendMessageToHost(string msg)
        {
            // Sent only to the session master rather than broadcast, still using the event id 57.
            P2PPeer session_master = P2PSession.Instance.GetSessionMaster(false);
            P2PNetworkWriter writer = new P2PNetworkWriter();

            writer.StartMessage(57);
            writer.Write(msg);
            writer.FinishMessage();

            P2PSession.Instance.SendWriterTo(session_master, writer, 0);
        }
    }
}
