/*
 * Records, in static fields shared across the app, the process name and window title of the
 * foreground window at the moment CaptureActiveWindow runs. Later calls check whether a window of
 * that process is active. Before any capture, or after a capture that found no active process,
 * both fields are null.
 */
using HelperIO;

using ProcServ = ProcessUtility.ProcessService;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.Game.UnityGameChallenger
{
    public static class CaptureWindowUtility
    {
        private static string capturedCaption;
        private static string capturedProcName;

        public static string GetCapturedCaption()
        {
            return capturedCaption;
        }

        public static void CaptureActiveWindow()
        {
            var activeProc = ProcServ.GetActiveWindowProc();
            if (activeProc != null)
            {
                capturedProcName = activeProc.ProcessName;
                capturedCaption = activeProc.MainWindowTitle;
            }
            else
            {
                // Both fields are cleared together, so a failed capture drops any earlier one.
                capturedProcName = null;
                capturedCaption = null;
            }
        }

        public static bool IsCapturedWindowActive()
        {
            return ProcServ.IsAnyWindowActive(capturedProcName, HelperLog.LogConsole);
        }

        public static bool IsAnyWindowWasCaptured()
        {
            // An empty process name counts the same as no capture.
            return string.IsNullOrEmpty(capturedProcName) == false;
        }
    }
}
