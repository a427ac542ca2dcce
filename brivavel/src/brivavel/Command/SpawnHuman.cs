/*
 * Console command spawn_human that spawns count copies of a human prefab, Spearman by default, at
 * random points between rangeMin and rangeMax from the player, passing limits of -40 and 40 around
 * the player's forward direction.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using UnityEngine;

namespace brivavel.Command
{
    internal class SpawnHuman : IConsoleCommand
    {
        public string Id => "spawn_human";

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argsIter = args?.GetEnumerator();
            CommandArgsReader reader = Helper.CommandArgsReaderFactory.Reader;
            var humanType = reader.ReadString(argsIter, "Spearman");
            var count = reader.ReadInt(argsIter, 1);
            int rangeMin = reader.ReadInt(argsIter, 5);
            // rangeMax defaults to rangeMin, so a single range argument sets both bounds.
            int rangeMax = reader.ReadInt(argsIter, rangeMin);

            SpawnEnemy(humanType, count, rangeMin, rangeMax);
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

        public void SpawnEnemy(string humanType, int count, int rangeMin, int rangeMax)
        {
            for (int i = 0; i < count; i++)
            {
                Vector3 pos = GetRandomPoint(rangeMin, rangeMax);
                // Unlike SpawnAnimal.SpawnMob, each copy keeps an identity rotation instead of
                // facing the camera. Each copy also gets its animation started from a random frame
                // and is marked as not a hallucination.
                AIs.HumanAI component = Object.Instantiate(GreenHellGame.Instance.GetPrefab(humanType), pos, Quaternion.identity).GetComponent<AIs.HumanAI>();
                component.m_AnimationModule.m_StartFromRandomFrame = true;
                component.m_Hallucination = false;
            }
        }

    }
}
