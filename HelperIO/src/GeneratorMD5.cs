/*
 * Builds dictionaries that map relative file paths to lowercase hex MD5 hashes, and writes them as
 * indented JSON files. GenerateDictMD5FromFolder walks a folder through HelperUpdater with the two
 * filter predicates, while GenerateSpecialFilesMD5 hashes only the paths in
 * HelperUpdater.ThirdPartyToolInfoList. Both pass their paths and a key function to
 * GenerateDictMD5FromFiles, which hashes each file with CalculateMD5. The three Save methods
 * differ only in the JSON file name they pass to SaveVersionsToFile. Exceptions are caught through
 * HelperSafe, or inside IsFilesMD5Equal, and reported to the log callback, so these methods return
 * null, false or nothing instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace HelperIO
{
    /// <summary>
    /// all logic to generate and check md5 only for this project
    /// </summary>
    public class GeneratorMD5
    {

        /// <summary>
        /// These three properties give the file names that the Save methods write into the
        /// destination folder.
        /// </summary>
        public string NameVersionsJSON { get => "versions.json"; }
        public string NameModVersionsJSON { get => "mod_versions.json"; }
        public string NameExternalToolVersionsJSON { get => "external_tool_versions.json"; }
        /// <summary>
        /// Returns true when the trimmed folder name matches an entry below, ignoring case, so "
        /// Logs " matches "logs". It is passed to HelperUpdater.GetFilesIterAll as the directory
        /// predicate.
        /// </summary>
        private bool IsIgnoredDirMD5(string name)
        {
            var ignoredNames = new[] 
            { 
                HelperUpdater.NameModFolder,
                HelperUpdater.NameModPacksFolder,
                HelperUpdater.ThirdPartyModToolsFolderName,
                HelperUpdater.ThirdPartyToolsFolderName,
                HelperUpdater.NameCacheFolder,
                HelperUpdater.NameSettingsFolder,
                "window_alerts",
                "logs",
                "backup",
                "unity_plugins",
                "ChaosTricks.exe.WebView2",
                "runtimes",
            };
            // Matching is on the trimmed name, ignoring case.
            return ignoredNames.Contains(name.Trim(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns false for the four listed extensions and true for any other. The comparison is
        /// case-sensitive, so "a.DLL" returns true, and a path with no extension gives an empty
        /// extension and also returns true. It is passed to GetFilesIterAll as the file predicate.
        /// </summary>
        private bool IsIgnoredFileMD5(string path)
        {
            var executables = new[] { ".zip", ".dll", ".exe", ".builddata" };
            return !executables.Contains(Path.GetExtension(path));
        }

        public Dictionary<string, string> GenerateDictMD5FromFolder
            (string folderPath, Action<string> log = null, Action<string> logDebug = null)
        {
            return HelperSafe.Run(() =>
            {
                // Blank input returns an empty dictionary, while an exception inside this lambda
                // makes HelperSafe.Run return null.
                if (String.IsNullOrWhiteSpace(folderPath))
                {
                    log?.Invoke("GenerateMainDictMD5FromFolder invalid path " + folderPath + ".");
                    return new Dictionary<string, string>();
                }

                folderPath = HelperUpdater.FixDirectoryPath(folderPath);
                var iterable = HelperUpdater.GetFilesIterAll(folderPath, 
                    IsIgnoredFileMD5, IsIgnoredDirMD5, log: log);
                return GenerateDictMD5FromFiles(iterable, (filePath) =>
                {
                    // The key is the file path with every occurrence of the fixed folder path
                    // removed, then lowercased. For example, if the folder path is "D:\App\", then
                    // "D:\App\Data\A.dll" becomes "data\a.dll".
                    return filePath.Replace(folderPath ?? "", "").ToLower();
                }, log, logDebug);

            }, log);
        }

        public Dictionary<string, string> GenerateSpecialFilesMD5
            (string folderPath, Action<string> log = null, Action<string> logDebug = null)
        {
            return HelperSafe.Run(() =>
            {
                if (String.IsNullOrWhiteSpace(folderPath))
                {
                    log?.Invoke("GenerateSpecialFilesMD5 invalid path " + folderPath + ".");
                    return new Dictionary<string, string>();
                }

                folderPath = HelperUpdater.FixDirectoryPath(folderPath);
                // Paths come from the tool list rather than from a directory walk, so a listed
                // file that does not exist still reaches GenerateDictMD5FromFiles. Its hash comes
                // back null there and is logged as an invalid value.
                var iterable = HelperUpdater.ThirdPartyToolInfoList.Select(item => Path.Combine(folderPath, item.RelativePath));

                return GenerateDictMD5FromFiles(iterable, (filePath) =>
                {
                    // Unlike the keys built by GenerateDictMD5FromFolder, these keys keep their
                    // original case.
                    return filePath.Replace(folderPath ?? "", "");
                }, log, logDebug);

            }, log);
        }

        private void SaveVersionsToFile
            (Dictionary<string, string> versionsData, string destinationFolder, string fileName, Action<string> log = null)
        {
            HelperSafe.Run(() =>
            {
                // The output is a JSON object with one property per entry: the key as the property
                // name and the hash as its value.
                string json = JsonConvert.SerializeObject(versionsData, Newtonsoft.Json.Formatting.Indented);
                string pathJson = Path.Combine(destinationFolder, fileName);
                // The folder is created before the writer opens the file, because StreamWriter
                // throws when the directory is missing.
                HelperUpdater.CreateDirectory(destinationFolder, log);
                // StreamWriter given only a path overwrites an existing file instead of appending
                // to it.
                using (StreamWriter file = new StreamWriter(pathJson))
                {
                    file.Write(json);
                }
            }, log);
        }

        public void SaveAppVersionsToFile
            (Dictionary<string, string> versionsData, string destinationFolder, Action<string> log = null)
        {
            SaveVersionsToFile(versionsData, destinationFolder, NameVersionsJSON, log);
        }

        public void SaveModVersionsToFile
            (Dictionary<string, string> versionsData, string destinationFolder, Action<string> log = null)
        {
            SaveVersionsToFile(versionsData, destinationFolder, NameModVersionsJSON, log);
        }

        public void SaveExternalToolVersionsToFile
            (Dictionary<string, string> versionsData, string destinationFolder, Action<string> log = null)
        {
            SaveVersionsToFile(versionsData, destinationFolder, NameExternalToolVersionsJSON, log);
        }


        /// <summary>
        /// Hashes each non-blank path and stores the hash under the key that getKey produces. An
        /// entry whose key is blank, or whose hash is null or blank, is logged and skipped. When
        /// two paths map to the same key, the first one is kept and the later one is logged.
        /// Because iterable may be lazy, an exception raised while enumerating it is caught by the
        /// surrounding Run, and the whole result becomes null.
        /// </summary>
        private Dictionary<string, string> GenerateDictMD5FromFiles
            (IEnumerable<string> iterable, Func<string, string> getKey, Action<string> log = null, Action<string> logDebug = null)
        {
            return HelperSafe.Run(() =>
            {
                Dictionary<string, string> res = new Dictionary<string, string>();
                foreach (var path in iterable)
                {
                    if (!String.IsNullOrWhiteSpace(path))
                    {
                        logDebug?.Invoke("GetDictMD5 path " + path);
                        var key = getKey(path);
                        logDebug?.Invoke("GetDictMD5 key " + key);
                        // The hash is computed before the key is checked, so a file with a blank
                        // key is still read. Read errors go to HelperLog.Log, not to the log
                        // argument.
                        var value = CalculateMD5(path, HelperLog.Log);

                        if (String.IsNullOrWhiteSpace(key))
                        {
                            string error = "invalid key MD5" + Environment.NewLine + "path: " + path;
                            log?.Invoke(error);
                        }
                        else if (String.IsNullOrWhiteSpace(value))
                        {
                            string error = "invalid value MD5" + Environment.NewLine + "path: " + path;
                            log?.Invoke(error);
                        }
                        else if (res.ContainsKey(key) == false)
                        {
                            res.Add(key, value);
                        }
                        else
                        {
                            string error = "key for MD5 already using: " + key
                                + Environment.NewLine + "path: " + path;
                            log?.Invoke(error);
                        }
                    }
                }
                return res;

            }, log);
        }


        /// <summary>
        /// Returns the 16-byte digest as 32 lowercase hex characters. BitConverter gives
        /// "0A-FF-...", the dashes are removed and the letters lowercased, so bytes 0x0A 0xFF
        /// become "0aff". A missing or unreadable file makes it return null after the exception
        /// text is passed to logError.
        /// </summary>
        public static string CalculateMD5(string fileName, Action<string> logError = null)
        {
            return HelperSafe.Run(() =>
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(fileName))
                    {
                        return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                    }
                }
            }, logError);
        }

        public static Task<string> CalculateMD5Async(string fileName, Action<string> logError = null)
        {
            // Runs the synchronous hash on a thread pool thread. The task completes with null
            // rather than faulting when the file cannot be read.
            return Task.Run(() =>
            {
                return CalculateMD5(fileName, logError);
            });
        }

        /// <summary>
        /// Returns false when either file is missing or an exception escapes; otherwise it compares
        /// the two hash strings. Only the first missing file found is reported.
        /// </summary>
        public static bool IsFilesMD5Equal(string path, string path2, Action<string> log = null)
        {
            try
            {
                if(File.Exists(path) == false)
                {
                    if(log != null) { log("check files md5 error: file is not found at " + path); }
                    return false;
                }

                if (File.Exists(path2) == false)
                {
                    if (log != null) { log("check files md5 error: file2 is not found at " + path2); }
                    return false;
                }

                // The null callbacks mean CalculateMD5 does not log its own read failures here.
                var md5_1 = CalculateMD5(path, null);
                var md5_2 = CalculateMD5(path2, null);
                if (log != null)
                {
                    log("check files md5 info: " + md5_1 + " and " + md5_2);
                }
                return md5_1 == md5_2;
            }
            catch (Exception ex)
            {
                if (log != null) { log($"check files md5 error: {ex}"); }
                return false;
            }
        }
    }
}
