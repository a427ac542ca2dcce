/*
 * Async wrappers that run blocking directory checks and directory creation on the thread pool.
 * Each is paired with a Safe variant that turns any exception into a false result. The Safe
 * variants pass the exception text to an optional onError callback and swallow anything that
 * callback throws, so their returned tasks never fault.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Utility
{
    public static class DirectoryUtility
    {
        public static async Task<bool> DirExistsSafe(string dirPath, Action<string> onError = null)
        {
            try
            {
                return await DirExists(dirPath);
            }
            catch (Exception e)
            {
                if (onError != null)
                {
                    try
                    {
                        onError($"{nameof(DirExistsSafe)} error: {e}");
                    }
                    catch { }
                }
                // False here also covers failures, so the caller cannot tell an error from a
                // directory that does not exist.
                return false;
            }
        }

        public static async Task<bool> DirExists(string dirPath)
        {
            return await Task.Run(() =>
            {
                return Directory.Exists(dirPath);
            });
        }

        public static async Task<bool> CreateMissedDirectoriesSafe(string dirPath, Action<string> onError = null)
        {
            try
            {
                return await CreateMissedDirectories(dirPath);
            }
            catch (Exception e)
            {
                if (onError != null)
                {
                    try
                    {
                        onError($"{nameof(CreateMissedDirectoriesSafe)} error: {e}");
                    }
                    catch { }
                }
                return false;
            }
        }

        public static async Task<bool> CreateMissedDirectories(string dirPath)
        {
            return await Task.Run(() =>
            {
                // CreateDirectory creates every missing parent and does nothing if the path
                // already exists, so the result is true whenever no exception occurs.
                _ = Directory.CreateDirectory(dirPath);
                return true;
            });
        }
    }
}
