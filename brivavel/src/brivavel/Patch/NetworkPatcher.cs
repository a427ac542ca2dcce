/*
 * Carries mod messages over the game's edit-text network message. After Message_OnEditText is
 * deserialized, a Harmony postfix checks whether its text is a four-digit code, then "&&", then a
 * JSON payload. Matching messages are deduplicated by a unique id in the JSON, parsed into the
 * data type for their code and handed to the matching static event. Other code subscribes to these
 * events; with no subscriber, a message is dropped after its id is recorded. The two directional
 * codes are filtered by Raft_Network.IsHost.
 */
using System;
using ModHelper.Interfaces;
using HarmonyLib;
using Unity.Netcode;

using brivavel.Helper;
using brivavel.Helper.CustomNetwork;
using brivavel.Helper.CustomNetwork.Data;

namespace brivavel.Patch {
    /// <summary>
    /// Двухсторонний обмен по типу: Host -> Client
    /// </summary>
    [HarmonyPatch(typeof(Message_OnEditText), "DeserializeFast")]
    public class NetworkPatcher {
        /// <summary>
        /// Raised for code 7868 on both host and clients, with no host check.
        /// </summary>
        public static System.Action<TriggerEventData> onTriggerOtherEvent;
        public static System.Action<TriggerEventData> onTriggerHostToClientEvent; // раз: Host -> Client
        public static System.Action<TriggerEventData> onTriggerClientToHostEvent; // два: Client -> Host

        /// <summary>
        /// One event per sync code from 7871 to 7883. Each receives the payload parsed as the type
        /// in its signature, on whichever side receives it.
        /// </summary>
        public static System.Action<SpawnNameData> onSyncSpawnName;
        public static System.Action<PlayerScaleData> onSyncPlayerScale;
        public static System.Action<FallDamageData> onSyncFallDamage;
        public static System.Action<FloatValueData> onSyncGravity;
        public static System.Action<FloatValueData> onSyncHealth;
        public static System.Action<FloatValueData> onSyncHunger;
        public static System.Action<FloatValueData> onSyncJump;
        public static System.Action<FloatValueData> onSyncOxygen;
        public static System.Action<TwoFloatValueData> onSyncSpeed;
        public static System.Action<FloatValueData> onSyncSwim;
        public static System.Action<FloatValueData> onSyncThirst;
        public static System.Action<BoolValueData> onSyncInfiniteHealth;
        public static System.Action<FloatValueData> onSyncInfiniteOxygen;

        /// <summary>
        /// Runs after the original deserializer, so newText is already filled, and only reads the
        /// message. For example, "7874&amp;&amp;{...}" gives code 7874 with the payload starting at
        /// index 6.
        /// </summary>
        public static void Postfix(ref Message_OnEditText __instance, FastBufferReader reader) {
            if(__instance == null) {
                return;
            }
            string text = __instance.newText;
            // Six characters are taken by the code and the separator, so at least one payload
            // character is required.
            if(text.Length <= 6) {
                return;
            }
            // int.TryParse accepts a sign or surrounding whitespace in these four characters;
            // IsCustomMessage below then decides which numbers count.
            if(!int.TryParse(text.Substring(0, 4), out int codeNumber)) {
                return;
            }
            if(!CustomMessage.IsCustomMessage(codeNumber)) {
                return;
            }
            // The separator must sit at positions 4 and 5; a valid code followed by anything else
            // is ignored without logging.
            if(text.Substring(4, 2) != "&&") {
                return;
            }
            // Any exception from parsing or from a subscriber is caught and logged here, so it
            // does not propagate out of the patched deserializer.
            try {
                LoggerFactory.Logger.Log("NetworkPatcher: got CustomMessage " + text);
                NetworkPatcher.Decode(text.Substring(6, text.Length - 6), codeNumber);
            }
            catch(Exception ex) {
                LoggerFactory.Logger.Log($"NetworkPatcher->Decode: unexpected error {ex}");
            }
        }

        /// <summary>
        /// Parses the payload twice: first as BaseData to read uniqueMessageId, then as the
        /// specific type for the code.
        /// </summary>
        private static void Decode(string msg, int code) {
            // JsonUtility ignores payload fields that BaseData lacks, so the full text can be read
            // again as the specific type below.
            BaseData row = UnityEngine.JsonUtility.FromJson<BaseData>(msg);
            if(row == null) {
                LoggerFactory.Logger.Log("Deserialize: base message is null");
                return;
            }
            // A payload without an id is rejected before anything is stored, so it takes no part
            // in deduplication.
            if(string.IsNullOrEmpty(row.uniqueMessageId)) {
                LoggerFactory.Logger.Log("Deserialize: base message id is null / empty");
                return;
            }
            // Duplicate ids are ignored. The id is stored before dispatch, so a message whose
            // handler fails is not processed again if it arrives a second time.
            if(MessageIdStorage.Instance.IsContainUniqueId(row.uniqueMessageId)) {
                LoggerFactory.Logger.Log($"Deserialize: base message {row.uniqueMessageId} is already processed");
                return;
            }
            MessageIdStorage.Instance.AddUniqueId(row.uniqueMessageId);

            // An unknown code that passed IsCustomMessage is recorded as seen but otherwise falls
            // to the default branch and is ignored.
            switch(code) {
                case 7868:
                    // The id check has already run, so from here on a payload is dispatched at
                    // most once per id while MessageIdStorage keeps that id.
                    TriggerEventData fallData1 = UnityEngine.JsonUtility.FromJson<TriggerEventData>(msg);
                    if(fallData1 != null) {
                        LoggerFactory.Logger.Log("Deserialize: process other TriggerEventData " + msg);
                        onTriggerOtherEvent?.Invoke(fallData1);
                    }
                    break;
                case 7869:
                    // Code 7869 is handled only when this side is not the host.
                    if(Raft_Network.IsHost) {
                        LoggerFactory.Logger.Log("Deserialize: skip host event");
                        break;
                    }
                    TriggerEventData fallData2 = UnityEngine.JsonUtility.FromJson<TriggerEventData>(msg);
                    if(fallData2 != null) {
                        LoggerFactory.Logger.Log("Deserialize: process host TriggerEventData " + msg);
                        onTriggerHostToClientEvent?.Invoke(fallData2);
                    }
                    break;
                case 7870:
                    // Code 7870 is the mirror case: it is handled only on the host.
                    if(!Raft_Network.IsHost) {
                        LoggerFactory.Logger.Log("Deserialize: skip client event");
                        break;
                    }
                    TriggerEventData fallData3 = UnityEngine.JsonUtility.FromJson<TriggerEventData>(msg); // если хост
                    if(fallData3 != null) {
                        LoggerFactory.Logger.Log("Deserialize: process client TriggerEventData " + msg);
                        onTriggerClientToHostEvent?.Invoke(fallData3);
                    }
                    break;
                case 7872:
                    SpawnNameData spawnNameData = UnityEngine.JsonUtility.FromJson<SpawnNameData>(msg);
                    if(spawnNameData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process SpawnNameData " + msg);
                        onSyncSpawnName?.Invoke(spawnNameData);
                    }
                    break;
                case 7871:
                    PlayerScaleData playerScaleData = UnityEngine.JsonUtility.FromJson<PlayerScaleData>(msg);
                    if(playerScaleData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process PlayerScaleData " + msg);
                        onSyncPlayerScale?.Invoke(playerScaleData);
                    }
                    break;
                case 7873:
                    FallDamageData fallDamageData = UnityEngine.JsonUtility.FromJson<FallDamageData>(msg);
                    if(fallDamageData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process PlayerScaleData " + msg);
                        onSyncFallDamage?.Invoke(fallDamageData);
                    }
                    break;
                case 7874:
                    FloatValueData gravityData = UnityEngine.JsonUtility.FromJson<FloatValueData>(msg);
                    if(gravityData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process gravity FloatValueData " + msg);
                        onSyncGravity?.Invoke(gravityData);
                    }
                    break;
                case 7875:
                    FloatValueData healthData = UnityEngine.JsonUtility.FromJson<FloatValueData>(msg);
                    if(healthData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process health FloatValueData " + msg);
                        onSyncHealth?.Invoke(healthData);
                    }
                    break;
                case 7876:
                    FloatValueData hungerData = UnityEngine.JsonUtility.FromJson<FloatValueData>(msg);
                    if(hungerData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process hunger FloatValueData " + msg);
                        onSyncHunger?.Invoke(hungerData);
                    }
                    break;
                case 7877:
                    FloatValueData jumpData = UnityEngine.JsonUtility.FromJson<FloatValueData>(msg);
                    if(jumpData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process jump FloatValueData " + msg);
                        onSyncJump?.Invoke(jumpData);
                    }
                    break;
                case 7878:
                    FloatValueData oxygenData = UnityEngine.JsonUtility.FromJson<FloatValueData>(msg);
                    if(oxygenData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process oxygen FloatValueData " + msg);
                        onSyncOxygen?.Invoke(oxygenData);
                    }
                    break;
                case 7879:
                    // Speed is the only sync that carries two floats, parsed as TwoFloatValueData.
                    TwoFloatValueData speedData = UnityEngine.JsonUtility.FromJson<TwoFloatValueData>(msg);
                    if(speedData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process speed TwoFloatValueData " + msg);
                        onSyncSpeed?.Invoke(speedData);
                    }
                    break;
                case 7880:
                    FloatValueData swimData = UnityEngine.JsonUtility.FromJson<FloatValueData>(msg);
                    if(swimData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process swim FloatValueData " + msg);
                        onSyncSwim?.Invoke(swimData);
                    }
                    break;
                case 7881:
                    FloatValueData thirstData = UnityEngine.JsonUtility.FromJson<FloatValueData>(msg);
                    if(thirstData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process thirst FloatValueData " + msg);
                        onSyncThirst?.Invoke(thirstData);
                    }
                    break;
                case 7882:
                    // Infinite health arrives as BoolValueData, whereas infinite oxygen below is
                    // read as FloatValueData.
                    BoolValueData infiniteHealthData = UnityEngine.JsonUtility.FromJson<BoolValueData>(msg);
                    if(infiniteHealthData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process inf health BoolValueData " + msg);
                        onSyncInfiniteHealth?.Invoke(infiniteHealthData);
                    }
                    break;
                case 7883:
                    FloatValueData infiniteOxygenData = UnityEngine.JsonUtility.FromJson<FloatValueData>(msg);
                    if(infiniteOxygenData != null) {
                        LoggerFactory.Logger.Log("Deserialize: process inf oxygen FloatValueData " + msg);
                        onSyncInfiniteOxygen?.Invoke(infiniteOxygenData);
                    }
                    break;
                default:
                    break;
            }
        }
    }

}
