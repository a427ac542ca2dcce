/*
 * Timed event that switches players to the "GDKing" environment and periodically spawns damaging
 * "TentaRoot" objects around them. The plain Execute returns false without doing anything. The
 * overload taking events data reads a duration, stores the data for the spawns and calls
 * StartRootsWeather. That method broadcasts the environment and starts the periodic task after 4
 * seconds if no timer with this Id exists. It also registers a timer under Id whose finish clears
 * the environment and stops the task.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands {
    public class RootsWeather : IConsoleCommandWithData {
        const string constID = "weather_roots";
        const string periodicTaskID = constID + "_periodic";

        public string Id => constID;

        public bool Execute(IEnumerable<string> args) {
            // Without events data nothing runs, and false is returned.
            return false;
        }

        public bool Execute(IEnumerable<string> args, EventsIO.Interfaces.IEventsData data) {
            var timer = CommandsArgsReader.ReadInt(args?.GetEnumerator(), 20000);
            StartRootsWeather(timer, data);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) {
            return CommandsValidator.IsValidInt(args?.GetEnumerator(), 0, 500000, false);
        }

        /// <summary>
        /// Stored by StartRootsWeather and read by every periodic spawn. A later trigger replaces
        /// it for the rest of the running event.
        /// </summary>
        EventsIO.Interfaces.IEventsData lastEventsData;

        /// <summary>
        /// Each tick spawns 1–2 near roots and 3–4 far roots with 15–20 physical damage. The
        /// integer Random.Range excludes its upper bound.
        /// </summary>
        protected virtual void SpawnRootsAction() {
            var dmg = new DamageRanges {
                MinPhysicalDamage = 15,
                MaxPhysicalDamage = 20,
            };
            CustomSpawner.SpawnObjects("TentaRoot", UnityEngine.Random.Range(1, 3), 1, 1f, dmg, false, lastEventsData, "fx_gdking_rootspawn", GetPosShort);
            CustomSpawner.SpawnObjects("TentaRoot", UnityEngine.Random.Range(3, 5), 1, 1f, dmg, false, lastEventsData, "fx_gdking_rootspawn", GetPosLong);
        }
        protected virtual Vector3 GetPosShort(Player p) {
            return GetPos(p, UnityEngine.Random.Range(2f, 5f));
        }
        protected virtual Vector3 GetPosLong(Player p) {
            return GetPos(p, UnityEngine.Random.Range(8f, 16f));
        }
        /// <summary>
        /// Scaling a point on the unit sphere and then zeroing y gives a horizontal distance
        /// between 0 and rangeMod, not exactly rangeMod. For example, the point (0.6, 0.8, 0) with
        /// rangeMod 10 gives an offset of (6, 0, 0).
        /// </summary>
        protected virtual Vector3 GetPos(Player p, float rangeMod) {
            var range = UnityEngine.Random.onUnitSphere * rangeMod;
            range.y = 0f;
            return p.transform.position + range;
        }
        public virtual void InitRoots() {
            // The task has no trigger count and runs every 4.9 s until the Id timer's finish stops
            // it.
            GameProxy.ScheduleManager.NewPeriodicTask(new PeriodicTaskData {
                id = periodicTaskID,
                periodInSec = 4.9f,
                periodicAction = SpawnRootsAction,
            });
        }
        public virtual void StartRootsWeather(int timer, EventsIO.Interfaces.IEventsData data) {
            // Durations under 10 s are raised to 10000 ms, as in RainWeather.
            if (timer < 10000) {
                LoggerFactory.Logger.Log($"{Id} fix timer to 10000ms");
                timer = 10000;
            }
            const string envname = "GDKing";
            ZPackage package = new ZPackage();
            package.Write(envname);
            ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_ChangePlayerDebugEnv", package);

            lastEventsData = data;

            // The delayed start only happens when no Id timer exists, so a trigger during a
            // running event does not add a second spawn task.
            if (!GameProxy.ScheduleManager.IsTaskExists(Id)) {
                GameProxy.ScheduleManager.NewTimerTask(new TimerTaskData {
                    durationInSec = 4f,
                    finishAction = () => {
                        InitRoots();
                    }
                });
            }
            GameProxy.ScheduleManager.AppendTimerTask(new TimerTaskData {
                id = Id,
                durationInSec = timer / 1000f,
                finishAction = () => {
                    ZPackage package2 = new ZPackage();
                    package2.Write(string.Empty);
                    ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_ChangePlayerDebugEnv", package2);
                    GameProxy.ScheduleManager.FinishImmediatlyPeriodicTask(periodicTaskID);
                }
            }, true);
        }
    }
}
