/*
 * Runs per-frame callbacks keyed by task id. Callers register actions and toggle them, and a host
 * drives OnUpdate with the elapsed time. The dictionary holds the tasks for lookup, while taskArr
 * is a snapshot rebuilt after each add or remove, so OnUpdate iterates an array instead of the
 * dictionary. An exception thrown by one action is logged and does not stop the remaining tasks.
 */
namespace plugin_command_manager.Commands.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using utility_plugin.Interfaces;

    public class FrameCommandTaskManager
    {
        private readonly IPluginLogger logger;

        private readonly Dictionary<string, FrameCommandTask> tasks = new Dictionary<string, FrameCommandTask>();
        /// <summary>
        /// This is a snapshot of tasks.Values and must be rebuilt whenever the dictionary's
        /// membership changes, or OnUpdate would run stale tasks or miss new ones.
        /// </summary>
        private FrameCommandTask[] taskArr = new FrameCommandTask[0];

        public FrameCommandTaskManager(IPluginLogger logger)
        {
            this.logger = logger;
        }

        public void AddTask(string taskId, Action<float> action, bool isActive = false)
        {
            // An existing id is left untouched, unlike AddOrUpdateTask, which replaces the task
            // and its active flag.
            var isFound = tasks.ContainsKey(taskId);
            if (!isFound)
            {
                AddOrUpdateTask(taskId, action, isActive);
            }
        }

        private void ReinitTaskArray()
        {
            this.taskArr = this.tasks.Values.ToArray();
        }

        public void AddOrUpdateTask(string taskId, Action<float> action, bool isActive = false)
        {
            if (action == null)
            {
                ErrorThrower.NullArgument(nameof(action));
            }

            if (string.IsNullOrWhiteSpace(taskId))
            {
                ErrorThrower.NullArgument("taskId (null or empty)");
            }

            // Each call builds a new task object, so an existing id loses its previous isActive
            // state, and a new task is inactive unless told otherwise.
            tasks[taskId] = new FrameCommandTask
            {
                id = taskId,
                action = action,
                isActive = isActive
            };
            this.ReinitTaskArray();
        }

        public void RemoveTask(string taskId)
        {
            if (string.IsNullOrEmpty(taskId))
            {
                return;
            }

            if (tasks.Remove(taskId))
            {
                this.ReinitTaskArray();
            }
        }

        public void RemoveAllTasks()
        {
            this.tasks.Clear();
            this.ReinitTaskArray();
        }

        public void SetTaskActiveState(string taskId, bool isActive)
        {
            if (string.IsNullOrEmpty(taskId))
            {
                return;
            }

            if (tasks.ContainsKey(taskId))
            {
                // This changes the task object that taskArr also references, so no array rebuild
                // is needed.
                tasks[taskId].isActive = isActive;
            }
        }

        public void OnUpdate(float dt)
        {
            foreach (var item in this.taskArr)
            {
                if (item.isActive)
                {
                    try
                    {
                        item.action(dt);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError($"{item.id} OnUpdate error: {ex}");
                    }
                }
            }
        }

        private class FrameCommandTask
        {
            public string id;
            public Action<float> action;
            public bool isActive;
        }
    }
}
