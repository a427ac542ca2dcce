/*
 * Kills enemies around a point on request. The arguments give a range and a position; worms are
 * handled first and then the three active cannibal lists, and each candidate is filtered by
 * straight-line distance before a kill message is sent to it. Worm hive controllers in range are
 * not messaged but destroyed by a timer task five seconds later. Each step catches and logs its
 * own errors, so one failing list does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using forest_mod.Commands.Interfaces;
using forest_server_mod.Helpers;
using ModHelper;
using TheForest.Utils.Scene;
using UnityEngine;

namespace forest_server_mod.Commands
{
    internal class KillAllEnemiesInRange : INetCommand
    {
        public virtual string Id => "kill_all_enemies_in_range";

        public void NetExecute(string version, IEnumerable<string> args)
        {
            IEnumerator<string> enumerator = args?.GetEnumerator();
            // The same enumerator is passed on, so the range is token one and x, y, z are the next
            // three: "15 10 0 -4" kills within 15 units of (10, 0, -4), and missing tokens fall
            // back to 20 and the origin.
            int killRange = CommandsArgsReader.ReadInt(args: enumerator, defaultValue: 20);
            Vector3 position = CommandsArgsReader.ReadVector3(enumerator);
            KillWorms(position, killRange);
            KillEnemies(position, killRange);
        }

        private bool IsValidEnemy(GameObject inst, Vector3 basePos, int range)
        {
            if (inst != null)
            {
                // The comparison is inclusive, so with range 20 an enemy exactly 20 units away is
                // killed.
                return Vector3.Distance(basePos, inst.transform.position) <= range;
            }
            return false;
        }

        private void KillWorms(Vector3 basePos, int range)
        {
            try
            {
                // All worms are collected here regardless of distance; the range filter is applied
                // afterwards inside KillEnemyList.
                List<GameObject> list = (from worm in UnityEngine.Object.FindObjectsOfType<wormHealth>()
                    select worm?.gameObject).ToList();
                List<wormHiveController> wormControllerList = (from enemy in UnityEngine.Object.FindObjectsOfType<wormHiveController>()
                    where IsValidEnemy(enemy?.gameObject, basePos, range)
                    select enemy).ToList();
                KillEnemyList(list, basePos, range, "Die");
                // The closure captures the controller list, so the objects chosen now are the ones
                // destroyed when the timer ends.
                ScheduleFactory.Instance.NewTimerTask(new TimerTaskData
                {
                    durationInSec = 5f,
                    finishAction = delegate
                    {
                        foreach (wormHiveController item in wormControllerList)
                        {
                            UnityEngine.Object.Destroy(item.gameObject);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"KillWorms error: {ex}");
            }
        }

        private void KillEnemies(Vector3 basePos, int range)
        {
            KillEnemyList(MutantControler.activeCannibals, basePos, range);
            KillEnemyList(MutantControler.activeBabies, basePos, range);
            KillEnemyList(MutantControler.activeInstantSpawnedCannibals, basePos, range);
        }

        private void KillEnemyList(
            List<GameObject> list,
            Vector3 basePos,
            int range,
            string message = "killThisEnemy"
        )
        {
            try
            {
                if (list == null)
                {
                    LoggerFactory.Logger.Log("KillEnemyList warning: null list");
                    return;
                }
                List<GameObject> list2 = (from enemy in list
                    where IsValidEnemy(enemy, basePos, range)
                    select enemy).ToList();
                if (list2.Count > 0)
                {
                    foreach (GameObject item in list2)
                    {
                        // DontRequireReceiver lets objects without a method of that name ignore
                        // the message instead of raising an error.
                        item.SendMessage(message, SendMessageOptions.DontRequireReceiver);
                    }
                }
                LoggerFactory.Logger.Log($"Killed {list2.Count} enemy");
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"KillEnemyList error: {ex}");
            }
        }
    }
}
