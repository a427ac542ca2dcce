/*
 * Records which process owned the foreground window at a chosen moment, then later checks whether
 * that process has an active window again. The captured name and caption are static state shared
 * by all callers, so CaptureActiveWindow must run first; before that, the check is given a null
 * process name.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;

namespace InteractiveGameClientWPF.Feature.Page.Settings.Game.UnityGameChallenger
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
            var proc = ProcessUtility.ProcessService.GetActiveWindowProc();
            if (proc != null)
            {
                capturedProcName = proc.ProcessName;
                capturedCaption = proc.MainWindowTitle;
            }
            else
            {
                // Clearing both fields when there is no foreground process makes
                // IsAnyWindowWasCaptured return false, so an older capture is not kept.
                capturedProcName = null;
                capturedCaption = null;
            }
        }

        public static bool IsCapturedWindowActive()
        {
            // Only the process name is passed to this check; the captured caption plays no part in
            // it.
            return ProcessUtility.ProcessService.IsAnyWindowActive(capturedProcName, HelperLog.LogConsole);
        }

        public static bool IsAnyWindowWasCaptured()
        {
            return !string.IsNullOrEmpty(capturedProcName);
        }
    }
}
