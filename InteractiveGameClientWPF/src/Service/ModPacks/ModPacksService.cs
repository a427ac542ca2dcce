/*
 * Manages mod packs that ship as zip files in the mod folder and are unpacked into a same-named
 * folder under the mod packs folder. IsFileModPack recognizes the known pack file names, and
 * IsPackHashChanged compares each zip entry's MD5 with the file already unpacked.
 * UnpackModPackSafe creates the target folder and extracts the zip into it. Every path goes
 * through GetPackFolderName, so a pack file and its unpack folder are linked only by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using HelperIO;
using InteractiveGameClientWPF.Utility;

namespace InteractiveGameClientWPF.Service.ModPacks
{
    public class ModPacksService
    {
        public const string PACK_PREFIX = "pack_";
        public const string MINECRAFT_FABRIC_PACK_NAME = "pack_mc_fabric";
        public const string MINECRAFT_FABRIC_PACK_FILE_NAME = "pack_mc_fabric.zip";
        public const string HYTALE_PACK_NAME = "pack_hytale";
        public const string HYTALE_PACK_FILE_NAME = "pack_hytale.zip";

        private readonly string modFolder;
        private readonly string modPacksFolder;
        /// <summary>
        /// Exact, case-sensitive file names; only these two count as packs for IsFileModPack.
        /// </summary>
        private readonly HashSet<string> modPacks = new HashSet<string>
        {
            MINECRAFT_FABRIC_PACK_FILE_NAME,
            HYTALE_PACK_FILE_NAME
        };

        public ModPacksService()
        {
            modFolder = HelperUpdater.GetAppPath(HelperUpdater.NameModFolder);
            modPacksFolder = HelperUpdater.GetAppPath(HelperUpdater.NameModPacksFolder);
        }

        public bool IsFileModPack(string modFileName)
        {
            return modPacks.Contains(modFileName);
        }

        /// <summary>
        /// Checks only that the unpack folder exists, not what it contains; the name must not be
        /// null because GetPackFolderName needs it.
        /// </summary>
        public async Task<bool> IsPackFileUnpackedSafe(string packFileName)
        {
            string unpackDirFullPath = Path.Combine(modPacksFolder, GetPackFolderName(packFileName));
                
            return await DirectoryUtility.DirExistsSafe(unpackDirFullPath);
        }

        /// <summary>
        /// Returns false for a null or empty name, and when every file entry matches its unpacked
        /// copy. Returns true on the first missing or differing file, and on any exception, such as
        /// a missing or unreadable zip. Files that exist only in the unpack folder do not count as
        /// a change.
        /// </summary>
        public bool IsPackHashChanged(string packFileName)
        {
            if (string.IsNullOrEmpty(packFileName))
            {
                return false;
            }
            
            try
            {
                string fileFullPath = Path.Combine(modFolder, packFileName);
                string unpackDirFullPath = Path.Combine(modPacksFolder, GetPackFolderName(packFileName));
                using (ZipArchive archive = ZipFile.OpenRead(fileFullPath))
                {
                    foreach (var item in archive.Entries)
                    {
                        // Directory entries have an empty Name and are skipped.
                        if (string.IsNullOrEmpty(item.Name))
                        {
                            continue;
                        }

                        // Entries are matched by Name, the last path segment, directly inside the
                        // pack's unpack folder.
                        if (!UnpackedFileExists(packFileName, item.Name))
                        {
                            return true;
                        }
                        var zipFileHash = GetZipFileHash(item);
                        var deployedFileHash = GetUnpackedFileHash(Path.Combine(unpackDirFullPath, item.Name));
                        if (!zipFileHash.SequenceEqual(deployedFileHash))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"IsPackHashChangedSafe error: {e}");
                return true;
            }

            return false;
        }

        private bool UnpackedFileExists(string packFileName, string packItemName)
        {
            return File.Exists(Path.Combine(modPacksFolder, GetPackFolderName(packFileName), packItemName));
        }

        private byte[] GetZipFileHash(ZipArchiveEntry file)
        {
            using (Stream s = file.Open())
            {
                return GetStreamMd5Hash(s);
            }
        }

        private byte[] GetUnpackedFileHash(string path)
        {
            using (StreamReader file = new StreamReader(path))
            {
                return GetStreamMd5Hash(file.BaseStream);
            }
        }

        /// <summary>
        /// Hashes the stream from its current position to its end; both sides are freshly opened
        /// streams, so their whole content is compared.
        /// </summary>
        private byte[] GetStreamMd5Hash(Stream s)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(s);
            }
        }

        /// <summary>
        /// Returns false for an empty name or when the target folder cannot be created; otherwise
        /// it returns the result of the extraction.
        /// </summary>
        public async Task<bool> UnpackModPackSafe(string modFileName)
        {
            if (string.IsNullOrEmpty(modFileName))
            {
                return false;
            }

            string unpackDirFullPath = Path.Combine(modPacksFolder, GetPackFolderName(modFileName));
            if (!(await DirectoryUtility.CreateMissedDirectoriesSafe(unpackDirFullPath, HelperLog.LogWithConsole)))
            {
                return false;
            }

            return await ZipFileUtility.ExtractZipSafe(Path.Combine(modFolder, modFileName), unpackDirFullPath, true, HelperLog.LogWithConsole);
        }

        /// <summary>
        /// Cuts the name at its last dot: pack_mc_fabric.zip gives pack_mc_fabric, a.b.zip gives
        /// a.b, and a name with no dot is returned unchanged.
        /// </summary>
        private static string GetPackFolderName(string modFileName)
        {
            var firstDotIndex = modFileName.LastIndexOf('.');
            if (firstDotIndex == -1)
            {
                return modFileName;
            }

            return modFileName.Substring(0, firstDotIndex);
        }
    }
}
