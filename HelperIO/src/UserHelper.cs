/*
 * Windows helpers for finding the signed-in user's folders, starting processes and opening
 * Explorer. GetActiveUserProfilePath walks the Remote Desktop Services session list, takes the
 * first active session, turns its domain and user name into a SID and reads that account's profile
 * folder from the registry ProfileList key; the _Or methods add fallbacks to the account running
 * this process. In these three methods an empty string signals failure, with the cause logged.
 * Explorer is opened through ShellExecuteEx, with a plain folder open as fallback.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;

namespace HelperIO
{
    public static class UserHelper
    {
        /// <summary>
        /// Field order and types follow the native SHELLEXECUTEINFO layout that ShellExecuteEx
        /// reads, so fields must not be reordered or removed; CharSet.Auto here and on the import
        /// keeps string encoding consistent.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpVerb;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpParameters;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);
        /// <summary>
        /// Only the two information classes queried below; the numbers are the matching
        /// WTS_INFO_CLASS values.
        /// </summary>
        private enum WTSInfoClass
        {
            WTSUserName = 5,
            WTSDomainName = 7
        }

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern IntPtr WTSOpenServer(string pServerName);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern void WTSCloseServer(IntPtr hServer);

        /// <summary>
        /// Mirrors one entry of the array WTSEnumerateSessions returns; entries lie back to back,
        /// so this struct's size is the step between them.
        /// </summary>
        private struct WTS_SESSION_INFO
        {
            public int SessionId;
            public IntPtr pWinStationName;
            public int State;
        }
        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSEnumerateSessions(
            IntPtr hServer,
            int Reserved,
            int Version,
            ref IntPtr ppSessionInfo,
            ref int pCount);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(
            IntPtr hServer,
            int sessionId,
            WTSInfoClass wtsInfoClass,
            out IntPtr ppBuffer,
            out int pBytesReturned);

        /// <summary>
        /// Resolves against the account running this process, which under elevation can differ from
        /// the signed-in user.
        /// </summary>
        private static string GetUserLocalAppDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        [Obsolete("func is deprecated, due to admin rights issue. Use GetActiveUserProfilePath. Path may be different, need to check before using")]
        public static string GetUserLocalAppDataPath(string filePath)
        {
            return Path.Combine(GetUserLocalAppDataPath(), filePath);
        }

        private static string GetUserDocumentsPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        private static string GetUserMyGamesPath()
        {
            return Path.Combine(GetUserDocumentsPath(), @"My Games");
        }

        [Obsolete("func is deprecated, due to admin rights issue. Use GetActiveUserProfilePath. Path may be different, need to check before using")]
        public static string GetUserGamePath(string game)
        {
            return Path.Combine(GetUserMyGamesPath(), game);
        }

        public static void RunAsUser(string path, string args, string workingDirectory)
        {
            // Exceptions from SystemUtility.ExecuteProcessUnElevated reach the caller.
            SystemUtility.ExecuteProcessUnElevated(path, args, workingDirectory);
        }

        public static void RunAsApp(ProcessStartInfo pi)
        {
            // Failures from Process.Start surface as exceptions; RunAsAppNoThrow turns them into a
            // callback message.
            Process.Start(pi);
        }

        public static void RunAsAppNoThrow(ProcessStartInfo pi, Action<string> onError)
        {
            try
            {
                RunAsApp(pi);
            }
            catch (Exception e)
            {
                onError?.Invoke($"RunAsAppNoThrow {e}");
            }
        }

        private static void OpenFolderAndSelectItem(string folderPath, string fileName)
        {
            // With a null or empty name, Explorer opens the folder with nothing selected.
            if (string.IsNullOrEmpty(fileName))
            {
                Process.Start("explorer.exe", "\"" + folderPath + "\"");
                return;
            }
            
            string filePath = Path.Combine(folderPath, fileName);
            // On runtimes that limit path length this can throw PathTooLongException, which
            // SafeOpenFileInExplorer handles.
            filePath = Path.GetFullPath(filePath);
            SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
            // ShellExecuteEx needs cbSize set to the struct's marshalled size before the call.
            info.cbSize = Marshal.SizeOf(info);

            info.lpVerb = "open";
            info.lpFile = "explorer.exe";
            // For C:\a\b.txt this builds /select,"C:\a\b.txt", so Explorer opens C:\a with b.txt
            // highlighted.
            info.lpParameters = "/select," + "\"" + filePath + "\"";
            info.nShow = 1;

            // If the shell call fails, the folder is still opened without a selection.
            if (!ShellExecuteEx(ref info))
            {
                Process.Start("explorer.exe", "\"" + folderPath + "\"");
            }
        }

        public static void SafeOpenFolderInExplorer(string folderPath, string selectFile = null)
        {
            try
            {
                OpenFolderAndSelectItem(folderPath, selectFile);
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"SafeOpenFolderInExplorer error: {e}");
            }
        }

        public static void SafeOpenFileInExplorer(string filePath)
        {
            try
            {
                OpenFolderAndSelectItem(Path.GetDirectoryName(filePath), Path.GetFileName(filePath));
            }
            catch (PathTooLongException)
            {
                //Unexpected case, try safe open...
                HelperLog.LogWithConsole("SafeOpenFolderInExplorer unexpected error PathTooLongException for path: " + filePath);
                var fileName = Path.GetFileName(filePath);
                try
                {
                    // Retry that cuts the name off by length instead of using
                    // Path.GetDirectoryName, keeping the trailing separator: C:\a\b.txt gives
                    // C:\a\ and b.txt. A second failure is only logged.
                    OpenFolderAndSelectItem(filePath.Substring(0, filePath.Length - fileName.Length), fileName);
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"SafeOpenFolderInExplorer error: {e}");
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"SafeOpenFolderInExplorer error: {e}");
            }
        }

        public static string GetActiveUserProfilePath()
        {
            IntPtr server = IntPtr.Zero;
            IntPtr ppSessionInfo = IntPtr.Zero;
            try
            {
                server = WTSOpenServer(null);

                int count = 0;
                // Reserved must be 0 and Version 1 for this call; on failure the Win32 error code
                // is logged and "" returned.
                if (!WTSEnumerateSessions(server, 0, 1, ref ppSessionInfo, ref count))
                {
                    HelperLog.LogWithConsole($"GetActiveUserProfilePath error: {Marshal.GetLastWin32Error()}");
                    return "";
                }

                IntPtr current = ppSessionInfo;
                for (int i = 0; i < count; i++)
                {
                    WTS_SESSION_INFO si = Marshal.PtrToStructure<WTS_SESSION_INFO>(current);
                    // State 0 is WTSActive; sessions in any other state are skipped.
                    if (si.State != 0) // WTSActive
                    {
                        // Advancing only here is enough because every path through an active
                        // session returns, so only the first active session is examined and a
                        // failure on it is not retried with a later one.
                        current += Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                        continue;
                    }

                    if (!WTSQuerySessionInformation(server, si.SessionId, WTSInfoClass.WTSUserName, out IntPtr buffer, out int bytes))
                    {
                        HelperLog.LogWithConsole("GetActiveUserProfilePath warning: WTSQuerySessionInformation WTSUserName false");
                        return "";
                    }
                    // The import uses the default ANSI character set, so the buffer is read as
                    // ANSI; each buffer is freed right after being copied into a managed string.
                    string username = Marshal.PtrToStringAnsi(buffer);
                    WTSFreeMemory(buffer);

                    if (!WTSQuerySessionInformation(server, si.SessionId, WTSInfoClass.WTSDomainName, out buffer, out bytes))
                    {
                        HelperLog.LogWithConsole("GetActiveUserProfilePath warning: WTSQuerySessionInformation WTSDomainName false");
                        return "";
                    }
                    string domain = Marshal.PtrToStringAnsi(buffer);
                    WTSFreeMemory(buffer);

                    var account = new NTAccount(domain + "\\" + username);
                    // Translate throws when the name maps to no SID; the catch below turns that
                    // into "".
                    SecurityIdentifier sid = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));

                    // ProfileList holds one subkey per SID, whose ProfileImagePath value is that
                    // account's profile folder, e.g. C:\Users\player.
                    string profileKeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + sid.Value;
                    using (RegistryKey profileKey = Registry.LocalMachine.OpenSubKey(profileKeyPath))
                    {
                        if (profileKey == null)
                        {
                            HelperLog.LogWithConsole("GetActiveUserProfilePath warning: null OpenSubKey");
                            return "";
                        }
                        
                        // A missing or non-string value becomes null and is reported as empty.
                        string profilePath = profileKey.GetValue("ProfileImagePath") as string;
                        if (string.IsNullOrEmpty(profilePath))
                        {
                            HelperLog.LogWithConsole("GetActiveUserProfilePath warning: found empty profilePath");
                            return "";
                        }
                        return profilePath;
                    }
                }

                HelperLog.LogWithConsole("GetActiveUserProfilePath warning: not found active session");
                return "";
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"GetActiveUserProfilePath error: {ex}");
                return "";
            }
            finally
            {
                // Runs after every return above, so the session array is freed only once the loop
                // is done reading it.
                if (ppSessionInfo != IntPtr.Zero)
                {
                    WTSFreeMemory(ppSessionInfo);
                }
                if (server != IntPtr.Zero)
                {
                    WTSCloseServer(server);
                }
            }
        }

        public static string GetActiveUserProfilePath_OrCurrentUserSpecial()
        {
            var res = GetActiveUserProfilePath();
            // GetActiveUserProfilePath returns either "" or a non-empty path, so this check
            // catches every failure.
            if (res == "")
            {
                try
                {
                    HelperLog.LogWithConsole("GetActiveUserProfilePath_OrCurrentUserSpecial warning: not found active user path, use current user profile");
                    // Falls back to the account running this process; GetFolderPath can still give
                    // "" here.
                    return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) ?? "";
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"GetActiveUserProfilePath_OrCurrentUserSpecial error: {e}");
                    return "";
                }

            }
            return res;
        }

        public static string GetActiveUserTempPath_OrCurrentUser()
        {
            var res = GetActiveUserProfilePath_OrCurrentUserSpecial();
            if (res != "")
            {
                // For C:\Users\player this gives C:\Users\player\AppData\Local\Temp, passed to
                // HelperUpdater.CreateDirectory before it is returned.
                var path = Path.Combine(res, @"AppData\Local\Temp");
                HelperUpdater.CreateDirectory(path);
                return path;
            }
            try
            {
                HelperLog.LogWithConsole("GetActiveUserTempPath_OrCurrentUser warning: not found active user path, use current user temp");
                return Path.GetTempPath() ?? "";
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GetActiveUserTempPath_OrCurrentUser error: {e}");
                return "";
            }
        }
        
        public static bool SafeStartProcess(string path, bool isElevated, string args = "")
        {
            try
            {
                // GetDirectoryName gives null for a root path such as C:\, and the working
                // directory then becomes "".
                var workingDir = Path.GetDirectoryName(path) ?? "";
                if (isElevated)
                {
                    // With UseShellExecute false the child is created directly from this process
                    // and keeps its rights, so it stays elevated when this process is.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = path,
                        WorkingDirectory = workingDir,
                        Arguments = args,
                        UseShellExecute = false,
                    });
                }
                else
                {
                    UserHelper.RunAsUser(path, args, workingDir);
                }
                // True only means starting raised no exception; the child is not waited for.
                return true;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"StartProcess {path} error: {e}");
                return false;
            }
        }
    }
}
