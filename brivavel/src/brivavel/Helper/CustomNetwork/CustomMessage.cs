/*
 * Builds the mod's own network messages on top of the game's Message_OnEditText. Each message
 * joins a numeric custom type and a JSON payload into one text and is sent under the base
 * Messages.Authentification type. IsCustomMessage tells whether an id is one of these custom
 * types. The static Generate methods serialise a data object, attach the local player as behaviour
 * and object index, and return a message ready for EventNetworkWorker to send.
 */
using System;

namespace brivavel.Helper.CustomNetwork
{
    public class CustomMessage : Message_OnEditText
    {
        /// <summary>
        /// Separates the custom type from the payload in the message text, for example
        /// "7873&amp;&amp;{...}" for a fall damage sync.
        /// </summary>
        public const string DELIMITER = "&&";

        /// <summary>
        /// Custom type ids, each distinct, from 7868 to 7883. A new type needs a value here and an
        /// entry in ids.
        /// </summary>
        public const int PlayerToOtherEventMessageType = 7868;
        public const int HostToClientEventMessageType = 7869;
        public const int ClientToHostEventMessageType = 7870;
        public const int SyncPlayerScaleMessageType = 7871;
        public const int SyncSpawnNameMessageType = 7872;
        public const int SyncFallDamageMessageType = 7873;
        public const int SyncGravityMessageType = 7874;
        public const int SyncHealthMessageType = 7875;
        public const int SyncHungerMessageType = 7876;
        public const int SyncJumpMessageType = 7877;
        public const int SyncOxygenMessageType = 7878;
        public const int SyncSpeedMessageType = 7879;
        public const int SyncSwimMessageType = 7880;
        public const int SyncThirstMessageType = 7881;
        public const int SyncInfiniteHealthMessageType = 7882;
        public const int SyncInfiniteOxygenMessageType = 7883;

        /// <summary>
        /// Holds every custom type id. IsCustomMessage checks only this list, so a constant left
        /// out of it is not recognised.
        /// </summary>
        private static int[] ids = new int[]
        {
            PlayerToOtherEventMessageType,
            HostToClientEventMessageType,
            ClientToHostEventMessageType,
            SyncPlayerScaleMessageType,
            SyncSpawnNameMessageType,
            SyncFallDamageMessageType,
            SyncGravityMessageType,
            SyncHealthMessageType,
            SyncHungerMessageType,
            SyncJumpMessageType,
            SyncOxygenMessageType,
            SyncSpeedMessageType,
            SyncSwimMessageType,
            SyncThirstMessageType,
            SyncInfiniteHealthMessageType,
            SyncInfiniteOxygenMessageType
        };

        public static bool IsCustomMessage(int id)
        {
            // Linear search over the 16 entries.
            return Array.IndexOf(ids, id) != -1;
        }

        public CustomMessage() { }

        /// <summary>
        /// The custom type and text are merged into the single text field, and the base message
        /// type is fixed to Messages.Authentification for every custom message.
        /// </summary>
        public CustomMessage(int customType, MonoBehaviour_Network behavior, string text, uint objectIndex)
            : base(Messages.Authentification, behavior, customType + DELIMITER + text, objectIndex) { }

        /// <summary>
        /// These three event builders take the same TriggerEventData and differ only in the custom
        /// type they stamp.
        /// </summary>
        public static CustomMessage GeneratePlayerToOtherEventMessageType(Data.TriggerEventData data)
        {
            // Behaviour and object index are always the local player's; for syncs, the affected
            // player is read from the payload's playerId.
            var behavior = Game.Player;
            // Serialising creates no new id; the unique message id was set when the data object
            // was constructed.
            string info = data.GetData();
            return new CustomMessage(PlayerToOtherEventMessageType, behavior, info, behavior.ObjectIndex);
        }

        public static CustomMessage GenerateHostToClientEventMessage(Data.TriggerEventData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(HostToClientEventMessageType, behavior, info, behavior.ObjectIndex);
        }

        public static CustomMessage GenerateClientToHostEventMessage(Data.TriggerEventData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(ClientToHostEventMessageType, behavior, info, behavior.ObjectIndex);
        }
        /// <summary>
        /// Each sync builder stamps one custom type and takes the data class that matches its
        /// payload.
        /// </summary>
        public static CustomMessage GenerateSyncPlayerScaleMessage(Data.PlayerScaleData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncPlayerScaleMessageType, behavior, info, behavior.ObjectIndex);
        }
        public static CustomMessage GenerateSyncSpawnNameMessage(Data.SpawnNameData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncSpawnNameMessageType, behavior, info, behavior.ObjectIndex);
        }
        /// <summary>
        /// Fall damage needs two values, so it has its own data class instead of FloatValueData.
        /// </summary>
        public static CustomMessage GenerateSyncFallDamageMessage(Data.FallDamageData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncFallDamageMessageType, behavior, info, behavior.ObjectIndex);
        }
        /// <summary>
        /// Gravity, health, hunger, jump, oxygen, swim and thirst all take FloatValueData, so the
        /// custom type alone tells them apart.
        /// </summary>
        public static CustomMessage GenerateSyncGravityMessage(Data.FloatValueData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncGravityMessageType, behavior, info, behavior.ObjectIndex);
        }
        public static CustomMessage GenerateSyncHealthMessage(Data.FloatValueData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncHealthMessageType, behavior, info, behavior.ObjectIndex);
        }
        public static CustomMessage GenerateSyncHungerMessage(Data.FloatValueData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncHungerMessageType, behavior, info, behavior.ObjectIndex);
        }
        public static CustomMessage GenerateSyncJumpMessage(Data.FloatValueData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncJumpMessageType, behavior, info, behavior.ObjectIndex);
        }
        public static CustomMessage GenerateSyncOxygenMessage(Data.FloatValueData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncOxygenMessageType, behavior, info, behavior.ObjectIndex);
        }
        /// <summary>
        /// Speed carries two floats in TwoFloatValueData.
        /// </summary>
        public static CustomMessage GenerateSyncSpeedMessage(Data.TwoFloatValueData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncSpeedMessageType, behavior, info, behavior.ObjectIndex);
        }
        public static CustomMessage GenerateSyncSwimMessage(Data.FloatValueData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncSwimMessageType, behavior, info, behavior.ObjectIndex);
        }
        public static CustomMessage GenerateSyncThirstMessage(Data.FloatValueData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncThirstMessageType, behavior, info, behavior.ObjectIndex);
        }
        /// <summary>
        /// Infinite health carries a bool.
        /// </summary>
        public static CustomMessage GenerateSyncInfiniteHealthMessage(Data.BoolValueData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncInfiniteHealthMessageType, behavior, info, behavior.ObjectIndex);
        }
        public static CustomMessage GenerateSyncInfiniteOxygenMessage(Data.FloatValueData data)
        {
            var behavior = Game.Player;
            string info = data.GetData();
            return new CustomMessage(SyncInfiniteOxygenMessageType, behavior, info, behavior.ObjectIndex);
        }
    }
}
