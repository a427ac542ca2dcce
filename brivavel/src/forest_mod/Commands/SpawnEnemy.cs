/*
 * Spawns enemies in front of the player by name, count and property flags. Execute computes the
 * position from the player's facing and a distance. A Bolt client then sends name, count,
 * properties, position and cave state to the server, where NetExecute reads them back in that
 * order. A host or single player spawns directly instead. SpawnMutantsByPos creates worm spawners
 * for "worm"; for other names it instantiates a mutant spawner prefab, sets its flags, and writes
 * the count into the spawner field named after the enemy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Bolt;
using forest_mod.Commands.Interfaces;
using forest_mod.Helpers;
using global::ModHelper.Interfaces;
using TheForest;
using TheForest.Utils;
using UnityEngine;

namespace forest_mod.Commands
{
    internal class SpawnEnemy : IConsoleCommand, INetCommand
    {
        public virtual string Id => "spawn_enemy";

        public virtual bool Execute(IEnumerable<string> args)
        {
            var argsIterator = args?.GetEnumerator();
            // Arguments are read in the order name, distance (fallback 4), count (fallback 1) and
            // properties.
            string name = CommandsArgsReader.ReadString(argsIterator, "");
            float distance = CommandsArgsReader.ReadFloat(argsIterator, 4);
            int count = CommandsArgsReader.ReadInt(argsIterator, 1);
            string properties = CommandsArgsReader.ReadString(argsIterator, "");

            SpawnMutants(name, distance, count, properties);
            return true;
        }

        public virtual void NetExecute(string version, IEnumerable<string> args)
        {
            var argsIterator = args?.GetEnumerator();
            string name = CommandsArgsReader.ReadString(argsIterator, "");
            int count = CommandsArgsReader.ReadInt(argsIterator, 1);
            string properties = CommandsArgsReader.ReadString(argsIterator, "");
            // Position and cave state come from the sender; the distance itself is never sent.
            Vector3 spawnPos = CommandsArgsReader.ReadVector3(argsIterator);
            bool isInCaves = CommandsArgsReader.ReadBool(argsIterator, false);

            SpawnMutantsByPos(name, count, properties, spawnPos, isInCaves);
        }

        public virtual bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void SpawnWorms(Vector3 pos, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each worm spawner is placed 1 unit up and 2 units along z from the position.
                UnityEngine.Object.Instantiate(
                    Resources.Load<GameObject>("worm_SPAWNER"),
                    pos + new Vector3(0f, 1f, 2f),
                    Quaternion.identity
                );
            }
        }

        /// <summary>
        /// Properties are separated by '_' and matched case-insensitively, so "Leader_PaintedTribe"
        /// sets leader and paintedTribe.
        /// </summary>
        private void SetupProperties(spawnMutants spawner, ref string name, string properties)
        {
            if (String.IsNullOrEmpty(properties))
            {
                properties = String.Empty;
            }
            string[] propertiesArray = properties.Split('_')
                .Select(item => item.ToLower())
                .ToArray();
            spawner.leader = propertiesArray.Contains("leader");
            spawner.paintedTribe = propertiesArray.Contains("paintedtribe");
            spawner.pale = propertiesArray.Contains("pale");
            spawner.skinnedTribe = propertiesArray.Contains("skinnedtribe");
            // This line overwrites the pale flag set from the properties, leaving it true only for
            // the names "pale" and "skinny_pale".
            spawner.pale = name == "pale" || name == "skinny_pale";
            // "dynamiteman" is rewritten to "fireman" with the dynamite flag set. The ref
            // parameter passes the new name back, so the count field lookup uses "fireman".
            if (name == "dynamiteman")
            {
                name = "fireman";
                spawner.useDynamiteMan = true;
            }
        }

        /// <summary>
        /// Command id written into the outgoing chat message. Being virtual, a derived type can
        /// send under another id while keeping the same message format.
        /// </summary>
        protected virtual string NetCmdId => Id;

        public void SendNetSpawnMutants(string name, Vector3 spawnPos, int count, string properties)
        {
            var chatEvent = ChatEvent.Create(GlobalTargets.OnlyServer);
            chatEvent.Message = new StringBuilder()
                .Append(Game.NetCmdPrefix)
                .Append($"{Game.NetCmdArgsSeparator}{NetCmdId}")
                .Append($"{Game.NetCmdArgsSeparator}{name}")
                .Append($"{Game.NetCmdArgsSeparator}{count}")
                .Append($"{Game.NetCmdArgsSeparator}{properties}")
                .Append($"{Game.NetCmdArgsSeparator}{Game.Vector3ToString(spawnPos)}")
                .Append($"{Game.NetCmdArgsSeparator}{LocalPlayer.IsInCaves}")
                .ToString();
            LoggerFactory.Logger.Log($"Net cmd: {chatEvent.Message}");
            chatEvent.Send();
        }

        public void SpawnMutants(string name, float distance, int count, string properties)
        {
            // The position is distance units along the player's forward vector, for example 4
            // units ahead with the default.
            Vector3 spawnPos = LocalPlayer.Transform.position + LocalPlayer.Transform.forward * distance;
            LoggerFactory.Logger.Log($"SpawnMutant position: {spawnPos}");
            if (BoltNetwork.isClient)
            {
                LoggerFactory.Logger.Log("SpawnEnemyTask try to send command to server");
                SendNetSpawnMutants(name, spawnPos, count, properties);
            }
            else
            {
                SpawnMutantsByPos(name, count, properties, spawnPos, LocalPlayer.IsInCaves);
            }
        }

        private void SpawnMutantsByPos(string name, int count, string properties, Vector3 pos, bool isInCaves)
        {
            LoggerFactory.Logger.Log($"SpawnMutant position: {pos}");
                if (name == "worm")
                {
                    SpawnWorms(pos, count);
                    return;
                }
            spawnMutants spawner = UnityEngine.Object.Instantiate(Resources.Load<spawnMutants>("instantMutantSpawnerDC"));
            spawner.transform.position = pos;

            if (isInCaves)
            {
                LoggerFactory.Logger.Log("SpawnMutant: spawn in a cave");
                spawner.spawnInCave = true;
            }

            SetupProperties(spawner, ref name, properties);
            // The count goes into the field named "amount_" plus the name, for example
            // amount_fireman. A name with no such field makes GetField return null, and SetValue
            // then throws.
            spawner.GetType().GetField("amount_" + name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(spawner, count);
            LoggerFactory.Logger.Log($"SpawnMutant: {name} {count}");
        }        
    }
}
