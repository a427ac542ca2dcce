/*
 * Inspects a path and loosens its permissions or attributes. Every public method catches its own
 * exceptions and reports them through the optional errLog callback instead of throwing, so with no
 * callback failures pass silently. GetFileType classifies a path as a file or a folder, and the
 * two SetFileOrFolder methods use that result to pick the file or folder variant. The access
 * methods read the current security descriptor, add an allow rule for the world SID and write the
 * descriptor back, so existing rules are kept. IsFileLocked probes a file by trying to open it
 * exclusively.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace HelperIO
{
    public class AccessControlHelper
    {
        /// <summary>
        /// Error covers any failure to read the attributes, including a path that does not exist.
        /// </summary>
        public enum FileTypeResult { File, Folder, Error }

        public static FileTypeResult GetFileType(string path, Action<string> errLog = null)
        {
            try
            {
                // File.GetAttributes works for both files and directories, so this one call tells
                // them apart by the Directory flag; a missing path throws and ends in one of the
                // catches.
                FileAttributes attr = File.GetAttributes(path);
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                    return FileTypeResult.Folder;
                else
                    return FileTypeResult.File;
            }
            catch (FileNotFoundException)
            {
                errLog?.Invoke("GetFileType " + path + " file not found");
                return FileTypeResult.Error;
            }
            catch (DirectoryNotFoundException)
            {
                errLog?.Invoke("GetFileType " + path + " directory not found");
                return FileTypeResult.Error;
            }
            catch (Exception e)
            {
                errLog?.Invoke($"GetFileType {path}, unexpected error: {e}");
                return FileTypeResult.Error;
            }
        }

        public static void SetFileFullAccess(string path, Action<string> errLog = null)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(path);
                // A missing file is skipped with no log entry, whereas the folder variant has no
                // such check and reports the failure through errLog.
                if (fileInfo.Exists)
                {
                    FileSecurity fileSecurity = fileInfo.GetAccessControl();
                    // The rule grants full control to the well-known world SID and is added
                    // alongside the existing rules rather than replacing them.
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        FileSystemRights.FullControl, AccessControlType.Allow));

                    // Changes to fileSecurity take effect only once they are written back here.
                    fileInfo.SetAccessControl(fileSecurity);
                }
            }
            catch (Exception e)
            {
                errLog?.Invoke($"SetFileFullAccess {path}, unexpected error: {e}");
            }
        }

        public static void SetFolderFullAccess(string path, Action<string> errLog = null)
        {
            try
            {
                DirectoryInfo folderInfo = new DirectoryInfo(path);
                DirectorySecurity folderSecurity = folderInfo.GetAccessControl();

                // ContainerInherit and ObjectInherit make the rule apply to subfolders and files;
                // NoPropagateInherit limits that to the folder's direct children, so deeper levels
                // do not inherit it.
                folderSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));

                folderInfo.SetAccessControl(folderSecurity);
            }
            catch (Exception e)
            {
                errLog?.Invoke($"SetFolderFullAccess {path}, unexpected error: {e}");
            }
        }

        public static void SetFileOrFolderFullAccess(string path, Action<string> errLog = null)
        {
            try
            {
                // GetFileType already logs its own failure, so an unreadable path yields two log
                // entries: its message and the one in the default case.
                var res = GetFileType(path, errLog);
                switch (res)
                {
                    case FileTypeResult.File:
                        SetFileFullAccess(path, errLog);
                        break;
                    case FileTypeResult.Folder:
                        SetFolderFullAccess(path, errLog);
                        break;
                    default:
                        errLog?.Invoke("SetFileOrFolderFullAccess " + path + " error. Can\'t get file type");
                        break;
                }
            }
            catch (Exception e)
            {
                errLog?.Invoke($"SetFileOrFolderFullAccess {path}, unexpected error: {e}");
            }
        }

        public static void SetFileAttributeNormal(string path, Action<string> errLog = null)
        {
            try
            {
                // FileAttributes.Normal replaces the whole attribute set, which clears flags such
                // as ReadOnly or Hidden.
                File.SetAttributes(path, FileAttributes.Normal);
            }
            catch (Exception e)
            {
                errLog?.Invoke($"SetFileAttributeNormal {path}, unexpected error: {e}");
            }
        }

        public static void SetFolderAttributeNormal(string path, Action<string> errLog = null)
        {
            try
            {
                // Uses the same File.SetAttributes call as the file variant.
                File.SetAttributes(path, FileAttributes.Normal);
            }
            catch (Exception e)
            {
                errLog?.Invoke($"SetFolderAttributeNormal {path}, unexpected error: {e}");
            }
        }

        public static void SetFileOrFolderAttributeNormal(string path, Action<string> errLog = null)
        {
            try
            {
                var res = GetFileType(path, errLog);
                switch (res)
                {
                    case FileTypeResult.File:
                        SetFileAttributeNormal(path, errLog);
                        break;
                    case FileTypeResult.Folder:
                        SetFolderAttributeNormal(path, errLog);
                        break;
                    default:
                        errLog?.Invoke("SetFileOrFolderAttributeNormal " + path + " error. Can\'t get file type");
                        break;
                }
            }
            catch (Exception e)
            {
                errLog?.Invoke($"SetFileOrFolderAttributeNormal {path}, unexpected error: {e}");
            }
        }

        public static bool IsFileLocked(string path, Action<string> errLog = null)
        {
            try
            {
                var info = new FileInfo(path);
                // FileShare.None asks for exclusive access, so the open fails with an IOException
                // while another handle is open on the file; a successful open is closed at once
                // and means not locked.
                using (var stream = info.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                    return false;
            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // they must be caught before it; this is why a missing path counts as not locked
                // rather than locked.
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (Exception e)
            {
                // Other failures, such as denied access, are logged and fall through to return
                // false.
                errLog?.Invoke($"IsFileLocked {path}, unexpected error: {e}");
            }

            return false;
        }
    }
}
