using System;
using System.Collections.Generic;
using ModHelper.Interfaces;

namespace ModHelper
{
    /// <summary>
    /// Can create timer task (destroy after specific time) and periodic task (fixed periodic execution with destroying after specific time)
    /// Note: you can add an unlimited number of tasks with the same name, period, finish action (no errors and warning will occur)
    /// The task destruction is performed in the OnUpdate function
    /// </summary>
    public class ScheduleManager
    {
        protected ILogger logger;

        protected Dictionary<string, TimerTaskData> timerTasks = new Dictionary<string, TimerTaskData>();
        protected Dictionary<string, PeriodicTaskData> periodicTasks = new Dictionary<string, PeriodicTaskData>();

        protected List<TimerTaskData> timerTasksNoId = new List<TimerTaskData>();
        protected List<PeriodicTaskData> periodicTasksNoId = new List<PeriodicTaskData>();

        protected int onUpdateErrorLimit = 10;

        /// <summary>
        /// The constructor default of 0 overrides the field initializer of 10, so with default
        /// arguments OnUpdate logs no errors at all.
        /// </summary>
        public ScheduleManager(ILogger logger = null, int onUpdateErrorLimit = 0)
        {
            this.logger = logger;
            this.onUpdateErrorLimit = onUpdateErrorLimit;
        }

        /// <summary>
        /// Create new timer task (if exist the same id: old task will be rewritten with new one)
        /// </summary>
        /// <param name="task">timer task data</param>
        /// <param name="triggerFinishIfExists">if true: replaced (if with same id) task finish action will be triggered, if false: only rewrite the task</param>
        public void NewTimerTask(TimerTaskData task, bool triggerFinishIfExists = false)
        {
            if (task == null)
            {
                logger?.LogInfo($"ScheduleManager new timer task null error. Details info: {task}");
                return;
            }

            if (task.id == null)
            {
                NewTimerTaskWithOutId(task);
                return;
            }

            // The old finish action runs before the replacement is stored, so it can still read
            // the old task's state.
            if (triggerFinishIfExists && timerTasks.ContainsKey(task.id))
            {
                SafeRunAction(timerTasks[task.id].finishAction);
            }

            // The indexer assignment both adds and overwrites; the old task is dropped without
            // notice unless triggerFinishIfExists is set.
            timerTasks[task.id] = task;
            logger?.LogInfo($"ScheduleManager new timer task {task}");
        }

        /// <summary>
        /// Create new periodic task (if exist the same id: old task will be rewritten with new one)
        /// </summary>
        /// <param name="task">periodic task data</param>
        /// <param name="triggerFinishIfExists">if true: replaced (if with same id) task finish action will be triggered, if false: only rewrite the task</param>
        public void NewPeriodicTask(PeriodicTaskData task, bool triggerFinishIfExists = false)
        {
            if (task == null)
            {
                logger?.LogInfo($"ScheduleManager new periodic task null error. Details info: {task}");
                return;
            }

            // The countdown is reset for every new task, so the first periodic action fires one
            // full period after registration, not at once.
            task.periodCalculatedInSec = task.periodInSec; //init periodic

            if (task.id == null)
            {
                NewPeriodicTaskWithOutId(task);
                return;
            }

            if (triggerFinishIfExists && periodicTasks.ContainsKey(task.id))
            {
                SafeRunAction(periodicTasks[task.id].finishAction);
            }

            periodicTasks[task.id] = task;
            logger?.LogInfo($"ScheduleManager new periodic task {task}");
        }

        /// <summary>
        /// If task with same id already exists: duration of the exist task will be increased and will rewritten the finish action + don't change period of exist task (if id is null: register new task)
        /// </summary>
        /// <param name="task">new periodic task (id will be searches via this)</param>
        /// <param name="isReplaceAction">replace finish action if id is the same</param>
        public void AppendPeriodicTask(PeriodicTaskData task, bool isReplaceAction = false)
        {
            // A null task throws here before NewPeriodicTask can reach its null check.
            if (task.id == null || !periodicTasks.ContainsKey(task.id))
            {
                NewPeriodicTask(task);
                return;
            }

            logger?.LogInfo($"ScheduleManager append periodic task {task}");
            var newPeriodicTask = periodicTasks[task.id];
            // Only the trigger count grows; the running countdown and the period of the existing
            // task are kept.
            newPeriodicTask.triggerTimes += task.triggerTimes;

            if (isReplaceAction)
            {
                newPeriodicTask.finishAction = task.finishAction;
            }

        }

        /// <summary>
        /// Cast to this method happend when id == null on task addition
        /// </summary>
        protected void NewTimerTaskWithOutId(TimerTaskData task)
        {
            if (task == null)
            {
                logger?.LogWarning($"ScheduleManager new timer no id task null error. Details info: {task}"); //high priority
                return;
            }
            timerTasksNoId.Add(task);
            logger?.LogInfo($"ScheduleManager new timer no id task {task}");
        }

        /// <summary>
        /// Cast to this method happend when id == null on task addition
        /// </summary>
        protected void NewPeriodicTaskWithOutId(PeriodicTaskData task)
        {
            if (task == null)
            {
                logger?.LogWarning($"ScheduleManager new periodic no id task null error. Details info: {task}"); //high priority
                return;
            }
            periodicTasksNoId.Add(task);
            logger?.LogInfo($"ScheduleManager new periodic no id task {task}");
        }

        /// <summary>
        /// If task with same id already exists: duration of the exist task will be increased
        /// </summary>
        /// <param name="task">new timer task (id will be searches via this)</param>
        public void AppendTimerTask(TimerTaskData task, bool isReplaceAction = true)
        {
            // A null task throws here before NewTimerTask can reach its null check.
            if (task.id == null || !timerTasks.ContainsKey(task.id))
            {
                NewTimerTask(task);
                return;
            }

            logger?.LogInfo($"ScheduleManager append timer task {task}");
            var newTimerTask = timerTasks[task.id];
            // The incoming object replaces the stored one and takes the remaining time of the old
            // one, e.g. 3 s left plus a new 5 s gives 8 s.
            timerTasks[task.id] = task;
            task.durationInSec += newTimerTask.durationInSec;

            // By default the new finish action wins; with false the old one is copied onto the new
            // task.
            if (!isReplaceAction)
            {
                task.finishAction = newTimerTask.finishAction;
            }
        }

        /// <summary>
        /// if task exists (timer or periodic) - return true
        /// </summary>
        public bool IsTaskExists(string id)
        {
            // A null id makes ContainsKey throw ArgumentNullException.
            return periodicTasks.ContainsKey(id) || timerTasks.ContainsKey(id);
        }

        public void RemoveTimerTask(string id)
        {
            if (timerTasks.Remove(id))
            {
                logger?.LogInfo($"ScheduleManager remove timer task {id}");
            }
        }

        public void RemovePeriodicTask(string id)
        {
            if (periodicTasks.Remove(id))
            {
                logger?.LogInfo($"ScheduleManager remove periodic task {id}");
            }
        }

        public void RemoveAllTasks(string id)
        {
            logger?.LogInfo($"ScheduleManager RemoveAllTasks with id {id}");
            RemoveTimerTask(id);
            RemovePeriodicTask(id);
        }

        /// <summary>
        /// Unlike the id overload, this also clears the tasks without id, and no finish action
        /// runs.
        /// </summary>
        public void RemoveAllTasks(bool isSuppressLog = false)
        {
            timerTasks.Clear();
            periodicTasks.Clear();
            timerTasksNoId.Clear();
            periodicTasksNoId.Clear();

            if (!isSuppressLog && logger != null)
            {
                logger.LogInfo($"ScheduleManager RemoveAllTasks");
            }
        }

        /// <summary>
        /// To destroy for all timer tasks - use dtInSec variable
        /// </summary>
        /// <param name="list">incoming list</param>
        /// <param name="dtInSec">time in sec</param>
        /// <returns>list of elements that need to be removed</returns>
        protected List<TimerTaskData> ProcessTimersList(ICollection<TimerTaskData> list, float dtInSec)
        {
            // Finished items are collected and removed by the caller, because removing from the
            // collection during foreach would invalidate the enumerator.
            List<TimerTaskData> toRemove = new List<TimerTaskData>();

            foreach (var item in new List<TimerTaskData>(list))
            {
                if (!list.Contains(item)) continue;
                item.durationInSec -= dtInSec;
                if (item.durationInSec <= 0f)
                {
                    // The finish action runs while a copy of the collection is enumerated, so it
                    // may add or remove tasks in that same collection.
                    SafeRunAction(item.finishAction);
                    toRemove.Add(item);
                    logger?.LogInfo($"ScheduleManager triggered finish action timer task {item.id}");
                }
            }
            return toRemove;
        }

        /// <summary>
        /// To destroy for all periodic tasks - use dtInSec variable
        /// </summary>
        /// <param name="list">incoming list</param>
        /// <param name="dtInSec">time in sec</param>
        /// <returns>list of elements that need to be removed</returns>
        protected List<PeriodicTaskData> ProcessPeriodicList(ICollection<PeriodicTaskData> list, float dtInSec)
        {
            List<PeriodicTaskData> toRemove = new List<PeriodicTaskData>();

            foreach (var item in new List<PeriodicTaskData>(list))
            {
                if (!list.Contains(item)) continue;
                item.periodCalculatedInSec -= dtInSec;

                // At most one trigger per call: a dt longer than several periods still fires only
                // once, and the countdown restarts from the full period.
                if (item.periodCalculatedInSec <= 0)
                {
                    // A task created with triggerTimes 0 and not infinite runs no periodic action,
                    // but it still reaches the finish branch below on its first expiry.
                    if (item.isInfiniteRepeates || item.triggerTimes > 0)
                    {
                        SafeRunAction(item.periodicAction);
                        item.periodCalculatedInSec = item.periodInSec;

                        if (item.triggerTimes == 1)
                        {
                            logger?.LogInfo($"ScheduleManager triggered action periodic task {item.id}");
                        }
                    }

                    if (!item.isInfiniteRepeates)
                    {
                        // The count is decremented once per expiry, even when no action ran, so 3
                        // triggers fire the action three times and then the finish action.
                        item.triggerTimes--;
                        if (item.triggerTimes <= 0)
                        {
                            SafeRunAction(item.finishAction);
                            toRemove.Add(item);
                            logger?.LogInfo($"ScheduleManager triggered finish action periodic task {item.id}");
                        }
                    }
                }
            }
            return toRemove;
        }

        /// <summary>
        /// If periodic task has only one trigger - you need to create two    different periodic tasks with one duration time. So the second    task will delete the first
        /// </summary>
        public void OnUpdate(float dtInSec)
        {
            // Any exception skips the rest of this frame's lists. Those lists are processed again
            // on the next call with a fresh dt.
            try
            {
                var timerToRemove = ProcessTimersList(timerTasks.Values, dtInSec);
                foreach (var element in timerToRemove)
                {
                    TimerTaskData current;
                    if (timerTasks.TryGetValue(element.id, out current) && current == element)
                        timerTasks.Remove(element.id);
                    logger?.LogInfo($"ScheduleManager OnUpdate finished timer task {element}");
                }

                var periodicToRemove = ProcessPeriodicList(periodicTasks.Values, dtInSec);
                foreach (var element in periodicToRemove)
                {
                    PeriodicTaskData current;
                    if (periodicTasks.TryGetValue(element.id, out current) && current == element)
                        periodicTasks.Remove(element.id);
                    logger?.LogInfo($"ScheduleManager OnUpdate finished periodic task {element}");
                }

                // Tasks without id are removed by reference, so duplicates of the same object are
                // removed one at a time.
                foreach (var element in ProcessTimersList(timerTasksNoId, dtInSec))
                {
                    timerTasksNoId.Remove(element);
                    logger?.LogInfo($"ScheduleManager OnUpdate finished timer no id task {element}");
                }

                foreach (var element in ProcessPeriodicList(periodicTasksNoId, dtInSec))
                {
                    periodicTasksNoId.Remove(element);
                    logger?.LogInfo($"ScheduleManager OnUpdate finished periodic no id task {element}");
                }

            }
            catch (Exception e)
            {
                // Errors are still swallowed after the limit is reached; only the logging stops.
                if (onUpdateErrorLimit > 0)
                {
                    logger?.LogError($"ScheduleManager unexpected onUpdate error: {e}");
                    onUpdateErrorLimit--;
                }
            }
        }

        public void FinishImmediatlyTimerTask(string id)
        {
            if (timerTasks.ContainsKey(id))
            {
                SafeRunAction(timerTasks[id].finishAction);
                timerTasks.Remove(id);
                logger?.LogInfo($"ScheduleManager finish and remove timer task {id}");
            }
        }

        public float GetTimerTaskDurationInSec(string id)
        {
            if (!timerTasks.ContainsKey(id))
            {
                // -1 marks an unknown id; a task whose remaining time has dropped to 0 or below
                // can also return 0 or a negative value before OnUpdate removes it.
                return -1f;
            }
            return timerTasks[id].durationInSec;
        }

        public void FinishImmediatlyPeriodicTask(string id)
        {
            if (periodicTasks.ContainsKey(id))
            {
                SafeRunAction(periodicTasks[id].finishAction);
                periodicTasks.Remove(id);
                logger?.LogInfo($"ScheduleManager finish and remove periodic task {id}");
            }
        }

        public void FinishAllImmediatly(string id)
        {
            FinishImmediatlyTimerTask(id);
            FinishImmediatlyPeriodicTask(id);
        }

        public void FinishAllImmediatly()
        {
            // Copies are enumerated, so a finish action may add or remove a task before
            // RemoveAllTasks runs.
            foreach (var item in new List<TimerTaskData>(timerTasks.Values))
            {
                SafeRunAction(item.finishAction);
            }

            foreach (var item in new List<PeriodicTaskData>(periodicTasks.Values))
            {
                SafeRunAction(item.finishAction);
            }

            foreach (var item in new List<TimerTaskData>(timerTasksNoId))
            {
                SafeRunAction(item.finishAction);
            }

            foreach (var item in new List<PeriodicTaskData>(periodicTasksNoId))
            {
                SafeRunAction(item.finishAction);
            }

            RemoveAllTasks();
        }

        /// <summary>
        /// Exceptions from user actions are logged and swallowed so that one failing task cannot
        /// stop the others.
        /// </summary>
        protected void SafeRunAction(Action action)
        {
            if (action == null)
            {
                return;
            }

            try
            {
                action();
            }
            catch (Exception e)
            {
                logger?.LogError($"SafeRunAction error: {e}");
            }
        }
    }
}
