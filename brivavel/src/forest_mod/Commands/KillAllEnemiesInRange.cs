/*
 * Kills enemies within a radius of the local player. On a Bolt client, Execute forwards the range
 * and position to the server in a chat message; otherwise it kills locally. NetExecute reads the
 * same two values back on the server and runs the same kill steps. Cannibals, babies and worms are
 * told to die through Unity SendMessage, and worm hive controllers in range are destroyed five
 * seconds later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bolt;
using forest_mod.Commands.Interfaces;
using forest_mod.Helpers;
using global::ModHelper;
using global::ModHelper.Interfaces;
using TheForest.Utils;
using TheForest.Utils.Scene;
using UnityEngine;

namespace forest_mod.Commands
{
    internal class KillAllEnemiesInRange : IConsoleCommand, INetCommand
    {
        public string Id => "kill_all_enemies_in_range";

        public bool Execute(IEnumerable<string> args)
        {
            // The radius defaults to 20 and is measured from the player's position at the moment
            // the command runs.
            int range = CommandsArgsReader.ReadInt(args?.GetEnumerator(), 20);
            Vector3 basePos = LocalPlayer.Transform.position;

            // A client only sends the request. The kill itself then runs on the server through
            // NetExecute.
            if (BoltNetwork.isClient)
            {
                LoggerFactory.Logger.Log("KillAllEnemiesInRange try to send command to server");
                NetKillAll(basePos, range);
                return true;
            }

            KillWorms(basePos, range);

            KillEnemies(basePos, range);
            return true;
        }

        private bool IsValidEnemy(GameObject inst, Vector3 basePos, int range)
        {
            // Distance is inclusive, so an enemy exactly 20 units away counts when the range is
            // 20.
            return inst != null && Vector3.Distance(basePos, inst.transform.position) <= range;
        }

        private void KillWorms(Vector3 basePos, int range)
        {
            try
            {
                // All worms are gathered here and filtered by range inside KillEnemyList, which
                // sends them "Die" instead of the default message.
                var enemyWormsList = UnityEngine.Object.FindObjectsOfType<wormHealth>()
                            .Select(worm => worm?.gameObject).ToList();

                var wormControllerList = UnityEngine.Object.FindObjectsOfType<wormHiveController>()
                            .Where(enemy => IsValidEnemy(enemy?.gameObject, basePos, range))
                            .ToList();

                KillEnemyList(enemyWormsList, basePos, range, "Die");

                // The hive controllers are destroyed by a 5 second timer, not at once, after the
                // worms have been sent their message.
                ScheduleFactory.Instance.NewTimerTask(new TimerTaskData
                {
                    durationInSec = 5,
                    finishAction = delegate
                    {
                        foreach (var worm in wormControllerList)
                        {
                            UnityEngine.Object.Destroy(worm.gameObject);
                        }
                    }
                });
            } catch (Exception e)
            {
                LoggerFactory.Logger.Log($"KillWorms error: {e}");
            }
        }

        private void KillEnemies(Vector3 basePos, int range)
        {
            KillEnemyList(MutantControler.activeCannibals, basePos, range);
            KillEnemyList(MutantControler.activeBabies, basePos, range);
            KillEnemyList(MutantControler.activeInstantSpawnedCannibals, basePos, range);
        }

        /// <summary>
        /// Sends the message to each in-range object, and DontRequireReceiver lets objects without
        /// a handler ignore it. A null list is logged and skipped, and any exception is logged
        /// instead of propagating.
        /// </summary>
        private void KillEnemyList(List<GameObject> list, Vector3 basePos, int range, string message = "killThisEnemy")
        {
            try
            {
                if (list == null)
                {
                    LoggerFactory.Logger.Log("KillEnemyList warning: null list");
                    return;
                }
                var enemyList = list
                            .Where(enemy => IsValidEnemy(enemy, basePos, range))
                            .ToList();
                if (enemyList.Count > 0)
                {
                    foreach (var enemy in enemyList)
                    {
                        enemy.SendMessage(message, SendMessageOptions.DontRequireReceiver);
                    }
                }
                LoggerFactory.Logger.Log($"Killed {enemyList.Count} enemy");
            }
            catch(Exception e)
            {
                LoggerFactory.Logger.Log($"KillEnemyList error: {e}");
            }
        }

        private void NetKillAll(Vector3 basePos, int range)
        {
            var chatEvent = ChatEvent.Create(GlobalTargets.OnlyServer);
            // Fields are written in the order id, range, position, matching the order in which
            // NetExecute reads them back.
            chatEvent.Message = new StringBuilder()
                .Append(Game.NetCmdPrefix)
                .Append($"{Game.NetCmdArgsSeparator}{Id}")
                .Append($"{Game.NetCmdArgsSeparator}{range}")
                .Append($"{Game.NetCmdArgsSeparator}{Game.Vector3ToString(basePos)}")
                .ToString();
            LoggerFactory.Logger.Log($"Net cmd: {chatEvent.Message}");
            chatEvent.Send();
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsIterator = args?.GetEnumerator();
            // Only the range argument is checked, within 0 to 100.
            return CommandsValidator.IsValidFloat(argsIterator, 0f, 100f);
        }

        public void NetExecute(string version, IEnumerable<string> args)
        {
            var argsIterator = args?.GetEnumerator();
            int range = CommandsArgsReader.ReadInt(argsIterator, 20);
            Vector3 basePos = CommandsArgsReader.ReadVector3(argsIterator);

            KillWorms(basePos, range);

            KillEnemies(basePos, range);
        }
    }
}
