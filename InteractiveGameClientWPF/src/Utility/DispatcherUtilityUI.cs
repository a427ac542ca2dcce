/*
 * Helpers that run work on the WPF application's UI dispatcher from any thread. Every overload
 * except the priority one checks CheckAccess first and runs the action inline when already on the
 * UI thread; otherwise it marshals the call through the dispatcher. All of them need
 * Application.Current to be set.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace InteractiveGameClientWPF.Utility
{
    public static class DispatcherUtilityUI
    {
        public static void RunBlockingDispatchedTask(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Invoke blocks the calling thread until the UI thread has run the action, whereas
                // BeginInvoke below queues it and returns at once.
                dispatcher.Invoke(action);
            }
        }

        public static void RunNonBlockingDispatchedTask(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        public static async Task RunAsyncDispatchedTask(Func<Task> action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                await action();
            }
            else
            {
                // InvokeAsync on a Func<Task> yields an operation whose result is the action's own
                // task. The first await gets that task, and the second waits for the async work
                // itself to finish.
                await await dispatcher.InvokeAsync(action);
            }
        }

        public static async Task RunAsyncDispatchedTask(Func<Task> action, DispatcherPriority priority)
        {
            // Unlike the other overloads, this one always queues through the dispatcher at the
            // given priority, even when called on the UI thread.
            await await Application.Current.Dispatcher.InvokeAsync(action, priority);
        }

        public static async Task<T> RunAsyncDispatchedTask<T>(Func<Task<T>> action)
        {
            var dispatcher = Application.Current.Dispatcher;
            return dispatcher.CheckAccess()
                ? await action()
                : await await dispatcher.InvokeAsync(async () =>
                {
                    return await action();
                });
        }

        public static async Task RunAsyncDispatchedTask(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                await dispatcher.InvokeAsync(action);
            }
        }

        public static async Task<T> RunAsyncDispatchedTask<T>(Func<T> action)
        {
            var dispatcher = Application.Current.Dispatcher;
            return dispatcher.CheckAccess()
                ? action()
                : await dispatcher.InvokeAsync(action);
        }
    }
}
