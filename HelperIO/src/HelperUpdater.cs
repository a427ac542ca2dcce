/*
 * Holds the constants and static helpers used by the update and launch code. It supplies fixed
 * switch strings and folder and file names, and resolves paths against the application base
 * directory. It also does file-system work (create, delete, copy and walk folders, and temporary
 * folders), stream and file reads and writes, and HTTP downloads into memory. Most helpers catch
 * their own exceptions and report them through optional log or err delegates instead of throwing.
 * A folder copy runs from CopyDir through CopyDirUnsafe and GetFilesIterTop, then
 * CreateDirsForFile and CreateDirectory, then FileCopy and UnsafeFileCopy, and each file or folder
 * touched goes through PrepareFileOrFolderAccess.
 */
using HelperIO.Progress;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace HelperIO
{
    public static class HelperUpdater
    {
        /// <summary>
        /// Captured once when the type initializes, so every path built by GetAppPath and
        /// AppRootFolder is based on the same base directory.
        /// </summary>
        private static readonly string rootFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The Key properties return dash-prefixed switch strings as constants, so every caller
        /// that builds or parses arguments uses the same spelling.
        /// </summary>
        public static string KeyTempPathProg
        {
            get { return "-prog"; }
        }
        public static string KeyTempPathMods
        {
            get { return "-mods"; }
        }
        public static string KeyNeedRestart
        {
            get { return "-restart"; }
        }
        public static string KeyProcInfo
        {
            get { return "-proc"; }
        }
        public static string KeyAppArgs
        {
            get { return "-app_args"; }
        }
        public static string KeyLogInfo
        {
            get { return "-log"; }
        }
        public static string KeyDebug
        {
            get { return "-debug"; }
        }
        public static string KeyAssemblyFolder
        {
            get { return "-assembly_folder"; }
        }

        /// <summary>
        /// A single question mark returned as a constant; the code shown here does not use it.
        /// </summary>
        public static string ArgsSeparator
        {
            get { return "?"; }
        }
        public static string NameModFolder
        {
            get { return "mods"; }
        }
        public static string NameModPacksFolder
        {
            get { return "modpacks"; }
        }
        public static string NameInternalModFolder
        {
            get { return "internal_mods"; }
        }
        public static string NameInternalUnityPluginsFolder
        {
            get { return "unity_plugins"; }
        }
        public static string EventsConfigFolderName
        {
            get { return "events_config"; }
        }
        public static string ThirdPartyToolsFolderName
        {
            get { return "external_tools"; }
        }
        public static string ThirdPartyModToolsFolderName
        {
            get { return "external_mod_tools"; }
        }
        /// <summary>
        /// Relative path, for example data joined with internal_mods; pass it through GetAppPath to
        /// anchor it at the application root.
        /// </summary>
        public static string InternalModFolderPath
        {
            get { return Path.Combine(NameDataFolder, NameInternalModFolder); }
        }
        public static string NameSettingsFolder
        {
            get { return "settings"; }
        }
        public static string NameCacheFolder
        {
            get { return "cache"; }
        }
        public static string NameModParametersFolder
        {
            get { return "mod_parameters"; }
        }
        public static string NameBinFolder
        {
            get { return "bin"; }
        }
        public static string NameDataFolder
        {
            get { return "data"; }
        }
        public static string NameModDataFolder
        {
            get { return "mod_data"; }
        }
        public static string OldClientFileName
        {
            get { return "BitsForTricks.exe"; }
        }
        public static string ClientFileName
        {
            get { return "ChaosTricks.exe"; }
        }
        public static string UpdaterFileName
        {
            get { return "InteractiveGameUpdater.exe"; }
        }
        public static string LibFileName
        {
            get { return "HelperIO.dll"; }
        }

        /// <summary>
        /// Each entry pairs a path relative to the external tools folder with a key string.
        /// GetThirdPartyToolInfoByMD5Key searches this array by that key. The getter is initialized
        /// once and always returns the same array instance.
        /// </summary>
        public static ThirdPartyToolsUpdateInfo[] ThirdPartyToolInfoList { get; } = new ThirdPartyToolsUpdateInfo[] {
            new ThirdPartyToolsUpdateInfo(Path.Combine(ThirdPartyToolsFolderName, "ChaosTricksAlerts", "version.builddata"), "ChaosTricksAlerts"),
            new ThirdPartyToolsUpdateInfo(Path.Combine(ThirdPartyToolsFolderName, "7zip", "7za.exe"), "7zip")
        };

        public static string AppRootFolder
        {
            get { return rootFolder; }
        }

        /// <summary>
        /// Joins the parts, then joins the result onto the base directory; for example ("data",
        /// "mods") gives base\data\mods. As with Path.Combine, a rooted part replaces everything
        /// before it. A null array returns the root unchanged.
        /// </summary>
        public static string GetAppPath(params string[] args)
        {
            if (args != null)
            {
                return Path.Combine(rootFolder, Path.Combine(args));
            }
            else
            {
                return rootFolder;
            }
        }

        /// <summary>
        /// Linear search with ordinal string equality. It returns the first match, or null when no
        /// entry has that key, so callers must check for null.
        /// </summary>
        public static ThirdPartyToolsUpdateInfo GetThirdPartyToolInfoByMD5Key(string key)
        {
            foreach (var item in ThirdPartyToolInfoList)
            {
                if (item.KeyForMD5 == key)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Wraps CopyDirUnsafe so that any exception escaping it, such as a missing source folder,
        /// is passed to err and not rethrown. A copy that fails partway leaves the files already
        /// copied in place.
        /// </summary>
        public static void CopyDir(String source,
                                   String dest,
                                   Func<string, bool> isIgnoreFile = null,
                                   Func<string, bool> isIgnoreDir = null,
                                   Action<string> log = null,
                                   Action<string> err = null,
                                   Action<string, string> processReplace = null)
        {
            try
            {
                CopyDirUnsafe(source, dest, isIgnoreFile, isIgnoreDir, log, err, processReplace);
            }
            catch (Exception x)
            {
                if (err != null)
                {
                    err("CopyDir error: " + x);
                }
            }
        }

        /// <summary>
        /// Copies only the top-level files of source into dest. It creates no folders, so dest must
        /// already exist or each FileCopy reports an error. Unlike CopyDirUnsafe, it does not give
        /// source a trailing separator first.
        /// </summary>
        public static void CopyDirFiles(String source,
                                        String dest,
                                        Func<string, bool> isIgnoreFile = null,
                                        Action<string> log = null,
                                        Action<string> err = null,
                                        Action<string, string> processReplace = null)
        {
            try
            {
                foreach (var filePath in GetFilesIterTop(source, isIgnoreFile, log, err))
                {
                    // String.Replace swaps every occurrence of source in the path, not just the
                    // leading one.
                    var newDest = filePath.Replace(source, dest);

                    // processReplace runs before the copy. Its exceptions go to log, not err, and
                    // the copy still happens afterwards.
                    try
                    {
                        if (processReplace != null)
                        {
                            processReplace(filePath, newDest);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (log != null)
                        {
                            log("CopyDirFiles error: " + ex);
                        }

                        if (log != null)
                        {
                            log("CopyDirFiles info: curPath = " + filePath + ", newDest = " + newDest);
                        }
                    }

                    if (log != null)
                    {
                        log("CopyDirFiles info: copy file from " + filePath + " to " + newDest);
                    }

                    // FileCopy catches its own errors, so one failed file does not stop the loop.
                    FileCopy(filePath, newDest, err);
                }
            }
            catch (Exception x)
            {
                if (err != null)
                {
                    err("CopyDirFiles error: " + x);
                }
            }
        }

        /// <summary>
        /// Adds a trailing separator only when one is missing, for example C:\a becomes C:\a\ and
        /// C:\a\ stays as it is. An empty string throws IndexOutOfRangeException and a null throws
        /// NullReferenceException.
        /// </summary>
        public static string FixDirectoryPath(string folderPath)
        {
            var sepChar = Path.DirectorySeparatorChar;
            if (folderPath[folderPath.Length - 1] != sepChar)
            {
                folderPath += sepChar.ToString();
            }
            return folderPath;
        }
        
        /// <summary>
        /// Runs the two AccessControlHelper calls in order on the same path with the same error
        /// log. The copy, create and delete helpers call it before they touch a path.
        /// </summary>
        public static void PrepareFileOrFolderAccess(string path, Action<string> errLog = null)
        {
            AccessControlHelper.SetFileOrFolderAttributeNormal(path, errLog);
            AccessControlHelper.SetFileOrFolderFullAccess(path, errLog);
        }

        /// <summary>
        /// Returns true only when this call created the folder. It returns false both when the
        /// folder already existed and when an exception was reported to errLog, so false does not
        /// mean failure. Existing folders still get PrepareFileOrFolderAccess.
        /// </summary>
        public static bool CreateDirectory(string folderPath, Action<string> errLog = null)
        {
            try
            {
                if (Directory.Exists(folderPath))
                {
                    PrepareFileOrFolderAccess(folderPath, errLog);
                    return false;
                }
                else
                {
                    Directory.CreateDirectory(folderPath);
                    PrepareFileOrFolderAccess(folderPath, errLog);
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (errLog != null)
                {
                    errLog($"CreateDirectory {folderPath}, unexpected error: {ex}");
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing when the file is missing. Access is prepared before File.Delete, and any
        /// exception goes to errLog instead of being thrown.
        /// </summary>
        public static void DeleteFile(string path, Action<string> errLog = null)
        {
            try
            {
                if (File.Exists(path))
                {
                    PrepareFileOrFolderAccess(path, errLog);
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                if (errLog != null)
                {
                    errLog($"can't delete file at {path}, error: {ex}");
                }
            }
        }

        /// <summary>
        /// Prepares access on whichever of source and dest exist, then overwrites dest. Exceptions
        /// from File.Copy, such as a missing source or a missing destination folder, reach the
        /// caller.
        /// </summary>
        public static void UnsafeFileCopy(String source, String dest, Action<string> errLog = null)
        {
            if (File.Exists(source))
            {
                PrepareFileOrFolderAccess(source, errLog);
            }
            if (File.Exists(dest))
            {
                PrepareFileOrFolderAccess(dest, errLog);
            }
            File.Copy(source, dest, true);
        }

        public static void FileCopy(String source, String dest, Action<string> errLog = null)
        {
            try
            {
                UnsafeFileCopy(source, dest, errLog);
                // Access is prepared again after the copy, because dest may be a new file that did
                // not exist when UnsafeFileCopy checked.
                PrepareFileOrFolderAccess(dest, errLog);
            }
            catch (Exception ex)
            {
                if (errLog != null)
                {
                    errLog($"FileCopy unexpected error: {ex}");
                }
            }
        }

        /// <summary>
        /// Builds the parent folder chain of filePath through CreateDirectory. It returns true only
        /// when the folder was created now, and false when it already existed or an error was
        /// reported.
        /// </summary>
        public static bool CreateDirsForFile(string filePath, Action<string> log = null, Action<string> errLog = null)
        {
            try
            {
                FileInfo info = new FileInfo(filePath);
                if (CreateDirectory(info.Directory.FullName, errLog))
                {
                    if (log != null)
                    {
                        log("CreateDirsForFile: directories for " + filePath + " were created");
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (errLog != null)
                {
                    errLog($"CreateDirsForFile unexpected error: {ex}");
                }
            }
            return false;
        }

        /// <summary>
        /// Copies source into dest recursively, throwing when source cannot be listed. Both roots
        /// get a trailing separator first, so every path found under source starts with the
        /// normalized string that Replace swaps for dest.
        /// </summary>
        public static void CopyDirUnsafe(String source, 
                                         String dest,
                                         Func<string, bool> isIgnoreFile = null,
                                         Func<string, bool> isIgnoreDir = null,
                                         Action<string> log = null,
                                         Action<string> err = null,
                                         Action<string, string> processReplace = null)
        {
            // Local function that copies the top-level files of one folder. It creates each file's
            // parent folders first, then calls processReplace, whose errors only reach log, then
            // calls FileCopy.
            void processFolder(string dirPath)
            {
                foreach (var filePath in GetFilesIterTop(dirPath, isIgnoreFile, log, err))
                {
                    var newDest = filePath.Replace(source, dest);
                    CreateDirsForFile(newDest, log, err);
                    try
                    {
                        if (processReplace != null)
                        {
                            processReplace(filePath, newDest);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (log != null)
                        {
                            log("processReplace error: " + ex);
                        }

                        if (log != null)
                        {
                            log("info: curPath = " + filePath + ", newDest = " + newDest);
                        }
                    }
                    if (log != null)
                    {
                        log("copy file from " + filePath + " to " + newDest);
                    }
                    FileCopy(filePath, newDest, err);
                }
            }

            source = FixDirectoryPath(source);
            dest = FixDirectoryPath(dest);

            if (log != null)
            {
                log("source: " + source + ", dest: " + dest);
            }

            // Files directly in source are copied before any subfolder is visited.
            processFolder(source);

            // A folder is skipped when its own name or any parent name below source is ignored,
            // so the whole subtree is pruned, as GetFilteredDirectories also does.
            foreach (var dirPath in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
            {
                // Example: with source C:\src\ and dirPath C:\src\a\obj\b, the substring a\obj\b
                // splits into a, obj and b. If isIgnoreDir accepts obj, the folder is skipped, and
                // so is every folder below it that contains obj.
                var folderName = new DirectoryInfo(dirPath).Name;

                if (isIgnoreDir != null && (isIgnoreDir(folderName) ||
                    Array.Exists(dirPath.Substring(source.Length).Split(Path.DirectorySeparatorChar), s => isIgnoreDir(s))))
                {
                    continue;
                }

                var newDest = dirPath.Replace(source, dest);

                if (log != null)
                {
                    log("create dir: " + newDest);
                }

                // Called without an error log, so a failure here is silent. processFolder still
                // tries each file, and CreateDirsForFile retries the folder.
                CreateDirectory(newDest);

                processFolder(dirPath);
            }
        }

        /// <summary>
        /// Files are listed eagerly inside the try, so a listing failure goes to err and ends the
        /// sequence empty. Filtering and logging happen lazily, as the caller enumerates.
        /// isIgnoreFile receives the full path, unlike isIgnoreDir, which receives folder names.
        /// </summary>
        public static IEnumerable<string> GetFilesIterTop(string folderDir,
                                                          Func<string, bool> isIgnoreFile = null,
                                                          Action<string> log = null,
                                                          Action<string> err = null)
        {
            string[] files = null;
            try
            {
                files = Directory.GetFiles(folderDir, "*.*", SearchOption.TopDirectoryOnly);
            }
            catch (Exception ex)
            {
                if (err != null)
                {
                    err(ex.ToString());
                }
                yield break;
            }
            if (files == null || files.Length <= 0)
            {
                yield break;
            }

            foreach (var path in files)
            {
                if (isIgnoreFile == null || !isIgnoreFile(path))
                {
                    if (log != null)
                    {
                        log("GetFilesIterTop path " + path);
                    }
                    yield return path;
                }
            }
        }

        /// <summary>
        /// Walks subfolders depth first with a stack and returns them in no sorted order. The root
        /// itself is not included. A folder rejected by isIgnoreDir, or whose name cannot be read,
        /// is dropped together with its whole subtree, because its children are never pushed.
        /// Listing the root happens outside any try, so that failure reaches the caller.
        /// </summary>
        public static List<string> GetFilteredDirectories(string root, Func<string, bool> isIgnoreDir, Action<string> err = null)
        {
            Stack<string> directoryStack = new Stack<string>(Directory.GetDirectories(root, "*", SearchOption.TopDirectoryOnly));
            var allowDirs = new List<string>();
            while (directoryStack.Count > 0)
            {
                var isAllow = true;
                var curDir = directoryStack.Pop();
                if (isIgnoreDir != null)
                {
                    try
                    {
                        if (isIgnoreDir(new DirectoryInfo(curDir).Name))
                        {
                            isAllow = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        isAllow = false;
                        if (err != null)
                        {
                            err($"GetFilteredDirectories can't get dir name {ex}");
                        }
                    }
                }

                if (isAllow)
                {
                    allowDirs.Add(curDir);

                    try
                    {
                        foreach (var dir in Directory.GetDirectories(curDir, "*", SearchOption.TopDirectoryOnly))
                        {
                            // A child that cannot be listed is reported to err, but the folder
                            // itself stays in the result.
                            directoryStack.Push(dir);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (err != null)
                        {
                            err($"GetFilteredDirectories {ex}");
                        }
                    }
                }
            }
            return allowDirs;
        }

        /// <summary>
        /// Yields the root's own files first, then the top-level files of each folder returned by
        /// GetFilteredDirectories. Nothing runs until enumeration starts, and errors go to err
        /// instead of stopping the caller.
        /// </summary>
        public static IEnumerable<string> GetFilesIterAll(string root,
                                                          Func<string, bool> isIgnoreFile = null,
                                                          Func<string, bool> isIgnoreDir = null,
                                                          Action<string> log = null,
                                                          Action<string> err = null)
        {
            foreach (var file in GetFilesIterTop(root, isIgnoreFile, log, err))
            {
                yield return file;
            }

            List<string> directories = null;

            // The folder list is fully built before any of its files are yielded. A failure while
            // listing the root leaves directories null, so only the root's files are produced.
            try
            {
                directories = GetFilteredDirectories(root, isIgnoreDir, err);
            }
            catch (Exception ex)
            {
                if (err != null)
                {
                    err($"GetFilesIterAll {ex}");
                }
            }

            if (directories != null)
            {
                if (directories.Count <= 0)
                {
                    yield break;
                }

                foreach (var dir in directories)
                {
                    if (log != null)
                    {
                        log("GetFilesIterAll folder " + dir);
                    }

                    foreach (var file in GetFilesIterTop(dir, isIgnoreFile, log, err))
                    {
                        yield return file;
                    }
                }
            }
        }

        /// <summary>
        /// Tries a random BFT_ name under the system temp path and recurses with count + 1 when
        /// that folder already exists. After count passes 10, giving 11 attempts from count 0, it
        /// reports to err and returns null. The whole body runs inside HelperSafe.Run with err.
        /// </summary>
        public static string GetTempDirectory(Action<string> err = null, int count = 0)
        {
            return HelperSafe.Run(() => {
                if (count > 10)
                {
                    if (err != null)
                    {
                        err("can't get valid folder name");
                    }

                    return null;
                }

                var folderName = "BFT_" + Path.GetRandomFileName();
                var tempFolderPath = Path.Combine(Path.GetTempPath(), folderName);
                if (Directory.Exists(tempFolderPath))
                {
                    return GetTempDirectory(err, count + 1);
                }
                else
                {
                    // The CreateDirectory result is not checked, so the path is returned even if
                    // creation failed.
                    CreateDirectory(tempFolderPath);
                    return tempFolderPath;
                }
            }, err);
        }

        /// <summary>
        /// Uses a fixed folder name, so every call and every process shares the same temp folder.
        /// Any existing content is kept.
        /// </summary>
        public static string GetOrCreateFixedTempDirectory(Action<string> err = null)
        {
            return HelperSafe.Run(() => {
                var folderName = "BFT_glev3dyb2fyi51rgt";
                var tempFolderPath = Path.Combine(Path.GetTempPath(), folderName);
                CreateDirectory(tempFolderPath);
                return tempFolderPath;
            }, err);
        }

        public static string GetOrCreateFixedTempModDirectory(Action<string> err = null)
        {
            return HelperSafe.Run(() => {
                var folderName = "BFT_jku63jldfg8b951r53gt";
                var tempFolderPath = Path.Combine(Path.GetTempPath(), folderName);
                CreateDirectory(tempFolderPath);
                return tempFolderPath;
            }, err);
        }

        /// <summary>
        /// The base folder is resolved first, then gameName is joined to it as a subfolder.
        /// gameName is not checked, so separators in it create deeper folders.
        /// </summary>
        public static string GetOrCreateFixedTempModDirectoryByGame(string gameName, Action<string> err = null)
        {
            var baseDir = GetOrCreateFixedTempModDirectory(err);
            return HelperSafe.Run(() => {
                var tempFolderPath = Path.Combine(baseDir, gameName);
                CreateDirectory(tempFolderPath);
                return tempFolderPath;
            }, err);
        }

        /// <summary>
        /// Uses the enum member's name as the subfolder, via ToString.
        /// </summary>
        public static string GetOrCreateFixedTempModDirectoryByGame(GameNames gameName, Action<string> err = null)
        {
            return GetOrCreateFixedTempModDirectoryByGame(gameName.ToString(), err);
        }

        /// <summary>
        /// Disposing the reader also disposes input, so the caller cannot use the stream
        /// afterwards. Reading starts at the stream's current position.
        /// </summary>
        public static string StreamToString(Stream input, Action<string> err = null)
        {
            return HelperSafe.Run(() => {
                using (StreamReader reader = new StreamReader(input))
                {
                    return reader.ReadToEnd();
                }
            }, err);
        }

        /// <summary>
        /// Copies from the current position to the end in 64 KiB chunks and returns the collected
        /// bytes. The input stream is left open.
        /// </summary>
        public static async Task<byte[]> StreamToBytes(Stream input)
        {
            byte[] buffer = new byte[64 * 1024];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await ms.WriteAsync(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Synchronous 50 KiB chunk copy, run through HelperSafe.Run with err. It neither rewinds
        /// source nor flushes or closes dest.
        /// </summary>
        public static void StreamToFile(Stream source, Stream dest, Action<string> err = null)
        {
            HelperSafe.Run(() => {
                byte[] buffer = new byte[50 * 1024];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    dest.Write(buffer, 0, read);
                }
            }, err);
        }

        /// <summary>
        /// Same loop as StreamToFile but asynchronous. It logs the exception to err and then
        /// rethrows it, so callers still see the failure.
        /// </summary>
        public static async Task StreamToFileAsync(Stream source, Stream dest, Action<string> err = null)
        {
            try
            {
                byte[] buffer = new byte[50 * 1024];
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await dest.WriteAsync(buffer, 0, read);
                }
            }
            catch (Exception ex)
            {
                err?.Invoke($"StreamToFileAsync unexpected error: {ex}");
                throw;
            }
        }

        /// <summary>
        /// A missing file gives an empty string, the same as an empty file, so callers cannot tell
        /// the two apart from the result.
        /// </summary>
        public static async Task<string> FileReadAllText(string path)
        {
            if (File.Exists(path))
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    return await sr.ReadToEndAsync();
                }
            }
            return "";
        }

        /// <summary>
        /// A missing file gives an empty array, not an exception. The synchronous read runs on the
        /// thread pool.
        /// </summary>
        public static async Task<byte[]> FileReadAllBytes(string path)
        {
            if (File.Exists(path))
            {
                return await Task.Run(() => {
                    return File.ReadAllBytes(path);
                });
            }
            return new byte[] { };
        }

        /// <summary>
        /// Creates or overwrites path, and runs on the thread pool. The parent folder must exist.
        /// </summary>
        public static Task FileWriteAllBytes(string path, byte[] data)
        {
            return Task.Run(() => {
                File.WriteAllBytes(path, data);
            });
        }

        /// <summary>
        /// FileMode.Create truncates any existing file. Copy errors are logged and thrown, and a
        /// partial file may remain.
        /// </summary>
        public static async Task FileWriteStream(string path, Stream data)
        {
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await StreamToFileAsync(data, fs, HelperLog.Log);
            }
        }

        /// <summary>
        /// StreamWriter(path) creates or overwrites the file and writes UTF-8 without a byte order
        /// mark.
        /// </summary>
        public static async Task FileWriteAllText(string path, string text)
        {
            using (StreamWriter sr = new StreamWriter(path))
            {
                await sr.WriteAsync(text);
            }
        }

        /// <summary>
        /// Serializes with default Json.NET settings and then overwrites the file through
        /// FileWriteAllText.
        /// </summary>
        public static async Task FileWriteObject(string path, object obj)
        {
            await FileWriteAllText(path, JsonConvert.SerializeObject(obj));
        }

        public enum DownloadState
        {
            finished,
            error,
            canceled
        }

        /// <summary>
        /// Downloads the whole body into memory before calling onCompleted. It returns error on a
        /// blank url, on any exception including one thrown by onCompleted or the progress
        /// provider, or on a non-success status. Otherwise it returns finished.
        /// </summary>
        public static async Task<DownloadState> DownloadFile(string url,
                                                             Func<Stream, Task> onCompleted,
                                                             Action<string> err = null,
                                                             IAsyncProgress<int> progressProvider = null,
                                                             bool isIgnoreUpdateSameProgressVal = true,
                                                             int timeoutInSec = 30)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                {
                    if (err != null)
                    {
                        err("DownloadFile invalid url");
                    }
                    return DownloadState.error;
                }

                HelperLog.LogWithConsole("DownloadFile url: " + url);

                using (var client = HelperIO.FactoryHttpClient.CreateHttpClient())
                {
                    // timeoutInSec applies to this request only, because the client is created and
                    // disposed on each call.
                    client.Timeout = TimeSpan.FromSeconds(timeoutInSec);

                    Uri file_uri = new Uri(url);
                    // make the request
                    using (var response = await client.GetAsync(file_uri, HttpCompletionOption.ResponseHeadersRead))
                    {
                        // A missing Content-Length header becomes 0, which sends the copy down the
                        // path with no progress tracking.
                        var contentLength = response.Content.Headers.ContentLength ?? 0;
                        using (var contentStream = await response.Content.ReadAsStreamAsync())
                        {
                            MemoryStream completedStream = new MemoryStream((int)contentLength); ;
                            // Without a provider or a known length, the body is copied in one
                            // step, and a provider, if present, gets a single 100.
                            if (progressProvider == null || contentLength == 0)
                            {
                                await contentStream.CopyToAsync(completedStream);
                                if (progressProvider != null)
                                {
                                    await progressProvider.AsyncReport(100);
                                }
                            }
                            else
                            {
                                // Starts at 0, so with deduplication on, a first computed value of
                                // 0 percent is not reported.
                                var lastPercentValue = 0;
                                var ap = new Progress.AsyncProgress<long>(async (totalBytes) =>
                                {
                                    // The reported value is treated as bytes copied so far; for
                                    // example 1536 of 2048 gives Math.Round(75.0) = 75.
                                    var percentValue = (int)Math.Round(((double)totalBytes / (double)contentLength) * 100);

                                    if (isIgnoreUpdateSameProgressVal)
                                    {
                                        if (percentValue != lastPercentValue)
                                        {
                                            lastPercentValue = percentValue;
                                            await progressProvider.AsyncReport(percentValue);
                                        }
                                    }
                                    else
                                    {
                                        await progressProvider.AsyncReport(percentValue);
                                    }
                                }, err);

                                await contentStream.CopyToAsync(completedStream, 81920, ap, CancellationToken.None);

                                // 100 is always sent after the copy, even if the last computed
                                // percent was already 100.
                                await progressProvider.AsyncReport(100);
                            }

                            // Rewound so that onCompleted reads the body from the start.
                            completedStream.Position = 0;

                            // onCompleted runs before the status check, so it also receives the
                            // body of a non-success response, after which the exception below
                            // makes the method return error.
                            if (onCompleted != null)
                            {
                                await onCompleted(completedStream);
                            }

                            if (!response.IsSuccessStatusCode)
                            {
                                throw new FileNotFoundException("download url " + url);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (err != null)
                {
                    err($"DownloadFile {ex}");
                }
                return DownloadState.error;
            }

            return DownloadState.finished;
        }
    }
}
