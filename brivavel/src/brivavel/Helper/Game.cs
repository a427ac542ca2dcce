/*
 * Static access point to the running game. It resolves the player, inventory, sky, weather and
 * other managers on each read, and it checks whether a network session is usable. It runs console
 * commands by calling the console's private method through reflection. Several members only log
 * their arguments. The commands call IsInvalidNetwork before touching remote players and use
 * Player as the local player throughout.
 */
using ModHelper;
using System.Reflection;
using UnityEngine.AzureSky;

namespace brivavel.Helper {
    public static class Game {
        public static void RunConsoleCommand(string command) {
            try {
                // Null, empty and whitespace-only commands are rejected before the console is
                // touched.
                if (string.IsNullOrEmpty(command?.Trim())) {
                    LoggerFactory.Logger.Log("command invalid");
                    return;
                }
                if (MeshCombineStudio.Console.instance == null) {
                    LoggerFactory.Logger.Log("game console is null");
                    return;
                }

                // ExecuteCommand is not public, so it is looked up by reflection on each call. If
                // the lookup fails or the command throws, the exception reaches the catch below
                // and is logged, not rethrown.
                typeof(MeshCombineStudio.Console).GetMethod("ExecuteCommand", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MeshCombineStudio.Console.instance, new object[] { command });
                LoggerFactory.Logger.Log("ExecuteCmd success");
            }
            catch (System.Exception e) {
                LoggerFactory.Logger.Log(string.Format("ExecuteCmd error: {0}", e));
            }
        }

        /// <summary>
        /// Nothing is cached in this class; every property read goes to ComponentManager.
        /// </summary>
        public static Network_Player Player => ComponentManager<Network_Player>.Value;
        public static PlayerInventory PlayerInventory => ComponentManager<PlayerInventory>.Value;
        public static AzureSkyController AzureSky => ComponentManager<AzureSkyController>.Value;
        public static WeatherManager WeatherManager => ComponentManager<WeatherManager>.Value;

        public static RaftBounds RaftBounds => ComponentManager<RaftBounds>.Value;

        public static Settings Settings => ComponentManager<Settings>.Value;

        /// <summary>
        /// Assumes Player is set. Returns true when there is no network or its remote user table is
        /// missing, and callers then skip syncing.
        /// </summary>
        public static bool IsInvalidNetwork() {
            Raft_Network network = Player.Network;
            return network == null || network.remoteUsers == null;
        }

        /// <summary>
        /// Only writes the message to the mod log.
        /// </summary>
        public static void SendLocalChatMessage(string message) {
            try {
                LoggerFactory.Logger.Log("SendLocalChatMessage: " + message);
            }
            catch (System.Exception ex) {
                LoggerFactory.Logger.Log(string.Format("SendLocalChatMessage error: {0}", ex));
            }
        }

        // Called by the commands written for Green Hell.
        public static PlayerConditionModule PlayerCondition => PlayerConditionModule.Get();
        public static PlayerDiseasesModule Diseases => PlayerDiseasesModule.Get();
        public static BodyInspectionController BodyInspectionController => BodyInspectionController.Get();
        public static GreenHellGame GreenHellGame => GreenHellGame.Instance;
        /// <summary>
        /// From here on, components come from ComponentManager instead of the modules' own Get or
        /// Instance accessors.
        /// </summary>
        public static PlayerInjuryModule PlayerInjuryModule => ComponentManager<PlayerInjuryModule>.Value;
        public static PlayerSanityModule PlayerSanityModule => ComponentManager<PlayerSanityModule>.Value;
        public static InventoryBackpack InventoryBackpack => ComponentManager<InventoryBackpack>.Value;
        public static FPPController FPPController => ComponentManager<FPPController>.Value;
        public static SleepController SleepController => ComponentManager<SleepController>.Value;
        public static SkillsManager SkillsManager => ComponentManager<SkillsManager>.Value;
        public static AIManager AIManager => ComponentManager<AIManager>.Value;
        public static MainLevel MainLevel => ComponentManager<MainLevel>.Value;

        // Called by the commands written for Rogue Legacy 2.
        public static T ParseEnum<T>(string value) where T : struct => (T)System.Enum.Parse(typeof(T), value);

        /// <summary>
        /// Only logs the request: what that game does for it is not written here.
        /// </summary>
        public static void SetWeapon(AbilityType abilityType, bool isPrimary) {
            LoggerFactory.Logger.Log($"SetWeapon {abilityType} {isPrimary}");
        }

        /// <summary>
        /// Only logs the request: what that game does for it is not written here.
        /// </summary>
        public static void GiveRelic(RelicType relicType, int count, bool isEquipped, bool isNonCommon) {
            LoggerFactory.Logger.Log($"GiveRelic {relicType} {count} {isEquipped} {isNonCommon}");
        }

        /// <summary>
        /// Only logs the request: what that game does for it is not written here.
        /// </summary>
        public static void GiveRelicDrop(RelicType relicType, RelicModType modType) {
            LoggerFactory.Logger.Log($"GiveRelicDrop {relicType} {modType}");
        }
    }
}
