/*
 * Spawns mutants near the player from two parameter sets, one for caves and one for the forest,
 * and passes only the set matching the player's current location to the inherited SpawnMutants.
 */
using System.Collections.Generic;
using forest_mod.Helpers;
using global::ModHelper.Interfaces;
using TheForest.Utils;
using UnityEngine;

namespace forest_mod.Commands
{
    internal class SpawnEnemyAlt : SpawnEnemy
    {
        public override string Id => "spawn_enemy_alt";

        public override bool Execute(IEnumerable<string> args)
        {         
            // Values are read strictly in order, so forest settings need all three cave values
            // first; with no arguments, either branch spawns one "pale" at distance 4.
            var argsIterator = args?.GetEnumerator();
            string nameCave = CommandsArgsReader.ReadString(argsIterator, "pale");
            float distanceCave = CommandsArgsReader.ReadFloat(argsIterator, 4);
            int countCave = CommandsArgsReader.ReadInt(argsIterator, 1);
            string nameForest = CommandsArgsReader.ReadString(argsIterator, "pale");
            float distanceForest = CommandsArgsReader.ReadFloat(argsIterator, 4);
            int countForest = CommandsArgsReader.ReadInt(argsIterator, 1);

            if (!LocalPlayer.IsInCaves) {
                SpawnMutants(nameForest, distanceForest, countForest, "");
            } else
            {
                SpawnMutants(nameCave, distanceCave, countCave, "");
            }

            return true;
        }

        /// <summary>
        /// Uses the base command's network id rather than its own Id.
        /// </summary>
        protected override string NetCmdId => "spawn_enemy";
    }
}
