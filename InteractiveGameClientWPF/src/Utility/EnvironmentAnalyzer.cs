/*
 * Checks whether the running application was extracted to a usable location. IsAppCorrectlyUnziped
 * requires that the base folder is not a disk root, that the expected folders and files exist, and
 * that no path segment looks like a WinRAR temporary folder. IsPathMayBeInvalid separately flags
 * Windows special folders and the TMP/TEMP folders. The private helpers each test one condition
 * and are combined with short-circuit logic.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;

namespace InteractiveGameClientWPF.Utility
{
    public static class EnvironmentAnalyzer
    {
        private static bool FoldersExist(IEnumerable<string> folders)
        {
            // Relative paths are resolved against the process's current directory, not the
            // application base folder; an empty list counts as all present.
            return folders.All(Directory.Exists);
        }
        private static bool FilesExist(IEnumerable<string> files)
        {
            return files.All(File.Exists);
        }
        /// <summary>
        /// BaseDirectory ends with a separator, so the parent computed here is the folder itself.
        /// For C:\ GetDirectoryName gives null and the result is true, while for D:\Games\ it gives
        /// D:\Games, whose name Games makes the result false.
        /// </summary>
        private static bool IsFolderDiskRoot(string folder)
        {
            string parent = Path.GetDirectoryName(folder);
            return string.IsNullOrWhiteSpace(Path.GetFileName(parent));
        }
        /// <summary>
        /// Looks up TMP and TEMP in the environment of the process start info and matches them as
        /// case-insensitive prefixes; variables that are missing or blank never match.
        /// </summary>
        private static bool IsPathIncludesTempFolder(string path)
        {
            var procInfo = Process.GetCurrentProcess().StartInfo;
            bool IsStartWith(string key)
            {
                if (procInfo.Environment.ContainsKey(key))
                {
                    string test = procInfo.Environment[key];
                    if (!string.IsNullOrWhiteSpace(test) && path.StartsWith(test, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
            return IsStartWith("TMP") || IsStartWith("TEMP");
        }
        private static bool IsWinRarTempFolderName(string path)
        {
            // Splitting on the separator means a segment such as Rar$EXa123 anywhere in the path
            // counts, not only the last one.
            string[] folders = path.Split(Path.DirectorySeparatorChar);
            if (folders.Length <= 1)
            {
                return false;
            }
            // если архив распакован на одной из логических низших папок, то это путь расположен во временной папке
            return folders.Any(s => s.StartsWith("rar$", StringComparison.InvariantCultureIgnoreCase));
        }
        /// <summary>
        /// Each special folder is resolved to its path for the current user and machine and
        /// compared as a case-insensitive prefix of the given folder.
        /// </summary>
        private static bool IsPartOfInvalidFolders(string folderPath)
        {
            return new Environment.SpecialFolder[]
            {
                Environment.SpecialFolder.Windows, Environment.SpecialFolder.MyMusic,
                Environment.SpecialFolder.MyPictures, Environment.SpecialFolder.MyVideos,
                Environment.SpecialFolder.CommonProgramFiles, Environment.SpecialFolder.CommonProgramFilesX86,
                Environment.SpecialFolder.CommonPrograms, Environment.SpecialFolder.CommonStartMenu,
                Environment.SpecialFolder.CommonStartup, Environment.SpecialFolder.CommonTemplates,
                Environment.SpecialFolder.CommonVideos, Environment.SpecialFolder.System,
                Environment.SpecialFolder.SystemX86, Environment.SpecialFolder.PrinterShortcuts,
                Environment.SpecialFolder.NetworkShortcuts, Environment.SpecialFolder.InternetCache,
                Environment.SpecialFolder.Cookies, Environment.SpecialFolder.CommonDesktopDirectory,
                Environment.SpecialFolder.Desktop, Environment.SpecialFolder.DesktopDirectory, 
                Environment.SpecialFolder.Favorites
            }.Select(Environment.GetFolderPath).Any((sysFolder) => folderPath.StartsWith(sysFolder, StringComparison.InvariantCultureIgnoreCase));
        }
        /// <summary>
        /// Root files are checked by bare name, while bin and data files get their folder prepared
        /// as a relative prefix, for example bin\NAudio.dll. The checks are ordered so the
        /// path-only tests run before any disk access.
        /// </summary>
        public static bool IsAppCorrectlyUnziped()
        {
            string binFolder = "bin";
            string dataFolder = "data";
            var binFolders = new List<string>() { binFolder, dataFolder };
            var rootFiles = new List<string>() { "ChaosTricks.exe.config" };
            var binFiles = new List<string>() { "EventsIO.dll", "HelperIO.dll", "InteractiveGameUpdater.exe", 
                "InteractiveGameUpdater.exe.config", "MacrosUtility.dll", "Microsoft.Win32.Registry.dll", 
                "Microsoft.WindowsAPICodePack.dll", "Microsoft.WindowsAPICodePack.Shell.dll", 
                "Microsoft.Xaml.Behaviors.dll", "NAudio.dll", "Newtonsoft.Json.dll", "ProcessUtility.dll", 
                "StreamerConfigUtility.dll", "System.Security.AccessControl.dll", "System.Security.Principal.Windows.dll"
            };
            var dataFiles = new List<string>();
            dataFiles.Add("lang.json");
            var binFilesWithPrefix = binFiles.Select((f) => Path.Combine(binFolder, f));
            var dataFilesWithPrefix = dataFiles.Select((f) => Path.Combine(dataFolder, f));
            string currentFolder = AppDomain.CurrentDomain.BaseDirectory;
            return !string.IsNullOrEmpty(currentFolder) &&
                !IsFolderDiskRoot(currentFolder) &&
                FoldersExist(binFolders) && FilesExist(rootFiles) && FilesExist(binFilesWithPrefix) &&
                FilesExist(dataFilesWithPrefix) && !IsWinRarTempFolderName(currentFolder);
        }
        /// <summary>
        /// True if the base folder lies under one of the listed system or user folders or under a
        /// temp folder.
        /// </summary>
        public static bool IsPathMayBeInvalid()
        {
            string currentFolder = AppDomain.CurrentDomain.BaseDirectory;
            return IsPartOfInvalidFolders(currentFolder) || IsPathIncludesTempFolder(currentFolder);
        }
    }
}
