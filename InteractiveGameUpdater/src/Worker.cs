/*
 * Waits for the main application process with a given id to end before files are replaced. If it
 * has not ended, it escalates from waiting, to asking the process to close its main window, to
 * killing it. The log callback and debug flag come from the caller, and the debug flag only
 * controls whether a missing process is logged.
 */
using System;
using System.Diagnostics;

namespace InteractiveGameUpdater
{
    class Worker
    {
        readonly System.Action<string> log;
        readonly bool isDebug;

        public Worker(System.Action<string> log, bool isDebug)
        {
            this.log = log;
            this.isDebug = isDebug;
        }

        /// <summary>
        /// Returns at once if no process has the id. Otherwise it waits 10 seconds, requests a
        /// window close and waits 10 more, then kills the process and waits up to 2 seconds, so the
        /// whole sequence lasts at most about 22 seconds. Errors are logged, not thrown.
        /// </summary>
        void WaitProcessExit(int id)
        {
            Process process = null;
            try
            {
                process = System.Diagnostics.Process.GetProcessById(id);
            }
            catch (Exception ex)
            {
                if (isDebug)
                log?.Invoke($"process with id {id} not exists: {ex}");
            }

            if (process == null)
                return;
            try
            {
                if (!process.WaitForExit(10000))
                {
                    log?.Invoke($"try to close process with id {id}");
                    try
                    {
                        process.CloseMainWindow();
                    }
                    catch
                    {
                    }
                }

                if (!process.WaitForExit(10000))
                {
                    log?.Invoke($"try to immediately stop process with id {id}");
                    process.Kill();
                }
                process.WaitForExit(2000);
            }
            catch (Exception ex)
            {
                log?.Invoke($"Wait process {id} exit error: {ex}");
                Program.DebugWait();
            }
        }

        /// <summary>
        /// An id of 0 skips waiting entirely. The result is true in every case, including after a
        /// kill or a logged wait error.
        /// </summary>
        public bool IsProcessClosed(int id)
        {
            if (id != 0)
                WaitProcessExit(id);
            return true;
        }
    }
}
