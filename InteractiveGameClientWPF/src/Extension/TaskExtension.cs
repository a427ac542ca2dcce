using System;
using System.Threading.Tasks;
using HelperIO;

namespace InteractiveGameClientWPF.Extension
{
    /// <summary>
    /// Extensions methods for Task object.
    /// https://stackoverflow.com/questions/12144077/async-await-when-should-i-use-task-run-vs-just-calling-the-method
    /// </summary>
    public static class TaskExtension
    {
        /// <summary>
        /// Start task if it has a Created status
        /// </summary>
        public static void StartIfCreated(this Task task)
        {
            // Only cold tasks from a Task constructor are started; started or finished tasks are
            // left as they are, so a second call does nothing.
            if (task != null && task.Status == TaskStatus.Created)
            {
                task.Start();
            }
        }
        /// <summary>
        /// Start task if it has a Created status
        /// return Task.CompletedTask if task == null, otherwise return task
        /// </summary>
        public static Task StartIfCreatedWithResult(this Task task)
        {
            if (task == null)
            {
                return Task.CompletedTask;
            }
            
            task.StartIfCreated();
            return task;
        }

        /// <summary>
        /// FireAndForgetSafeAsync (ffsa) - await task without throwing. Safe way.
        /// </summary>
        /// <param name="task">awaiting task</param>
        /// <param name="handler">handle error callback</param>
        public static async Task FireAndForgetSafeAsync(this Task task, IErrorHandler handler = null)
        {
            // Cancellation is swallowed without a log; every other exception goes to the handler,
            // or to the log when there is none.
            try
            {
                await task;
            }
            catch (TaskCanceledException) {}
            catch (OperationCanceledException) {}
            catch (Exception e)
            {
                if (handler != null)
                {
                    handler.HandleError(e);
                }
                else
                {
                    HelperLog.LogWithConsole($"TaskExtension error: {e}");
                }
            }
        }
        
        /// <summary>
        /// FireAndForgetSafeAsync (ffsa) - await task without throwing. Safe way.
        /// </summary>
        /// <param name="task">awaiting task</param>
        /// <param name="onError">handle error callback</param>
        public static async Task FireAndForgetSafeAsync(this Task task, Action<string> onError, string prefix = "")
        {
            try
            {
                await task;
            }
            catch (TaskCanceledException) {}
            catch (OperationCanceledException) {}
            catch (Exception e)
            {
                onError?.Invoke($"{prefix}FFSA error: {e}");
            }
        }
        
        /// <summary>
        /// FireAndForgetSafeAsync (ffsa) - await task without throwing. Safe way.
        /// Version with result
        /// </summary>
        /// <param name="task">awaiting task</param>
        /// <param name="defaultValue">return value in case of error</param>
        /// <param name="onError">handle error callback</param>
        public static async Task<T> FireAndForgetSafeAsync<T>(this Task<T> task, T defaultValue, Action<string> onError, string prefix = "")
        {
            try
            {
                // On cancellation or error the caller gets defaultValue instead of an exception.
                return await task;
            }
            catch (TaskCanceledException) {return defaultValue;}
            catch (OperationCanceledException) {return defaultValue;}
            catch (Exception e)
            {
                onError?.Invoke($"{prefix}FFSA error: {e}");
                return defaultValue;
            }
        }

        /// <summary>
        /// RunTaskFFSA (RT_FFSA) - run task in Task.Run with handling error inside.
        /// fireAndForget - without awaiting, awaiting is unsafe
        /// </summary>
        /// <param name="task">Task to run. If it has a Created status, task will be started</param>
        /// <param name="handler">handle error callback</param>
        public static void RunTaskFireAndForgetSafe(this Task task, IErrorHandler handler = null)
        {
            // Returns at once; the task runs on the thread pool and its errors never reach the
            // caller.
            Task.Run(async () =>
            {
                try
                {
                    task.StartIfCreated();
                    await task;
                }
                catch (TaskCanceledException) {}
                catch (OperationCanceledException) {}
                catch (Exception e)
                {
                    if (handler != null)
                    {
                        handler.HandleError(e);
                    }
                    else
                    {
                        HelperLog.LogWithConsole($"TaskExtension error: {e}");
                    }
                }
            });
        }
        
        /// <summary>
        /// RunTaskFFSA (RT_FFSA) - run task in Task.Run with handling error inside.
        /// fireAndForget - without awaiting, awaiting is unsafe
        /// </summary>
        /// <param name="task">Task to run. If it has a Created status, task will be started</param>
        /// <param name="onError">handle error callback</param>
        public static void RunTaskFireAndForgetSafe(this Task task, Action<string> onError, string prefix = "")
        {
            Task.Run(async () =>
            {
                try
                {
                    task.StartIfCreated();
                    await task;
                }
                catch (TaskCanceledException) {}
                catch (OperationCanceledException) {}
                catch (Exception e)
                {
                    onError?.Invoke($"{prefix}RT_FFSA error: {e}");
                }
            });
        }
        
        /// <summary>
        /// RunTaskUnsafe - run task in Task.Run without handling error inside.
        /// fireAndForget - without awaiting, awaiting is unsafe
        /// https://stackoverflow.com/questions/6326631/exception-thrown-in-task-is-never-caught-in-main-thread
        /// </summary>
        /// <param name="task">Task to run. If it has a Created status, task will be started</param>
        public static void RunTaskUnsafe(this Task task)
        {
            // The outer Task from Task.Run is dropped, so an exception here goes unobserved and is
            // only visible through the TaskScheduler.UnobservedTaskException event.
            Task.Run(async () =>
            {
                task.StartIfCreated();
                await task;
            });
        }
        
        /// <summary>
        /// Run task in Task.Run without handling error inside
        /// </summary>
        /// <param name="task">Task to run. If it has a Created status, task will be started</param>
        public static async Task RunAsyncTaskUnsafe(this Task task)
        {
            await Task.Run(async () =>
            {
                task.StartIfCreated();
                await task;
            });
        }
        
        /// <summary>
        /// Run task in Task.Run without handling error inside
        /// </summary>
        /// <param name="task">awaiting task. If it has a Created status, task will be started</param>
        public static async Task<T> RunAsyncTaskUnsafe<T>(this Task<T> task)
        {
            return await Task.Run(async () =>
            {
                task.StartIfCreated();
                return await task;
            });
        }
        
        /// <summary>
        /// Run task in Task.Run with handling error inside.
        /// Equal for await task in Task itself
        /// </summary>
        /// <param name="task">Task to run. If it has a Created status, task will be started</param>
        /// <param name="handler">handle error callback</param>
        public static async Task RunAsyncTaskSafe(this Task task, IErrorHandler handler = null)
        {
            // Unlike the fire-and-forget versions, cancellation is caught here as an error and
            // passed to the handler.
            await Task.Run(async () =>
            {
                try
                {
                    task.StartIfCreated();
                    await task;
                }
                catch (Exception e)
                {
                    if (handler != null)
                    {
                        handler.HandleError(e);
                    }
                    else
                    {
                        HelperLog.LogWithConsole($"RunAsyncTaskSafe handler error: {e}");
                    }
                }
            });
        }
        
        /// <summary>
        /// Run task in Task.Run with handling error inside.
        /// Equal for await task in Task itself.
        /// Version with result
        /// </summary>
        /// <param name="task">awaiting task. If it has a Created status, task will be started</param>
        /// <param name="handler">handle error callback</param>
        public static async Task<T> RunAsyncTaskSafe<T>(this Task<T> task, IErrorHandler handler = null)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    task.StartIfCreated();
                    return await task;
                }
                catch (Exception e)
                {
                    if (handler != null)
                    {
                        handler.HandleError(e);
                    }
                    else
                    {
                        HelperLog.LogWithConsole($"RunAsyncTaskSafe<T> handler error: {e}");
                    }
                    // On error the result is default(T), e.g. null for reference types and 0 for
                    // int.
                    return default;
                }
            });
        }
        
        /// <summary>
        /// Run task in Task.Run with handling error inside.
        /// Equal for await task in Task itself
        /// </summary>
        /// <param name="task">Task to run. If it has a Created status, task will be started</param>
        /// <param name="onError">handle error callback</param>
        public static async Task RunAsyncTaskSafe(this Task task, Action<string> onError, string prefix = "")
        {
            await Task.Run(async () =>
            {
                try
                {
                    task.StartIfCreated();
                    await task;
                }
                catch (Exception e)
                {
                    onError?.Invoke($"{prefix} RunAsyncTaskSafe error: {e}");
                }
            });
        }
        
        /// <summary>
        /// Run task in Task.Run with handling error inside.
        /// Equal for await task in Task itself.
        /// Version with result
        /// </summary>
        /// <param name="task">awaiting task. If it has a Created status, task will be started</param>
        /// <param name="onError">handle error callback</param>
        public static async Task<T> RunAsyncTaskSafe<T>(this Task<T> task, Action<string> onError, string prefix = "")
        {
            return await Task.Run(async () =>
            {
                try
                {
                    task.StartIfCreated();
                    return await task;
                }
                catch (Exception e)
                {
                    onError?.Invoke($"{prefix} RunAsyncTaskSafe<T> error: {e}");
                    return default;
                }
            });
        }
    }
}
