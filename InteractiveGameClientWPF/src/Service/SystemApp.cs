/*
 * Finds the install paths of applications from the Windows Uninstall registry keys under the
 * current user and the local machine. It caches a case-insensitive map from DisplayName to
 * InstallLocation for cacheTimeInSec seconds. A SemaphoreSlim(1,1) serializes loads, so concurrent
 * callers wait and then share one freshly loaded dictionary. Reloads replace the dictionary
 * reference rather than editing the old one. For the same name, the local-machine entry wins over
 * the current-user entry.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static HelperIO.HelperLog;

namespace InteractiveGameClientWPF.Service
{
    public class SystemApp: ISystemApp
    {
        /// <summary>
        /// Allows one loader at a time and can be awaited, unlike a lock statement.
        /// </summary>
        readonly SemaphoreSlim asyncLocker;
        readonly int cacheTimeInSec;
        Dictionary<string, string> appsSystemInfo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Unix seconds of the last load. It starts at 0, so the first lookup always loads.
        /// </summary>
        long lastLoadTimeInSec;

        public SystemApp(int cacheTimeInSec = 60)
        {
            try
            {
                this.cacheTimeInSec = cacheTimeInSec;
                asyncLocker = new SemaphoreSlim(1, 1);
            }
            catch (Exception ex)
            {
                LogWithConsole($"SystemApp init error: {ex}");
            }
        }

        protected void SafeReleaseAsyncLocker()
        {
            try
            {
                asyncLocker.Release();
            }
            catch (Exception ex)
            {
                LogWithConsole($"SystemApp release async locker error: {ex}");
            }
        }

        /// <summary>
        /// Errors on a single key or branch are swallowed and that entry is skipped. Only entries
        /// with non-blank DisplayName and InstallLocation are kept. A later duplicate name
        /// overwrites an earlier one, so the WOW6432Node path wins over the first path.
        /// </summary>
        protected Dictionary<string, string> GetAppsInfoFromBranch(RegistryKey rootBranch, List<string> registyKeys)
        {
            var ret = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string registyKeyName in registyKeys)
            {
                try
                {
                    using (RegistryKey registryKey = rootBranch.OpenSubKey(registyKeyName))
                    {
                        if (registryKey is null)
                            continue;

                        string[] subKeyNames = registryKey.GetSubKeyNames();
                        foreach (string keyName in subKeyNames)
                        {
                            using (var subKey = registryKey.OpenSubKey(keyName))
                            {
                                try
                                {
                                    string displayName = Convert.ToString(subKey.GetValue("DisplayName"));
                                    string displayPath = Convert.ToString(subKey.GetValue("InstallLocation"));
                                    if (string.IsNullOrWhiteSpace(displayName) || string.IsNullOrWhiteSpace(displayPath))
                                        continue;
                                    ret[displayName] = displayPath;
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

            return ret;
        }

        protected Task<Dictionary<string, string>> GetAppListFromBranchTask(RegistryKey rootBranch, List<string> registryKeys)
        {
            // Runs the registry scan on a pool thread so the caller's thread is not held up.
            return Task.Run(() => GetAppsInfoFromBranch(rootBranch, registryKeys));
        }

        protected async virtual Task<Dictionary<string, string>> GetAppsSystemInfo()
        {
            var registryKeys = new List<string>
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", // 64 bit
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", // 32 bit
            };
            // Both hives are opened in the 64-bit view, and the 32-bit entries are reached through
            // the explicit WOW6432Node path.
            var userAppsBranch = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            var systemAppsBranch = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

            var userApps = await GetAppListFromBranchTask(userAppsBranch, registryKeys);
            var systemApps = await GetAppListFromBranchTask(systemAppsBranch, registryKeys);

            // The merge goes into the user dictionary, so local-machine values replace user values
            // that share a case-insensitive name.
            systemApps.ToList().ForEach(item =>
            {
                userApps[item.Key] = item.Value;
            });

            lastLoadTimeInSec = DateTimeOffset.Now.ToUnixTimeSeconds();
            return userApps;
        }

        protected virtual bool NeedUpdateCache()
        {
            // Example: loaded at 1000 with a cache of 60, a reload happens only when now > 1060,
            // that is from second 1061.
            return DateTimeOffset.Now.ToUnixTimeSeconds() > (lastLoadTimeInSec + cacheTimeInSec);
        }

        public async Task<string> GetAppInstalledPath(List<string> names)
        {
            // The list is taken again after waiting, so a load that ran meanwhile is searched; a
            // reload swaps in a new dictionary instead of changing the old one.
            var list = appsSystemInfo;
            try
            {
                LogConsole($"SystemApp GetAppInstalledPath task {string.Join(",", names)}");
                await asyncLocker.WaitAsync();
                if (NeedUpdateCache())
                {
                    appsSystemInfo = await GetAppsSystemInfo();
                }
                list = appsSystemInfo;
            }
            finally
            {
                SafeReleaseAsyncLocker();
            }

            LogConsole($"SystemApp GetAppInstalledPath task ended");

            // Names are tried in order and the first one found wins. An empty string means none
            // matched.
            foreach (string name in names)
            {
                if (list.ContainsKey(name))
                {
                    return list[name];
                }
            }

            return "";
        }

        public async Task<bool> IsAppInstalled(List<string> names)
        {
            LogConsole($"SystemApp IsAppInstalled task {string.Join(",", names)}");
            string installedPath = await GetAppInstalledPath(names);
            return !string.IsNullOrWhiteSpace(installedPath);
        }

        /// <summary>
        /// lastLoadTimeInSec is left unchanged, so lookups see the empty map until the cache time
        /// runs out or LoadInstalledAppList runs.
        /// </summary>
        public void ClearCache()
        {
            appsSystemInfo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reloads regardless of cache age and resets the load time. It waits on the same semaphore
        /// as lookups.
        /// </summary>
        public async Task LoadInstalledAppList()
        {
            try
            {
                LogConsole($"SystemApp LoadInstalledAppList task");
                await asyncLocker.WaitAsync();
                appsSystemInfo = await GetAppsSystemInfo();
            }
            finally
            {
                SafeReleaseAsyncLocker();
            }

            LogConsole($"SystemApp LoadInstalledAppList task ended");
        }
    }

}
