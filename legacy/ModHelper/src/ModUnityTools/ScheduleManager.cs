namespace ModUnityTools
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ModHelper;
	using ModHelper.Interfaces;

	/// <summary>
	/// Default schedule manager by tasks with one time task data (ModHelper.TimerTaskData) and periodic tasks (PeriodicTaskData).
	/// Important: tasks with the same id can override one another!
	/// </summary>
	public class ScheduleManager
	{
		protected ILogger logger;

		/// <summary>
		/// Tasks with an id are kept by id, so adding another task with the same id replaces the
		/// earlier one.
		/// </summary>
		protected Dictionary<string, TimerTaskData>    timerTasks    = new Dictionary<string, TimerTaskData>();
		protected Dictionary<string, PeriodicTaskData> periodicTasks = new Dictionary<string, PeriodicTaskData>();

		/// <summary>
		/// Tasks without an id can only be removed by finishing or by RemoveAllTasks(), never by
		/// id.
		/// </summary>
		protected List<TimerTaskData>    timerTasksNoId    = new List<TimerTaskData>();
		protected List<PeriodicTaskData> periodicTasksNoId = new List<PeriodicTaskData>();

		/// <summary>
		/// Caps how many OnUpdate exceptions get logged; once it hits zero, further errors are
		/// swallowed silently.
		/// </summary>
		protected int onUpdateErrorLimit = 10;


		public ScheduleManager(ILogger logger = null)
		{
			this.logger = logger;
		}

		/// <summary>
		/// Add single one shot timer or override such a task by id (TimerTaskData.id != null).
		/// If id = null - task will be added to a list without id and you can't override it.
		/// </summary>
		public void NewTimerTask(TimerTaskData task, bool triggerFinishIfExists = false)
		{
			if (task == null)
			{
				logger?.Log("ScheduleManager new timer task null error. " + $"Details info: {task}");
				return;
			}

			if (task.id == null)
			{
				NewTimerTaskWithOutId(task);
				return;
			}

			// The replaced task's finish action runs only on request; otherwise the old task is
			// dropped without firing it.
			if (triggerFinishIfExists && this.timerTasks.ContainsKey(task.id))
			{
				this.SafeRunAction(this.timerTasks[task.id].finishAction);
			}

			this.timerTasks[task.id] = task;
			logger?.Log($"ScheduleManager new timer task {task}");
		}

		/// <summary>
		/// Add periodic (each period) task (and set finish timer if it's > 0) or override task with the same id
		/// (TimerTaskData.id != null).
		/// Important: if id == null - task will be added to a list without id and you can't override it and can't stop it by
		/// id!
		/// </summary>
		public void NewPeriodicTask(PeriodicTaskData task, bool triggerFinishIfExists = false)
		{
			if (task == null)
			{
				logger?.Log("ScheduleManager new periodic task null error. " + $"Details info: {task}");
				return;
			}

			// The countdown starts at a full period, so the first periodic action fires one period
			// after adding, not immediately.
			task.periodCalculated = task.period;

			if (task.id == null)
			{
				NewPeriodicTaskWithOutId(task);
				return;
			}

			if (triggerFinishIfExists && this.periodicTasks.ContainsKey(task.id))
			{
				this.SafeRunAction(this.periodicTasks[task.id].finishAction);
			}

			this.periodicTasks[task.id] = task;
			logger?.Log($"ScheduleManager new periodic task {task}");
		}

		/// <summary>
		/// Append periodic (each period) task situation: [1] if task with same id already exists in a list - will add
		/// triggerTimes for this task and change finish action with override by option.
		/// [2] if task doesn't exist - will assign new periodic task with option triggerFinishIfExists = false.
		/// This method doesn't work correctly with periodic task with isInfiniteRepeates = true.
		/// </summary>
		public void AppendPeriodicTask(PeriodicTaskData task, bool isReplaceAction = false)
		{
			// A null task throws here, because task.id is read before NewPeriodicTask's null
			// check.
			if (task.id == null || !this.periodicTasks.ContainsKey(task.id))
			{
				this.NewPeriodicTask(task);
				return;
			}

			logger?.Log($"ScheduleManager append periodic task {task}");
			PeriodicTaskData oldTask = this.periodicTasks[task.id];
			// Only the remaining count grows; the old task's countdown and period stay as they
			// are. Example: 2 left plus 3 appended gives 5.
			oldTask.triggerTimes += task.triggerTimes;

			if (isReplaceAction)
			{
				oldTask.finishAction = task.finishAction;
			}
		}

		protected void NewTimerTaskWithOutId(TimerTaskData task)
		{
			if (task == null)
			{
				logger?.Log("ScheduleManager new timer no id task null error. " + $"Details info: {task}");
				return;
			}

			this.timerTasksNoId.Add(task);
			logger?.Log($"ScheduleManager new timer no id task {task}");
		}

		protected void NewPeriodicTaskWithOutId(PeriodicTaskData task)
		{
			if (task == null)
			{
				logger?.Log("ScheduleManager new periodic no id task null error. " + $"Details info: {task}");
				return;
			}

			this.periodicTasksNoId.Add(task);
			logger?.Log($"ScheduleManager new periodic no id task {task}");
		}

		/// <summary>
		/// Append timer task situation: [1] if task with same id already exists in a list - will add duration for this task
		/// and change finish action with override by option.
		/// [2] if task doesn't exist - will assign new timer task with option triggerFinishIfExists = false.
		/// </summary>
		public void AppendTimerTask(TimerTaskData task, bool isReplaceAction = true)
		{
			// A null task throws here, because task.id is read before NewTimerTask's null check.
			if (task.id == null || !this.timerTasks.ContainsKey(task.id))
			{
				this.NewTimerTask(task);
				return;
			}

			logger?.Log($"ScheduleManager append timer task {task}");

			TimerTaskData oldTask = this.timerTasks[task.id];

			// The new task object takes the old one's place, so the old object is discarded.
			// Example: 1.5s left plus a 2s append gives 3.5s.
			this.timerTasks[task.id] = task;

			task.duration += oldTask.duration;

			// The default keeps the new finish action; passing false carries the old one over.
			if (!isReplaceAction)
			{
				task.finishAction = oldTask.finishAction;
			}
		}

		/// <summary>
		/// Check task by id existing in periodicTasks or in timerTasks dictionary.
		/// </summary>
		public bool IsTaskExists(string id)
		{
			// Throws on a null id, since Dictionary.ContainsKey rejects null keys.
			return this.periodicTasks.ContainsKey(id) || this.timerTasks.ContainsKey(id);
		}

		/// <summary>
		/// Stop timer task by id.
		/// </summary>
		public void RemoveTimerTask(string id)
		{
			if (this.timerTasks.Remove(id))
			{
				logger?.Log($"ScheduleManager remove timer task {id}");
			}
		}

		/// <summary>
		/// Remove periodic task by id.
		/// </summary>
		public void RemovePeriodicTask(string id)
		{
			if (this.periodicTasks.Remove(id))
			{
				logger?.Log($"ScheduleManager remove periodic task {id}");
			}
		}

		/// <summary>
		/// Remove all tasks by id.
		/// </summary>
		public void RemoveAllTasks(string id)
		{
			logger?.Log($"ScheduleManager RemoveAllTasks with id {id}");
			this.RemoveTimerTask(id);
			this.RemovePeriodicTask(id);
		}

		public void RemoveAllTasks()
		{
			this.timerTasks.Clear();
			this.periodicTasks.Clear();
			this.timerTasksNoId.Clear();
			this.periodicTasksNoId.Clear();

			logger?.Log("ScheduleManager RemoveAllTasks");
		}

		protected List<TimerTaskData> ProcessTimersList(ICollection<TimerTaskData> list, float dt)
		{
			// Finished tasks are collected and removed afterwards, because removing while
			// enumerating the dictionary or list would throw.
			List<TimerTaskData> finishedTimerTaskIds = new List<TimerTaskData>();

			foreach (TimerTaskData task in list.ToList())
			{
				// Time left over is not carried across; any task at zero or below finishes on this
				// same update.
				task.duration -= dt;

				if (task.duration <= 0)
				{
					this.SafeRunAction(task.finishAction);
					finishedTimerTaskIds.Add(task);
					logger?.Log($"ScheduleManager triggered finish action timer task {task.id}");
				}
			}

			return finishedTimerTaskIds;
		}

		protected List<PeriodicTaskData> ProcessPeriodicList(ICollection<PeriodicTaskData> list, float dt)
		{
			List<PeriodicTaskData> finishedPeriodicTaskIds = new List<PeriodicTaskData>();

			foreach (PeriodicTaskData periodicTask in list.ToList())
			{
				// Only one trigger happens per update. If dt covers several periods, the extra
				// periods are lost and the countdown resets to a full period.
				periodicTask.periodCalculated -= dt;

				if (periodicTask.periodCalculated <= 0)
				{
					// When triggerTimes starts at 0 or below on a finite task, the periodic action
					// is skipped and only the finish action runs.
					if (periodicTask.isInfiniteRepeates || periodicTask.triggerTimes > 0)
					{
						// here is debug case
						this.SafeRunAction(periodicTask.periodicAction);

						periodicTask.periodCalculated = periodicTask.period;

						if (periodicTask.triggerTimes == 1)
						{
							logger?.Log($"ScheduleManager triggered action periodic task {periodicTask.id} (debug)");
						}
					}

					if (!periodicTask.isInfiniteRepeates)
					{
						// The count goes down on every expiry, including expiries that ran no
						// action.
						periodicTask.triggerTimes--;

						if (periodicTask.triggerTimes <= 0)
						{
							this.SafeRunAction(periodicTask.finishAction);

							finishedPeriodicTaskIds.Add(periodicTask);
							logger?.Log($"ScheduleManager triggered finish action periodic task {periodicTask.id}");
						}
					}
				}
			}

			return finishedPeriodicTaskIds;
		}

		/// <summary>
		/// Main processing method: group update for schedule tasks depends on delta time. Tasks will be triggered and
		/// automatically removed from task queue if task time will be overflow.
		/// </summary>
		public void OnUpdate(float dt)
		{
			// A single exception here skips the remaining groups for this update, and any finished
			// tasks that were not yet removed finish again next update.
			try
			{
				// process timers
				List<TimerTaskData> finishedTimerTaskIds = this.ProcessTimersList(this.timerTasks.Values, dt);

				foreach (TimerTaskData id in finishedTimerTaskIds)
				{
					// Removes by id only while the stored task is still this one, so a new task
					// added under the same id by a finish action stays.
					if (this.timerTasks.ContainsKey(id.id) && this.timerTasks[id.id] == id)
					{
						this.timerTasks.Remove(id.id);
					}
					logger?.Log($"ScheduleManager OnUpdate finished timer task {id}");
				}

				// process periodic
				List<PeriodicTaskData> finishedPeriodicTaskIds = this.ProcessPeriodicList(this.periodicTasks.Values, dt);

				foreach (PeriodicTaskData id in finishedPeriodicTaskIds)
				{
					if (this.periodicTasks.ContainsKey(id.id) && this.periodicTasks[id.id] == id)
					{
						this.periodicTasks.Remove(id.id);
					}
					logger?.Log($"ScheduleManager OnUpdate finished periodic task {id}");
				}

				// process timers with no ids
				List<TimerTaskData> finishedTimerTaskNoIds = this.ProcessTimersList(this.timerTasksNoId, dt);

				foreach (TimerTaskData id in finishedTimerTaskNoIds)
				{
					this.timerTasksNoId.Remove(id);
					logger?.Log($"ScheduleManager OnUpdate finished timer no id task {id}");
				}

				// process periodic with no ids
				List<PeriodicTaskData> finishedPeriodicTaskNoIds = this.ProcessPeriodicList(this.periodicTasksNoId, dt);

				foreach (PeriodicTaskData item in finishedPeriodicTaskNoIds)
				{
					this.periodicTasksNoId.Remove(item);
					logger?.Log($"ScheduleManager OnUpdate finished periodic no id task {item}");
				}
			}
			catch (Exception e)
			{
				if (this.onUpdateErrorLimit > 0)
				{
					logger?.Log($"ScheduleManager unexpected onUpdate error: {e}");
					this.onUpdateErrorLimit--;
				}
			}
		}

		/// <summary>
		/// Stop task and run task finish action see also FinishAllImmediatly(id).
		/// </summary>
		public void FinishImmediatlyTimerTask(string id)
		{
			if (this.timerTasks.ContainsKey(id))
			{
				this.SafeRunAction(this.timerTasks[id].finishAction);

				this.timerTasks.Remove(id);
				logger?.Log($"ScheduleManager finish and remove timer task {id}");
			}
		}

		/// <summary>
		/// Stop task and run task finish action see also FinishAllImmediatly(id).
		/// </summary>
		public void FinishImmediatlyPeriodicTask(string id)
		{
			if (this.periodicTasks.ContainsKey(id))
			{
				this.SafeRunAction(this.periodicTasks[id].finishAction);

				this.periodicTasks.Remove(id);
				logger?.Log($"ScheduleManager finish and remove periodic task {id}");
			}
		}

		/// <summary>
		/// Run all task finish action and clear dictionaries by task id:
		/// first of all timer task by id (FinishImmediatlyTimerTask(id)) and periodic task by the same id
		/// (FinishImmediatlyPeriodicTask(id)).
		/// </summary>
		public void FinishAllImmediatly(string id)
		{
			this.FinishImmediatlyTimerTask(id);
			this.FinishImmediatlyPeriodicTask(id);
		}

		/// <summary>
		/// Run all task finish action and clear dictionaries.
		/// </summary>
		public void FinishAllImmediatly()
		{
			// The loops run over copies, so finish actions may add or remove tasks meanwhile.
			foreach (TimerTaskData action in this.timerTasks.Values.ToList())
			{
				this.SafeRunAction(action.finishAction);
			}

			foreach (PeriodicTaskData periodicTask in this.periodicTasks.Values.ToList())
			{
				this.SafeRunAction(periodicTask.finishAction);
			}

			foreach (TimerTaskData timerTaskNoId in this.timerTasksNoId.ToList())
			{
				this.SafeRunAction(timerTaskNoId.finishAction);
			}

			foreach (PeriodicTaskData periodicTaskNoId in this.periodicTasksNoId.ToList())
			{
				this.SafeRunAction(periodicTaskNoId.finishAction);
			}

			// All tasks are cleared after every finish action has run, including tasks without an
			// id.
			RemoveAllTasks();
		}

		/// <summary>
		/// Exceptions from an action are logged and swallowed so that one failing task cannot stop
		/// the others.
		/// </summary>
		protected void SafeRunAction(Action action)
		{
			if (action == null)
			{
				return;
			}

			try
			{
				action.Invoke();
			}
			catch (Exception e)
			{
				logger?.Log($"SafeRunAction error: {e}");
			}
		}
	}
}
