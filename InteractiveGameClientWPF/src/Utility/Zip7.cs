/*
 * Extracts an archive by running the bundled 7za.exe from the third-party tools folder on the
 * thread pool and waiting for it to exit.
 */
using HelperIO;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Utility
{
    public static class Zip7
    {
        private static string Exec7z
        {
            get
            {
                return HelperUpdater.GetAppPath(HelperUpdater.ThirdPartyToolsFolderName, "7zip", "7za.exe");
            }
        }

        public static async Task<bool> Unzip7(string sourceFilePath, string destDirPath)
        {
            var done = false;
            await Task.Run(() =>
            {
                try
                {
                    var processInfo = new ProcessStartInfo();
                    processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processInfo.FileName = Exec7z;
                    // 'x' extracts with full paths, -y answers yes to every prompt (such as
                    // overwrites), and -o sets the output directory with no space before it.
                    processInfo.Arguments = $"x \"{sourceFilePath}\" -y -o\"{destDirPath}\"";
                    var process = Process.Start(processInfo);
                    process.WaitForExit();
                    // True only means the tool was started and exited, because the exit code is
                    // not read; false means that starting or waiting threw.
                    done = true;
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"{nameof(Unzip7)} error: {e}");
                }
            });
            return done;
        }
    }
}
