/*
 * Runs a delegate and turns an exception into callbacks instead of letting it propagate. err
 * receives ex.ToString(), which already contains the stack trace, and errStack receives only the
 * stack trace. Run<T> returns default(T) on an exception or a null delegate. The RunAndLog
 * variants send errors to HelperLog.Log.
 */
using System;
using System.Threading.Tasks;

namespace HelperIO
{
    public static class HelperSafe
    {
        //log isn't mandatory
        public static T Run<T>(Func<T> func, Action<string> err = null, Action<string> errStack = null)
        {
            try
            {
                if (func != null)
                {
                    return func();
                }

            }
            catch (Exception ex)
            {
                if (err != null) { err(ex.ToString()); }
                if (errStack != null) { errStack(ex.StackTrace); }
            }
            return default(T);
        }
        public static T RunAndLog<T>(Func<T> func)
        {
            return Run(func, HelperLog.Log, HelperLog.Log);
        }
        public static void RunAndLog(Action action)
        {
            Run(action, HelperLog.Log);
        }
        /// <summary>
        /// Exceptions are caught inside the task, so awaiting it does not throw.
        /// </summary>
        public async static Task RunAndLogAsync(Action action)
        {
            await Task.Run(() => { Run(action, HelperLog.Log); });
        }
        //log isn't mandatory
        public static void Run(Action action, Action<string> err = null, Action<string> errStack = null)
        {
            try
            {
                if (action != null)
                {
                    action();
                }

            }
            catch (Exception ex)
            {
                if (err != null) { err(ex.ToString()); }
                if (errStack != null) { errStack(ex.StackTrace); }
            }
        }
    }
}
