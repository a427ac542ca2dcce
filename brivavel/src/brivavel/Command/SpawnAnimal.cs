/*
 * Two console commands that spawn animals from a |-separated list of prefab names near the player.
 * Both pick one name per command and spawn count copies of it at points between rangeMin and
 * rangeMax from the player. spawn_mobs_round passes limits of -180 and 180 to the point helper and
 * lifts each point by 1.8, while spawn_mobs passes -40 and 40. Both go through the static
 * SpawnMob, which looks up the prefab by name and instantiates it.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using UnityEngine;

namespace brivavel.Command
{
    internal class SpawnAnimalRound : IConsoleCommand
    {
        public string Id => "spawn_mobs_round";

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argsIter = args?.GetEnumerator();
            CommandArgsReader reader = Helper.CommandArgsReaderFactory.Reader;
            // Arguments in order are the names joined by |, count (1), rangeMin (5) and rangeMax,
            // which defaults to rangeMin, so 5 alone sets both bounds to 5.
            string[] summon = reader.ReadString(argsIter, "").Split('|');
            int count = reader.ReadInt(argsIter, 1);
            int rangeMin = reader.ReadInt(argsIter, 5);
            int rangeMax = reader.ReadInt(argsIter, rangeMin);

            SpawnRandomMobRound(summon, count, rangeMin, rangeMax);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private Vector3 GetRandomPoint(int rangeMin, int rangeMax)
        {
            Transform playerTransform = Helper.Game.Player.transform;
            Vector3 point = MathUtility.GetRandomPointOnCircleInForward(playerTransform.forward, rangeMin, rangeMax, -180f, 180f);
            // Raises the point 1.8 units above the player's height; points from SpawnAnimal get no
            // such lift.
            point.y += 1.8f;

            return playerTransform.position + point;
        }

        public void SpawnRandomMobRound(string[] animalsArr, int count, int rangeMin, int rangeMax)
        {
            // One name is chosen for the whole batch, so "A|B" with count 3 gives three of A or
            // three of B, never a mix.
            string animal = ModHelper.UtilityRandom.GetRandomItemFromList(animalsArr);

            for (int i = 0; i < count; i++)
            {
                Vector3 pos = GetRandomPoint(rangeMin, rangeMax);
                SpawnAnimal.SpawnMob(animal, pos);
            }
        }

    }

    internal class SpawnAnimal : IConsoleCommand
    {
        public string Id => "spawn_mobs";

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argsIter = args?.GetEnumerator();
            CommandArgsReader reader = Helper.CommandArgsReaderFactory.Reader;
            string[] summon = reader.ReadString(argsIter, "").Split('|');
            int count = reader.ReadInt(argsIter, 1);
            int rangeMin = reader.ReadInt(argsIter, 5);
            int rangeMax = reader.ReadInt(argsIter, rangeMin);

            SpawnRandomMob(summon, count, rangeMin, rangeMax);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private Vector3 GetRandomPoint(float rangeMin, float rangeMax)
        {
            Transform playerTransform = Helper.Game.Player.transform;
            Vector3 point = MathUtility.GetRandomPointOnCircleInForward(playerTransform.forward, rangeMin, rangeMax, -40f, 40f);


            return playerTransform.position + point;
        }

        public static void SpawnMob(string animal, Vector3 pos)
        {
            // A name with no prefab is logged and skipped; the callers' loops keep the same name,
            // so this logs once per requested copy.
            GameObject MobPrefab = Helper.Game.GreenHellGame.GetPrefab(animal);
            if (!MobPrefab)
            {
                Helper.LoggerFactory.Logger.Log($"SpawnEnemy prefab {animal} is empty");
                return;
            }

            // Each mob is rotated to face opposite the main camera's forward direction, toward the
            // camera, and is marked as not a hallucination.
            AIs.AI mobSpawn = Object.Instantiate(MobPrefab, pos, Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up)).GetComponent<AIs.AI>();
            mobSpawn.m_Hallucination = false;

        }
        public void SpawnRandomMob(string[] animalsArr, int count, int rangeMin, int rangeMax)
        {
            string animal = ModHelper.UtilityRandom.GetRandomItemFromList(animalsArr);

            for (int i = 0; i < count; i++)
            {
                Vector3 pos = GetRandomPoint(rangeMin, rangeMax);
                SpawnMob(animal, pos);
            }
        }

    }
}
