// Stand-in for the maker's ProcessUtility library (not served): the process calls the client makes,
// written from its callers on System.Diagnostics.Process.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace ProcessUtility
{
    public static class ProcessService
    {
        public static string GetCurrentProcessName(Action<string> log)
        {
            using (var proc = Process.GetCurrentProcess())
            {
                return proc.ProcessName;
            }
        }

        public static bool IsAnotherProcessExists(string name, Action<string> log)
        {
            int ownId = Process.GetCurrentProcess().Id;
            return Process.GetProcessesByName(name).Any(p => p.Id != ownId);
        }

        public static async Task SafeCloseProcess(Process process, int timeoutMs, Action<string> log)
        {
            try
            {
                if (process == null || process.HasExited)
                    return;
                process.CloseMainWindow();
                await Task.Run(() => process.WaitForExit(timeoutMs));
                if (!process.HasExited)
                    SafeKillProcess(process, log);
            }
            catch (Exception ex)
            {
                log?.Invoke($"SafeCloseProcess error: {ex.Message}");
            }
        }

        public static void SafeKillProcess(Process process, Action<string> log)
        {
            try
            {
                if (process != null && !process.HasExited)
                    process.Kill();
            }
            catch (Exception ex)
            {
                log?.Invoke($"SafeKillProcess error: {ex.Message}");
            }
        }

        public static async Task CloseProcessesAsync(string procName, Action<string> log)
        {
            foreach (var process in Process.GetProcessesByName(procName))
            {
                await SafeCloseProcess(process, 2000, log);
            }
        }

        /// <summary>Polls for a process of that name until it runs or the timeout passes; null then.</summary>
        public static async Task<Process> WaitRunProcess(string procName, int timeoutMs, Action<string> log)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds <= timeoutMs)
            {
                var process = Process.GetProcessesByName(procName).FirstOrDefault();
                if (process != null)
                    return process;
                await Task.Delay(100);
            }
            log?.Invoke($"WaitRunProcess: {procName} not found in {timeoutMs} ms");
            return null;
        }

        public static Process GetActiveWindowProc()
        {
            try
            {
                IntPtr handle = Win32.GetForegroundWindow();
                if (handle == IntPtr.Zero)
                    return null;
                Win32.GetWindowThreadProcessId(handle, out int pid);
                return Process.GetProcessById(pid);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsAnyWindowActive(string procName, Action<string> log)
        {
            if (string.IsNullOrEmpty(procName))
                return false;
            var process = GetActiveWindowProc();
            return process != null && string.Equals(process.ProcessName, procName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
