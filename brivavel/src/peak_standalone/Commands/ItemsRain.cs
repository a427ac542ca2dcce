/*
 * Timed command that drops random networked items around the local character. Execute reads the
 * duration (default 60 s), horizontal range (default 30), drop period (default 1 s) and a
 * "|"-separated item list, then calls StartRain. Each rain owns a timer task and a periodic task,
 * both keyed by the item string. The periodic task spawns items through SpawnRandomItem while
 * IsActive holds. The timer's finish action removes the rain's id from idList and stops its
 * periodic task. IsActive becomes false only when no rain is left in idList.
 */
using ModHelper;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using System.Collections.Generic;
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using peak_standalone.Services;
using Photon.Pun;
using System.Linq;

namespace peak_standalone.Commands
{
    internal class ItemsRain : SyncLocalCommand, IInternalStandaloneCommand, IForceEnd
    {
        public string Id => "items_rain";

        /// <summary>
        /// Fixed height above the character's center at which every rain item is spawned.
        /// </summary>
        const int RANGE_SPAWN_HEIGHT = 13;

        // ID list due to can be a combined effect and every effect own end event in a scheduler
        private readonly List<string> idList = new();

        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            int durationInSec = reader.ReadInt(60);
            int maxRange = reader.ReadInt(30);
            float rainPeriod = reader.ReadFloat(1);
            string itemsStr = reader.ReadString("");

            string[] itemsArr = reader.ParseList(itemsStr, "|");

            IsActive = true;

            StartRain(durationInSec, maxRange, rainPeriod, itemsStr, itemsArr);
            return true;
        }

        public void StartRain(int durationInSec, int maxRange, float rainPeriod, string items, string[] itemsArr)
        {
            // Two rains with the same item string share one task id, so idList holds that id once
            // and the second call goes to AppendTimerTask under the existing id.
            var taskId = Id + "_" + items;
            if (!idList.Contains(taskId))
            {
                // in the case of a single event we need to keep track of who stops the effect
                idList.Add(taskId);
            }

            ServiceProvider.inst.scheduleManager.AppendTimerTask(new()
            {
                durationInSec = durationInSec,
                id = taskId,
                finishAction = finishAction,
            }, true);

            ServiceProvider.inst.scheduleManager.NewPeriodicTask(new()
            {
                id = taskId + "_period",
                periodInSec = rainPeriod,
                periodicAction = periodicAction,
            }, false);

            void finishAction()
            {
                idList.Remove(taskId);
                // Several rains can run at once. IsActive is shared by all of them, so it stays
                // true until the last registered rain has finished.
                if (idList.Count == 0)
                {
                    IsActive = false;
                }

                ServiceProvider.inst.scheduleManager.FinishImmediatlyPeriodicTask(taskId + "_period");
            }

            void periodicAction()
            {
                // Checks the shared flag, not this rain's own id, so clearing IsActive stops
                // spawning in every periodic task that still ticks.
                if (IsActive)
                {
                    SpawnRandomItem(itemsArr, maxRange, RANGE_SPAWN_HEIGHT);
                }
            }
        }

        protected void SpawnRandomItem(string[] itemsArr, int maxRange, int height)
        {
            // Any failure, such as an item name that cannot be instantiated, is logged, and the
            // periodic task goes on to the next tick.
            try
            {
                var item = RandomUtils.GetRandomItemFromList(itemsArr);
                var pos = GetPointOfSphere(Character.localCharacter.Center, height, maxRange);
                var spawnItem = PhotonNetwork.Instantiate("0_Items/" + item, pos, Quaternion.identity);
                var photonView = spawnItem.GetComponent<PhotonView>();

                // Calls SetKinematicRPC on all clients with false and the spawned pose before the
                // local rigidbody is pushed.
                photonView.RPC("SetKinematicRPC", RpcTarget.All, false, photonView.transform.position, photonView.transform.rotation);

                var rb = photonView.GetComponent<Rigidbody>();
                var forceDirection = (Vector3.down).normalized;
                // Vector3.down already has length 1, so each item gets a downward impulse of 1.
                rb.AddForce(forceDirection, ForceMode.Impulse);
            }
            catch (Exception e)
            {
                Utils.logger.LogError($"Spawn items rain error: {e}");
            }
        }

        public static Vector3 GetPointOfSphere(Vector3 basePos, int height, float radius)
        {
            // Only the sphere point's x and z survive, because y is replaced. Example: radius 30,
            // unit point (0.6, 0.8, 0) scales to (18, 24, 0), becomes (18, 13, 0) and is added to
            // the character's center. The horizontal offset is therefore at most radius.
            var randomPos = Random.onUnitSphere * radius;
            randomPos.y = height;
            return basePos + randomPos;
        }

        public void ForceEnd()
        {
            // Iterates over a copy so that idList may change during the loop, for example when a
            // finish action removes its own id.
            foreach (var id in idList.ToArray())
            {
                ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(id);
            }
            idList.Clear();
        }
    }
}
