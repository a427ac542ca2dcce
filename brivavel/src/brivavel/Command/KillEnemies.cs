/*
 * Removes hostile creatures from the map: a range of 0, the default, hands the job to the AI
 * manager's destroy-all call, while any other range destroys only enemies, snakes, scorpions and
 * spiders closer to the player than that distance.
 */
using System.Collections.Generic;
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using AIs;
using UnityEngine;

/// <summary>
/// Command to kill all enemies on a map
/// </summary>
namespace brivavel.Command
{
    class KillEnemies : IConsoleCommand
    {
        public string Id => "kill_enemies";

        public bool Execute(IEnumerable<string> args)
        {
            var argValues = args?.GetEnumerator();
            var range = CommandArgsReaderFactory.Reader.ReadFloat(argValues, 0);
            KillAllEnemies(range);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void KillAllEnemies(float range)
        {
            if (range == 0)
            {
                Game.AIManager.DestroyAllEnemies();
            }
            else
            {
                // The active list is copied because matching AIs are removed from m_ActiveAIs
                // inside the loop, which would otherwise change the collection being iterated.
                List<AI> aiManagerActiveEnemies = new List<AI>(Game.AIManager.m_ActiveAIs);

                if (aiManagerActiveEnemies.Count < 0) return;

                Vector3 playerPoint = Game.Player.transform.position;

                for (int i = 0; i < aiManagerActiveEnemies.Count; i++)
                {
                    if (aiManagerActiveEnemies[i] && aiManagerActiveEnemies[i].gameObject)
                    {
                        // The test is strict, so with range 15 an AI 10 m away is destroyed and
                        // one exactly 15 m away is kept; a negative range matches nothing.
                        bool inRange = Vector3.Distance(aiManagerActiveEnemies[i].transform.position, playerPoint) < range;
                        AI.AIID aid = aiManagerActiveEnemies[i].GetAIID();

                        if (inRange)
                        {
                            if (AI.IsEnemy(aid) || AI.IsSnake(aid) || AI.IsScorpion(aid) || AI.IsSpider(aid))
                            {
                                LoggerFactory.Logger.Log("enemy " + aiManagerActiveEnemies[i].GetName() + " in range");

                                Object.Destroy(aiManagerActiveEnemies[i].gameObject);
                                Game.AIManager.m_ActiveAIs.Remove(aiManagerActiveEnemies[i]);
                            }
                        }
                    }
                }
            }

            // This message is logged on both paths, even when no AI was in range.
            LoggerFactory.Logger.Log("All enemies are dead");
        }
    }
}
