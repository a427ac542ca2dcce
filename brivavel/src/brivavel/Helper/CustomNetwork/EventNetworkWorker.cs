/*
 * Sorts event ids by which side may run them and sends custom messages over Steam networking,
 * either through a direct P2P send or by RPC to all other players. The event sets are fixed at
 * construction and are queried by id. Both send methods log the message type and use reliable
 * delivery.
 */
using System.Collections.Generic;

namespace brivavel.Helper.CustomNetwork
{
    public class EventNetworkWorker
    {
        /// <summary>
        /// Has a public setter, so the shared instance can be replaced.
        /// </summary>
        public static EventNetworkWorker Instance { get; set; } = new EventNetworkWorker();

        /// <summary>
        /// Lookups in these sets are exact, case-sensitive matches on the event id.
        /// </summary>
        private readonly HashSet<string> onlyHostEvents = new HashSet<string>()
        {
            "item_rain_trash", "item_rain_barrels", "spawn_llama", "spawn_goat", "spawn_chicken", "spawn_stinkyfish", "spawn_bird", "spawn_shark", "spawn_bird_long", "spawn_shark_big", "spawn_shark_mega",
            "spawn_pig", "spawn_hyena", "spawn_boar", "spawn_bear", "spawn_polar", "spawn_mama", "raft_weather_random", "spawn_rat", "spawn_bees", "spawn_roach", "spawn_angelfish",
        };

        private readonly HashSet<string> onlyClientEvents = new HashSet<string>()
        {
            "player_wasd"
        };

        private readonly HashSet<string> onlyClientEventsWithAlert = new HashSet<string>()
        {
            "raft_color_random", "raft_color_chaos"
        };

        public bool IsOnlyHostEvent(string id)
        {
            return onlyHostEvents.Contains(id);
        }

        public bool IsOnlyClientEvent(string id)
        {
            return onlyClientEvents.Contains(id);
        }

        public bool IsOnlyClientEventWithAlert(string id)
        {
            return onlyClientEventsWithAlert.Contains(id);
        }

        public void SendNetworkMessageToHost(CustomMessage message)
        {
            LoggerFactory.Logger.Log(string.Format("client send event {0} to host", message.Type));
            Game.Player.SendP2P(message, Steamworks.EP2PSend.k_EP2PSendReliable);
        }

        public void SendNetworkMessageToOther(CustomMessage message)
        {
            LoggerFactory.Logger.Log(string.Format("send message {0} to other", message.Type));
            var network = Game.Player.Network;
            // Requires Game.Player and its Network to be set; the shown callers check
            // IsInvalidNetwork first.
            network.RPC(message, Target.Other, Steamworks.EP2PSend.k_EP2PSendReliable);
        }
    }
}
