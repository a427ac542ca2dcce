/*
 * Runs as a standalone updater with two modes. With no arguments, it hashes the parent application
 * folder, its mod subfolder and a set of special files, and writes the results into the data
 * folder. With arguments, it parses key/value pairs into a dictionary and waits for the main app
 * process to end. It then copies staged app and mod files from temp folders into the app folder,
 * deletes those temp folders and optionally restarts the client. The static log path and debug
 * flag are set during argument parsing, so anything logged before the log key is parsed appears
 * only on the console.
 */
using HelperIO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace InteractiveGameUpdater
{
    class Program
    {
        /// <summary>
        /// Set from the log-info argument; while it is null or blank, Log writes only to the
        /// console.
        /// </summary>
        static string logPath = null;
        /// <summary>
        /// Set by the debug argument; it enables the extra key-press pauses in DebugWait and the
        /// verbose missing-process message in Worker.
        /// </summary>
        static bool isDebug = false;
        /// <summary>
        /// Writes to the console, and also appends a timestamped line to the log file when a path
        /// is set, opening and closing the file for each message. A failure to write the file is
        /// reported on the console and is never thrown to the caller.
        /// </summary>
        public static void Log(string msg)
        {
            Console.WriteLine(msg);
            if (!string.IsNullOrWhiteSpace(logPath))
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(logPath, true))
                        sw.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] {msg}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"log error: {ex}");
                }
            }
        }

        public static void Wait(string msg = "Press any key to close")
        {
            Console.WriteLine(msg);
            Console.ReadKey();
        }

        public static void DebugWait()
        {
            if (isDebug)
                Wait("Debug wait");
        }

        /// <summary>
        /// Launches the client without the shell, using the client's own folder as the working
        /// directory; arguments are set only when non-empty. The updater does not wait for the
        /// started process.
        /// </summary>
        static void StartProg(string path, string args)
        {
            Process prog = new Process();
            prog.StartInfo.FileName = path;
            prog.StartInfo.WorkingDirectory = Path.GetDirectoryName(path);
            prog.StartInfo.UseShellExecute = false;
            if (!string.IsNullOrEmpty(args))
                prog.StartInfo.Arguments = args;
            Log("Target path: " + path);
            Log("Target dir: " + prog.StartInfo.WorkingDirectory);
            Log("Restart");
            prog.Start();
        }

        /// <summary>
        /// Maps each source file to its destination by replacing the source folder text with the
        /// destination folder, e.g. temp\a\b.dll with source temp and destination app gives
        /// app\a\b.dll. Returns false on the first destination file found locked.
        /// </summary>
        static bool IsFilesHaveValidRights(string srcFolderPath, string destFolderPath)
        {
            foreach (string srcFilePath in HelperUpdater.GetFilesIterAll(srcFolderPath, null, null, Log, null))
            {
                string destFilePath = srcFilePath.Replace(srcFolderPath, destFolderPath);
                if (AccessControlHelper.IsFileLocked(destFilePath, null))
                {
                    Log($"File is locked, path: {destFilePath}");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tries up to three times, sleeping 10 seconds after each failed or throwing check, so it
        /// can block for about 30 seconds before returning false. An exception during a check
        /// counts as a failed try rather than ending the loop.
        /// </summary>
        static bool CanUpdateApp(string srcPath, string destPath)
        {
            const int tries = 3;
            for (int i = 0; i < tries; i++)
            {
                Log("Checking access to updating files");

                try
                {
                    if (IsFilesHaveValidRights(srcPath, destPath))
                        return true;
                }
                catch (Exception ex)
                {
                    Log($"Unexpected error: {ex}");
                }

                Log("Waiting 10 seconds before next checking");
                Thread.Sleep(10000);
            }

            return false;
        }

        /// <summary>
        /// Does nothing unless the assembly-folder key is present. The app update, mod copy and
        /// restart steps each run only if their own key exists, in that order, so the client starts
        /// after its files have been replaced.
        /// </summary>
        static void ProcessArgs(Dictionary<string, string> argsDict)
        {
            // looking for a folder with an app
            if (argsDict.ContainsKey(HelperUpdater.KeyAssemblyFolder))
            {
                string appFolder = argsDict[HelperUpdater.KeyAssemblyFolder];

                if (argsDict.ContainsKey(HelperUpdater.KeyTempPathProg))
                {
                    // updating the app
                    string tmpAppPath = argsDict[HelperUpdater.KeyTempPathProg];

                    if (CanUpdateApp(tmpAppPath, appFolder))
                    {
                        Log("The app updating stated, target dir: " + appFolder);

                        HelperUpdater.CopyDir(tmpAppPath, appFolder, null, null, Log, Log, null);
                    }
                    else
                    {
                        Log("The app updating canceled. Target dir: " + appFolder);
                        Log("Please try to update the app again.\nIf you have this issue again then reinstall the app manually from our site:\nhttps://updates.example/");
                        Wait();
                    }

                    // cleaning up the update temp folder
                    Log("Deleting temp dir: " + tmpAppPath);
                    // Reached after both the update and the cancel branch, so the staged files are
                    // removed even when the update was cancelled. The folder goes through
                    // PrepareFileOrFolderAccess before the recursive delete.
                    HelperUpdater.PrepareFileOrFolderAccess(tmpAppPath, HelperLog.Log);
                    Directory.Delete(tmpAppPath, true);
                }

                if (argsDict.ContainsKey(HelperUpdater.KeyTempPathMods))
                {
                    // copying mods to target dir
                    string targetModFolder = Path.Combine(appFolder, HelperUpdater.NameModFolder);
                    string tmpModPath = argsDict[HelperUpdater.KeyTempPathMods];
                    HelperUpdater.CopyDir(tmpModPath, targetModFolder, null, null, Log, Log, null);

                    // cleaning up the update temp folder
                    Log("Delete dir: " + tmpModPath);
                    HelperUpdater.PrepareFileOrFolderAccess(tmpModPath, HelperLog.Log);
                    Directory.Delete(tmpModPath, true);
                }

                // looking for commands and manipulating the user's app
                if (argsDict.ContainsKey(HelperUpdater.KeyNeedRestart))
                {
                    Log("App restart");
                    // Prefers the current client file name and falls back to the old one when it
                    // is absent.
                    string fullProgPath = Path.Combine(appFolder, HelperUpdater.ClientFileName);
                    if (!File.Exists(fullProgPath))
                        fullProgPath = Path.Combine(appFolder, HelperUpdater.OldClientFileName);

                    StartProg(fullProgPath, GetAppArgs(argsDict));
                }
            }
        }

        /// <summary>
        /// Returns the app-args value, or null when the key is absent, because TryGetValue leaves
        /// the out value at its default. MissingFieldException is the runtime error raised when the
        /// KeyAppArgs field cannot be resolved.
        /// </summary>
        static string GetAppArgs(Dictionary<string, string> argsDict)
        {
            try
            {
                argsDict.TryGetValue(HelperUpdater.KeyAppArgs, out string value);
                return value;
            }
            catch (MissingFieldException)
            {
                Log("getting app args error: missed field 'KeyAppArgs'");
            }
            catch (Exception ex)
            {
                Log($"getting app args error: {ex}");
            }
            return null;
        }

        /// <summary>
        /// Any exception escaping the steps below is logged together with the retry hint, and the
        /// method ends with a key-press wait.
        /// </summary>
        static void Main(string[] args)
        {
            string text = "Please restart application to update again or manually install from site";
            try
            {
                if (args == null)
                {
                    Log("Wrong args count");
                    Wait();
                    return;
                }

                // An empty argument list switches to hash generation instead of updating.
                if (args.Length < 1)
                {
                    Log("Generate MD5");
                    var gen = new GeneratorMD5();
                    // getting parent directory of the updater folder
                    string rootDir = AppDomain.CurrentDomain.BaseDirectory;
                    // Strips a trailing separator so GetDirectoryName yields the parent of the
                    // updater folder, e.g. C:\Game\Updater\ becomes C:\Game\Updater, whose parent
                    // is C:\Game.
                    if (rootDir.Length >= 1 && rootDir[rootDir.Length - 1] == Path.DirectorySeparatorChar)
                        rootDir = Path.GetDirectoryName(rootDir);

                    string assemblyDir = Path.GetDirectoryName(rootDir);

                    Log("Parent app folder: " + assemblyDir);
                    Wait("Press any key to continue");

                    string nameDatFolder = HelperUpdater.NameDataFolder;
                    string datFolder = Path.Combine(assemblyDir, nameDatFolder);

                    // Three hash sets are built and saved into the same data folder: one for the
                    // whole app folder, one for the mod subfolder and one for the special files.
                    var dictMD5 = gen.GenerateDictMD5FromFolder(assemblyDir, Log, Log);
                    gen.SaveAppVersionsToFile(dictMD5, datFolder, Log);

                    dictMD5 = gen.GenerateDictMD5FromFolder(Path.Combine(assemblyDir, HelperUpdater.NameModFolder), Log, Log);
                    gen.SaveModVersionsToFile(dictMD5, datFolder, Log);

                    dictMD5 = gen.GenerateSpecialFilesMD5(assemblyDir, Log, Log);
                    gen.SaveExternalToolVersionsToFile(dictMD5, datFolder, Log);

                    Wait();
                    return;
                }

                // parsing args
                string[] separator = {HelperUpdater.ArgsSeparator };
                var argsDict = new Dictionary<string, string>();
                foreach (string item in args)
                {
                    // Each argument is split at its first separator only, so a value may itself
                    // contain the separator. Arguments that yield fewer than two non-empty parts
                    // are skipped without logging.
                    string[] arg = item.Trim().Split(separator, 2, StringSplitOptions.RemoveEmptyEntries);

                    if (arg.Length == 2)
                    {
                        string key = arg[0];
                        string value = arg[1];
                        // The log and debug keys configure the updater itself and never enter the
                        // dictionary. For any other key the first occurrence wins, and later
                        // duplicates are only logged.
                        if (key == HelperUpdater.KeyLogInfo)
                        {
                            Log("Found app log path: " + value);
                            logPath = value;
                        }
                        else if (key == HelperUpdater.KeyDebug)
                        {
                            isDebug = true;
                        }
                        else
                        {
                            if (!argsDict.ContainsKey(key))
                            {
                                argsDict.Add(key, value);
                                Log($"Parsed {key} : {value}");
                            }
                            else
                            {
                                Log($"Double key {key} : {value}");
                            }
                        }

                        DebugWait();
                    }
                }

                // checking allow start
                if (argsDict.ContainsKey(HelperUpdater.KeyProcInfo))
                {
                    // A non-numeric id parses to 0, which IsProcessClosed treats as nothing to
                    // wait for, so the update still proceeds.
                    int.TryParse(argsDict[HelperUpdater.KeyProcInfo], out int id);
                    Log($"Found id={id}");
                    Worker worker = new Worker(Log, isDebug);
                    if (worker.IsProcessClosed(id))
                        ProcessArgs(argsDict);
                    else
                    {
                        Log($"Main app process not closed. Probably you need to kill process via task manager. Update canceled.");
                        Log(text);
                        Wait();
                    }
                }
                else
                {
                    Log("Can't find process id in args. Update canceled.");
                    Log(text);
                    Wait();
                }

                DebugWait();
            }
            catch (Exception ex)
            {
                Log($"{text}. Error happened during updating: {ex}");
                Wait();
            }
        }
    }
}
