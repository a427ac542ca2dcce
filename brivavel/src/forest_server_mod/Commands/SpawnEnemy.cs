/*
 * Spawns mutants or worms at a position taken from network arguments. A worm request instantiates
 * a worm spawner prefab once per count. Any other name instantiates one instant mutant spawner,
 * places it, applies flag properties, and writes the count by reflection into the spawner field
 * named "amount_" plus the mutant name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using forest_mod.Commands.Interfaces;
using forest_server_mod.Helpers;
using UnityEngine;

namespace forest_server_mod.Commands
{
    internal class SpawnEnemy : INetCommand
    {
        public virtual string Id => "spawn_enemy";

        public virtual void NetExecute(string version, IEnumerable<string> args)
        {
            IEnumerator<string> iEnumerator = args?.GetEnumerator();
            // Arguments are consumed in order: name, count (default 1), underscore-separated
            // properties, x, y, z, then a cave flag. For example, "skinny 3 leader 10 5 20 true"
            // spawns three at (10, 5, 20) inside a cave.
            string name = CommandsArgsReader.ReadString(iEnumerator);
            int count = CommandsArgsReader.ReadInt(iEnumerator, 1);
            string properties = CommandsArgsReader.ReadString(iEnumerator);
            Vector3 pos = CommandsArgsReader.ReadVector3(iEnumerator);
            bool isInCaves = CommandsArgsReader.ReadBool(iEnumerator, defaultValue: false);
            SpawnMutants(name, count, properties, pos, isInCaves);
        }

        private void SpawnWorms(Vector3 pos, int count)
        {
            for (int i = 0; i < count; i++)
            {
                UnityEngine.Object.Instantiate(
                    Resources.Load<GameObject>("worm_SPAWNER"),
                    pos + new Vector3(0f, 1f, 2f),
                    Quaternion.identity
                );
            }
        }

        private void SetupProperties(spawnMutants spawner, ref string name, string properties)
        {
            // Properties are split on underscores and lower-cased, so "Leader_PaintedTribe" sets
            // leader and paintedTribe; an empty string yields a single empty entry and sets none
            // of the flags.
            string[] array = properties.Split('_').Select((string item) => item.ToLower())
                .ToArray();
            spawner.leader = array.Contains("leader");
            spawner.paintedTribe = array.Contains("paintedtribe");
            spawner.pale = array.Contains("pale");
            spawner.skinnedTribe = array.Contains("skinnedtribe");
            spawner.pale = (name == "pale" || name == "skinny_pale");
            // The name is passed by reference so this rewrite reaches the reflection lookup, which
            // then targets amount_fireman while the dynamite flag is set.
            if (name == "dynamiteman")
            {
                name = "fireman";
                spawner.useDynamiteMan = true;
            }
        }

        private void SpawnMutants(
            string name,
            int count,
            string properties,
            Vector3 pos,
            bool isInCaves
        )
        {
            LoggerFactory.Logger.Log($"SpawnMutant position: {pos}");
            if (name == "worm")
            {
                SpawnWorms(pos, count);
                return;
            }
            spawnMutants spawnMutants = UnityEngine.Object.Instantiate(
                Resources.Load<spawnMutants>("instantMutantSpawnerDC")
            );
            spawnMutants.transform.position = pos;
            if (isInCaves)
            {
                LoggerFactory.Logger.Log("SpawnMutant: spawn in a cave");
                spawnMutants.spawnInCave = true;
            }
            SetupProperties(spawnMutants, ref name, properties);
            // The field name must exist on spawnMutants; an unknown name makes GetField return
            // null, and the SetValue call then throws.
            spawnMutants.GetType()
                .GetField(
                    "amount_" + name,
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance
                )
                .SetValue(spawnMutants, count);
            LoggerFactory.Logger.Log($"SpawnMutant: {name} {count}");
        }
    }
}
