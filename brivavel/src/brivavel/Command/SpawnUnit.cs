/*
 * Implements the "spawn" console command, which creates AI entities near the local player through
 * the host entity manager and labels each one with the caller's username. "dom" tames domestic
 * animals and sets their networked name tag. "enemy" and "ultimate" attach a floating text label
 * and broadcast a name-sync message so other peers attach the same label. "ultimate" also sets
 * size and health, sends a create message to other peers, and records the entity in a static list.
 * Static helpers use that list to check and destroy these entities. The constructor installs the
 * handler that receives name-sync messages.
 */
using System;
using System.Collections.Generic;
using brivavel.Helper;
using brivavel.Helper.CustomNetwork;
using brivavel.Helper.CustomNetwork.Data;
using brivavel.Patch;
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperTextGUI;
using UnityEngine;
using ModHelperUnity;

namespace brivavel.Command
{
    internal class SpawnUnit : IConsoleCommandWithData
    {
        /// <summary>
        /// This list is static, so it is shared by every instance. It holds only behaviours added
        /// by SpawnShark, and entries leave it only through DestroyCustomSharkAI or
        /// DestroyAllCustomSharksAI.
        /// </summary>
        public static List<AI_NetworkBehaviour> SharkList { get; set; } = new List<AI_NetworkBehaviour>();
        /// <summary>
        /// The font is loaded lazily on the first label and reused by every later label from this
        /// instance.
        /// </summary>
        private Font font;
        
        public SpawnUnit()
        {
            // This is an assignment, so the most recently constructed SpawnUnit replaces any
            // earlier handler.
            NetworkPatcher.onSyncSpawnName = ReceiveSyncMessage;
        }

        public virtual string Id => "spawn";

        public virtual bool Execute(IEnumerable<string> args)
        {
            // The argument-only overload reports failure. Spawning runs through the overload
            // below, which supplies the username from the event data.
            return false;
        }

        public bool Execute(IEnumerable<string> args, IEventsData data)
        {
            var enumerator = args.GetEnumerator();
            var reader = CommandArgsReaderFactory.Reader;

            // The argument order is kind, type name, count, size, health. The fallbacks passed to
            // the reader are 1, 1 and 150.
            var prefabName = reader.ReadString(enumerator);
            var spawnedObjectname = reader.ReadString(enumerator);
            var count = reader.ReadInt(enumerator, 1);

            var size = reader.ReadFloat(enumerator, 1);
            var health = reader.ReadInt(enumerator, 150);
            
            // An unrecognised kind spawns nothing, yet the command still returns true.
            switch (prefabName)
            {
                case "dom":
                    SpawnDom(spawnedObjectname, count, data.Username);
                    break;
                case "enemy":
                    SpawnEnemy(spawnedObjectname, count, data.Username);
                    break;
                case "ultimate":
                    SpawnShark(spawnedObjectname, count, size, health, data.Username);
                    break;
            }
            
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        Vector3 GetRandomPoint(float rangeMin, float rangeMax)
        {
            var playerTransform = Game.Player.transform;
            // The offset comes from the player's forward vector, the given distance range, and -40
            // to 40 as the angle bounds. It is then added to the player's position.
            var relativeRandomPos = MathUtility.GetRandomPointOnCircleInForward(playerTransform.forward, rangeMin, rangeMax, -40f, 40f);
            return playerTransform.position + relativeRandomPos;
        }

        public void SpawnDom(string prefab, int count, string name)
        {
            LoggerFactory.Logger.Log($"SpawnDom {prefab} {count}");
            // Enum.TryParse is case-sensitive here and also accepts numeric strings.
            if (!Enum.TryParse(prefab, out AI_NetworkBehaviourType aiType))
            {
                LoggerFactory.Logger.Log($"Spawn error, can't find {prefab}");
                return;
            }
            var networkEntity = ComponentManager<Network_Host_Entities>.Value;
            // One position is computed before the loop, so all count entities appear at the same
            // point.
            var spawnPos = GetRandomPoint(2f, 4f);
            LoggerFactory.Logger.LogDebugInfo($"spawn pos {spawnPos}");
            
            for (var i = 0; i < count; i++)
            {
                // If the created behaviour is not a domestic one, the cast yields null, and that
                // entity is left untamed and unnamed.
                var ai = networkEntity.CreateAINetworkBehaviour(aiType, spawnPos) as AI_NetworkBehaviour_Domestic;
                if (ai == null)
                {
                    continue;
                }

                ai.QuickTameLate();
                ai.nameTag.SetTextNetworked(name);
            }
        }

        private Vector3 GetPlayerPos()
        {
            return Game.Player.transform.position;
        }

        private void AddEntityName(GameObject obj, string username, string objectName)
        {
            if (obj == null)
            {
                return;
            }

            // The font load and the label setup have separate try blocks, so a failed font load
            // still lets the label be built with a null font.
            try
            {
                if (font == null)
                {
                    font = (Font) Resources.Load("Fonts/ChineseRocks", typeof(Font));
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"Load font error: {e}");
            }
            
            try
            {
                var textMesh = obj.AddComponent<NameComponentTextMesh>();
                textMesh.displayedText = username;
                textMesh.textFontSize = 100;
                textMesh.textFont = font;
                // The height offset is a lambda, so GetCustomSize for the object name is evaluated
                // whenever the component asks for it.
                textMesh.getCustomParentSize = () => new Vector3(0, UnityHelper.GetCustomSize(objectName), 0);
                textMesh.rootLocalScale = new Vector3(0.05f, 0.05f, 0.05f);
                // The method is passed as a delegate, so the component reads the player's current
                // position each time it checks its disable range.
                textMesh.getBasePointForDisableRange = GetPlayerPos;
                textMesh.Init();
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"AddEntityName error: {e}");
            }
        }

        public void SpawnEnemy(string prefab, int count, string name)
        {
            LoggerFactory.Logger.Log($"Spawn {prefab} {count}");
            if (!Enum.TryParse(prefab, out AI_NetworkBehaviourType aiType))
            {
                LoggerFactory.Logger.Log($"Spawn error, can't find {prefab}");
                return;
            }

            var networkEnitites = ComponentManager<Network_Host_Entities>.Value;
            var spawnPos = GetRandomPoint(3f, 5f);

            for (var i = 0; i < count; i++)
            {
                var ai = networkEnitites.CreateAINetworkBehaviour(aiType, spawnPos);
                if (ai != null)
                {
                    AddEntityName(ai.gameObject, name, prefab);
                    // ObjectIndex is the key that receivers match in ReceiveSyncMessage.
                    SendSyncMessage(ai.ObjectIndex, name);
                }
            }
        }

        private void SendSpawnSharkRPC(Network_Host_Entities entitiesNet, AI_NetworkBehaviour aiNet, Vector3 pos)
        {
            try
            {
                var networkHost = ComponentManager<Raft_Network>.Value;
                // The message carries the entity manager's index, the spawn position and the new
                // behaviour. It is sent reliably only to other peers, and any failure is only
                // logged.
                var msg = new Message_CreateAINetworkBehaviour(Messages.Message_CreateAINetworkBehaviour,
                        networkHost.NetworkIDManager, entitiesNet.ObjectIndex, pos, aiNet, null);
                networkHost.RPC(msg, Target.Other, Steamworks.EP2PSend.k_EP2PSendReliable);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"SendSpawnSharkRPC error: {e}");
            }
        }

        public void SpawnShark(string prefab, int count, float size, int health, string name)
        {
            LoggerFactory.Logger.Log($"SpawnShark {prefab} {count}");
            
            if (!Enum.TryParse(prefab, out AI_NetworkBehaviourType aiType))
            {
                // Unlike the other spawn modes, an unknown type returns here without logging.
                return;
            }

            var networkEnitites = ComponentManager<Network_Host_Entities>.Value;
            var spawnPos = GetRandomPoint(4f, 8f);

            for (var i = 0; i < count; i++)
            {
                // Size is passed through, and two fresh unique object indices are requested for
                // the new behaviour and its entity.
                var ai = networkEnitites.CreateAINetworkBehaviour(aiType, spawnPos, size, SaveAndLoad.GetUniqueObjectIndex(), 
                    SaveAndLoad.GetUniqueObjectIndex());
                
                if (ai == null)
                {
                    LoggerFactory.Logger.Log("shark spawn error: aiNetBehaviour is null");
                    continue;
                }
                
                AddEntityName(ai.gameObject, name, prefab);
                // The entity is tracked before the RPC, so it stays in SharkList even if sending
                // fails.
                SharkList.Add(ai);

                SendSpawnSharkRPC(networkEnitites, ai, spawnPos);
                
                var baseHealth = ai.networkEntity.stat_health.Value;
                LoggerFactory.Logger.LogDebugInfo($"base shark health {baseHealth}");
                // The maximum is set first, then the current value. For example, health 500 gives
                // a maximum of 500 and a current value of 500.
                ai.networkEntity.stat_health.SetMaxValue(health);
                ai.networkEntity.stat_health.Value = health;
                LoggerFactory.Logger.LogDebugInfo($"fixed shark health {ai.networkEntity.stat_health.Value}");
                
                SendSyncMessage(ai.ObjectIndex, name);
            }
        }

        private static void SafeDestroySharkAI(AI_NetworkBehaviour shark)
        {
            try
            {
                LoggerFactory.Logger.LogDebugInfo($"try to destroy {shark.ObjectIndex} {shark.networkEntity.ObjectIndex}");
                // Everything, including the log line, is inside the try, so one failing entity is
                // logged and the destroy loop continues.
                UnityEngine.Object.DestroyImmediate(shark.gameObject);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"DestroyCustomSharksAI error: {e}");
            }
        }

        public static void DestroyAllCustomSharksAI()
        {
            var networkEntity = ComponentManager<Network_Host_Entities>.Value;
            LoggerFactory.Logger.Log($"Destroy all sharks: custom {SharkList.Count}, total {networkEntity.SharkCount}");
            
            foreach (var shark in SharkList)
            {
                SafeDestroySharkAI(shark);
            }
            // The list is cleared after the loop, because removing entries inside the foreach
            // would break the enumeration.
            SharkList.Clear();
        }

        public static void DestroyCustomSharkAI(AI_NetworkBehaviour shark)
        {
            // The entity is removed from tracking before destruction, so IsCustomSharkAI returns
            // false for it from this point on.
            SharkList.Remove(shark);
            SafeDestroySharkAI(shark);
        }

        public static bool IsCustomSharkAI(AI_NetworkBehaviour shark)
        {
            // Membership is by reference, so only the exact behaviour instances added by
            // SpawnShark match.
            return SharkList.Contains(shark);
        }

        private void ReceiveSyncMessage(SpawnNameData data)
        {
            if (Game.IsInvalidNetwork())
            {
                return;
            }
            // Every AI behaviour in the scene is scanned. The first one whose ObjectIndex matches
            // gets the label, and if none match, nothing happens.
            var all = UnityEngine.Object.FindObjectsOfType<AI_NetworkBehaviour>();

            foreach (var ai in all)
            {
                if (ai.ObjectIndex == data.spawnId)
                {
                    LoggerFactory.Logger.Log($"Add custom name {data.name} for {ai.ObjectIndex} {ai.behaviourType}");
                    // The behaviour type name stands in for the prefab name, so the label height
                    // is sized as on the spawning peer.
                    AddEntityName(ai.gameObject, data.name, ai.behaviourType.ToString());
                    break;
                }
            }
        }

        private void SendSyncMessage(uint spawnId, string name)
        {
            try
            {
                if (Game.IsInvalidNetwork())
                {
                    return;
                }
                var msg = CustomMessage.GenerateSyncSpawnNameMessage(new SpawnNameData
                {
                    spawnId = spawnId,
                    name = name
                });
                
                // The message goes only to other peers, since the sender has already labelled its
                // own copy in SpawnEnemy or SpawnShark.
                EventNetworkWorker.Instance.SendNetworkMessageToOther(msg);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"SendSyncMessage error: {e}");
            }
        }
    }
}
