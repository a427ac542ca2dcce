/*
 * Describes a third-party mod tool shipped as an archive and derives its paths on disk from Id,
 * FileName and FileExt under one shared base folder.
 */
using HelperIO;
using System;
using System.IO;

namespace InteractiveGameClientWPF.Feature
{
    public class ThirdPartyToolSetupInfo
    {
        public const string CHECK_FILES_FNAME = "files_check.txt";

        public const string CHAOS_CONSOLE_INFO_KEY = "chaos_console";

        /// <summary>
        /// Built-in entry whose Id and FileName are both chaos_console, so its archive is
        /// chaos_console.zip and its plugin folder is chaos_console, both in the base folder; the
        /// setter is private.
        /// </summary>
        public static ThirdPartyToolSetupInfo ChaosConsoleInfo { get; private set; } = new ThirdPartyToolSetupInfo()
        {
            Id = CHAOS_CONSOLE_INFO_KEY,
            FileName = "chaos_console",
            FileExt = ".zip",
            DisplayedName = "Chaos Console",
            IsChaosPlugin = true
        };

        public string Id { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public string FileExt { get; set; } = ".zip";
        public string DisplayedName { get; set; } = string.Empty;
        public string Site { get; set; } = string.Empty;
        public bool IsChaosPlugin { get; set; }

        /// <summary>
        /// Joins the two strings with no separator, so FileExt must include its dot, as the .zip
        /// default does.
        /// </summary>
        public string FullFileName
        {
            get
            {
                return FileName + FileExt;
            }
        }

        public static string ModToolBaseFolderPath
        {
            get
            {
                return HelperUpdater.GetAppPath(HelperUpdater.ThirdPartyModToolsFolderName);
            }
        }

        public string ModToolZipPath
        {
            get
            {
                return Path.Combine(ModToolBaseFolderPath, FullFileName);
            }
        }

        /// <summary>
        /// The folder is named by Id, not by FileName; CheckFilesPath puts files_check.txt inside
        /// it.
        /// </summary>
        public string ModToolPluginFolder
        {
            get
            {
                return Path.Combine(ModToolBaseFolderPath, Id);
            }
        }

        public string CheckFilesPath
        {
            get
            {
                return Path.Combine(ModToolPluginFolder, CHECK_FILES_FNAME);
            }
        }

        /// <summary>
        /// Checks only for the archive, not the unpacked folder, and logs a warning when it is
        /// missing.
        /// </summary>
        public bool IsZipFileExist()
        {
            if (File.Exists(ModToolZipPath))
            {
                return true;
            }
            else
            {
                HelperLog.LogWithConsole("ThirdPartyToolSetupInfo warning: can't find " + FullFileName + " for " + Id);
                return false;
            }
        }
    }
}
