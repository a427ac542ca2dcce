using System.Diagnostics;

namespace HelperIO
{
    /// <summary>
    /// Starts processes for UserHelper.RunAsUser: the child gets this process's own token, so it
    /// runs without an elevation request of its own.
    /// </summary>
    public static class SystemUtility
    {
        public static void ExecuteProcessUnElevated(string path, string args, string workingDirectory)
        {
            ProcessStartInfo pi = new ProcessStartInfo(path, args ?? string.Empty)
            {
                UseShellExecute = false,
                WorkingDirectory = workingDirectory ?? string.Empty
            };
            Process.Start(pi);
        }
    }
}
