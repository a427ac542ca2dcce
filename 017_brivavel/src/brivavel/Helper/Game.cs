using ModHelper;
using System.Reflection;
using UnityEngine.AzureSky;

namespace brivavel.Helper {
    public static class Game {
        public static void RunConsoleCommand(string command) {
            try {
                // Whitespace-only or null commands are rejected before the console is touched.
                if (string.IsNullOrEmpty(command?.Trim())) {
                    LoggerFactory.Logger.Log("command invalid");
                    return;
                }
                // The console singleton can be absent, for example outside a loaded world, so the
                // call is skipped rather than thrown.
                if (MeshCombineStudio.Console.instance == null) {
                    LoggerFactory.Logger.Log("game console is null");
                    return;
                }

                // ExecuteCommand is non-public, so it is reached by reflection; any exception,
                // including one thrown inside the command, is caught and logged below.
                typeof(MeshCombineStudio.Console).GetMethod("ExecuteCommand", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MeshCombineStudio.Console.instance, new object[] { command });
                LoggerFactory.Logger.Log("ExecuteCmd success");
            }
            catch (System.Exception e) {
                LoggerFactory.Logger.Log(string.Format("ExecuteCmd error: {0}", e));
            }
        }

        public static Network_Player Player => ComponentManager<Network_Player>.Value;
        public static PlayerInventory PlayerInventory => ComponentManager<PlayerInventory>.Value;
        public static AzureSkyController AzureSky => ComponentManager<AzureSkyController>.Value;
        public static WeatherManager WeatherManager => ComponentManager<WeatherManager>.Value;

        public static RaftBounds RaftBounds => ComponentManager<RaftBounds>.Value;

        public static Settings Settings => ComponentManager<Settings>.Value;

        /// <summary>
        /// True when the local player has no network or no remote-user table; sync senders and
        /// receivers bail out on this.
        /// </summary>
        public static bool IsInvalidNetwork() {
            Raft_Network network = Player.Network;
            return network == null || network.remoteUsers == null;
        }

        /// <summary>
        /// Only logs the message; nothing is shown in game chat.
        /// </summary>
        public static void SendLocalChatMessage(string message) {
            try {
                LoggerFactory.Logger.Log("SendLocalChatMessage: " + message);
            }
            catch (System.Exception ex) {
                LoggerFactory.Logger.Log(string.Format("SendLocalChatMessage error: {0}", ex));
            }
        }
    }
}
