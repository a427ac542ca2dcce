/*
 * Extracts zip archives from a file path or a stream on a thread-pool thread and reports success
 * as a bool instead of throwing. On failure the exception text goes to the optional onError
 * callback, whose own exceptions are swallowed. The overwriting path and the stream path use
 * InnerCustomExtractZip, which checks that every entry stays inside the destination folder. The
 * non-overwriting path case uses ZipFile.ExtractToDirectory, which fails if a target file already
 * exists.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Utility
{
    public static class ZipFileUtility
    {
        /// <summary>
        /// A failure partway through leaves the files already extracted in place; the method only
        /// returns false.
        /// </summary>
        public async static Task<bool> ExtractZipSafe(string zipFullPath, string destDirFullPath, bool overrideFiles, Action<string> onError = null)
        {
            try
            {
                return await Task.Run(() =>
                {
                    if (overrideFiles)
                    {
                        CustomExtractZip(zipFullPath, destDirFullPath, overrideFiles);
                    }
                    else
                    {
                        ZipFile.ExtractToDirectory(zipFullPath, destDirFullPath);
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {
                if (onError != null)
                {
                    try
                    {
                        onError(string.Format("{0} error: {1}", nameof(ExtractZipSafe), ex));
                    }
                    catch { }
                }
                return false;
            }
        }
        /// <summary>
        /// This overload always uses the custom extraction. ZipArchive is opened without leaveOpen,
        /// so disposing it also closes archiveStream.
        /// </summary>
        public async static Task<bool> ExtractZipSafe(Stream archiveStream, string destDirFullPath, bool overrideFiles, Action<string> onError = null)
        {
            try
            {
                return await Task.Run(() =>
                {
                    CustomExtractZip(archiveStream, destDirFullPath, overrideFiles);
                    return true;
                });
            }
            catch (Exception ex)
            {
                if (onError != null)
                {
                    try
                    {
                        onError(string.Format("{0} by stream error: {1}", nameof(ExtractZipSafe), ex));
                    }
                    catch { }
                }
                return false;
            }
        }
        private static void CustomExtractZip(string zipFullPath, string destDirFullPath, bool overrideFiles)
        {
            using (var archive = ZipFile.OpenRead(zipFullPath))
            {
                InnerCustomExtractZip(archive, destDirFullPath, overrideFiles);
            }
        }
        private static void CustomExtractZip(Stream archiveData, string destDirFullPath, bool overrideFiles)
        {
            using (var archive = new ZipArchive(archiveData, ZipArchiveMode.Read))
            {
                InnerCustomExtractZip(archive, destDirFullPath, overrideFiles);
            }
        }
        private static void InnerCustomExtractZip(ZipArchive archive, string destDirFullPath, bool overrideFiles)
        {
            // CreateDirectory both makes sure the folder exists and returns its absolute path, so
            // the prefix check below compares absolute paths.
            destDirFullPath = Directory.CreateDirectory(destDirFullPath).FullName;
            // Ensures that the last character on the extraction path
            // is the directory separator char. 
            // Without this, a malicious zip file could try to traverse outside of the expected
            // extraction path.
            if (!destDirFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                destDirFullPath += Path.DirectorySeparatorChar;
            foreach (var entry in archive.Entries)
            {
                // Normalizes the path.
                string itemPath = Path.GetFullPath(Path.Combine(destDirFullPath, entry.FullName));

                // For example, with destination C:\out\ an entry named ..\x.txt resolves to
                // C:\x.txt, fails the check and aborts the whole extraction with IOException,
                // leaving earlier entries on disk.
                if (!itemPath.StartsWith(destDirFullPath, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("InnerCustomExtractZip an attempt to extract outside dest dir");

                // An empty Name means the entry's full name ends with a separator, so it is a
                // directory entry.
                if (entry.Name == "")
                {
                    Directory.CreateDirectory(itemPath);
                }
                else
                {
                    // Parent folders are created explicitly because an archive may list files
                    // without separate directory entries.
                    Directory.CreateDirectory(Path.GetDirectoryName(itemPath));
                    // With overrideFiles false, ExtractToFile throws if the file already exists,
                    // which ends the extraction.
                    entry.ExtractToFile(itemPath, overrideFiles);
                }
            }
        }
    }
}
