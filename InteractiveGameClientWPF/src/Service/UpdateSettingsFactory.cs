/*
 * Keeps two process-wide settings snapshots in static fields. One is built from a versions
 * document downloaded from the URL that HerokuHelper supplies. The other is loaded from
 * external_tools.json in the app's settings folder and written back to it. The stored snapshot is
 * meant to be loaded once with GetStoredUpdateSettings, changed in memory with
 * UpdateStoredToolVersion, then persisted with SaveStoredUpdateSettings. A single-slot semaphore
 * serializes assignment of both snapshots and the stored edits and saves, and UpdateSettings falls
 * back to empty defaults on missing or malformed JSON.
 */
using HelperIO;
using HelperIO.Progress;
using InteractiveGameClientWPF.Extension;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Service
{
    /// <summary>
    /// One external tool entry, stored under an id in the externalTools map; ToString joins the
    /// version, URL and hash with ", ".
    /// </summary>
    public class ThirdPartyToolVersion
    {
        public string Version { get; set; }
        public string URL { get; set; }
        public string ExeMD5 { get; set; }

        public override string ToString()
        {
            return new System.Text.StringBuilder()
                .Append($"{Version}, ")
                .Append($"{URL}, ")
                .Append($"{ExeMD5}")
                .ToString();
        }
    }

    public abstract class UpdateSettingsFactory
    {
        /// <summary>
        /// Initial and maximum count are both 1, so only one holder at a time; it is not reentrant,
        /// so code holding it must not call a method that waits on it again.
        /// </summary>
        private static readonly SemaphoreSlim asyncLocker = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Null until a download attempt has finished, so GetActualUpdateSettings can return null
        /// before then.
        /// </summary>
        private static IUpdateSettings actualSettings;
        private static IUpdateSettings storedSettings;

        private const string STORED_SETTINGS_FILE_NAME = "external_tools.json";
        private static async Task InitSettings(string data)
        {
            try
            {
                await UpdateSettingsFactory.asyncLocker.WaitAsync();
                UpdateSettingsFactory.actualSettings = new UpdateSettings(data);
            }
            finally
            {
                UpdateSettingsFactory.SafeReleaseAsyncLocker();
            }
        }

        private static async Task InitStoredSettings(string data)
        {
            try
            {
                await UpdateSettingsFactory.asyncLocker.WaitAsync();
                UpdateSettingsFactory.storedSettings = new UpdateSettings(data);
            }
            finally
            {
                UpdateSettingsFactory.SafeReleaseAsyncLocker();
            }
        }

        /// <summary>
        /// Handed to HelperUpdater.DownloadFile, which supplies the stream; it reads the whole
        /// stream as text and builds actualSettings from it.
        /// </summary>
        private static async Task VersionsDownloadFinished(Stream stream)
        {
            using (StreamReader sr = new StreamReader(stream))
            {
                await UpdateSettingsFactory.InitSettings(await sr.ReadToEndAsync());
            }
        }

        /// <summary>
        /// SemaphoreSlim.Release throws when the count is already at its maximum. Logging that here
        /// keeps a finally block from replacing an earlier exception with it.
        /// </summary>
        private static void SafeReleaseAsyncLocker()
        {
            try
            {
                UpdateSettingsFactory.asyncLocker.Release();
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Release async locker {e}");
            }
        }

        public static async Task<IUpdateSettings> DownloadAndInitActualSettings()
        {
            try
            {
                // Apart from the fallbacks below, actualSettings is assigned only through the
                // VersionsDownloadFinished callback.
                HelperUpdater.DownloadState downloadState = await HelperUpdater.DownloadFile(await HerokuHelper.GetVersionsUrl(), UpdateSettingsFactory.VersionsDownloadFinished, HelperLog.LogWithConsole, null, true, 30);

                // Unsuccessful, but not error. Init default settings over internal
                if (downloadState == HelperUpdater.DownloadState.error)
                {
                    HelperLog.LogWithConsole($"GetUpdateSettings result: {downloadState}");
                    // An empty string deserializes to null, so UpdateSettings falls back to
                    // defaults: empty maps and empty URL strings.
                    await UpdateSettingsFactory.InitSettings("");
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GetUpdateSettings unexpected error: {e}");
                // Any exception, including one from fetching the versions URL, also ends in
                // default settings instead of reaching the caller.
                await UpdateSettingsFactory.InitSettings("");
            }

            return UpdateSettingsFactory.actualSettings;
        }

        public static IUpdateSettings GetActualUpdateSettings()
        {
            return UpdateSettingsFactory.actualSettings;
        }

        public static async Task<IUpdateSettings> GetOrDownloadActualUpdateSettings()
        {
            // Downloads only while the field is null; once any attempt, fallback included, has set
            // it, later calls return the cached object.
            if (UpdateSettingsFactory.actualSettings == null)
            {
                await DownloadAndInitActualSettings();
            }

            return UpdateSettingsFactory.actualSettings;
        }

        private static string StoredSettingsPath
        {
            get
            {
                return HelperUpdater.GetAppPath(HelperUpdater.NameSettingsFolder, STORED_SETTINGS_FILE_NAME);
            }
        }

        public async static Task<IUpdateSettings> GetStoredUpdateSettings()
        {
            // Cached after the first load, so edits made through UpdateStoredToolVersion are not
            // lost by rereading the file.
            if (UpdateSettingsFactory.storedSettings != null) return UpdateSettingsFactory.storedSettings;

            try
            {
                // A missing file gives default settings.
                if (!File.Exists(UpdateSettingsFactory.StoredSettingsPath))
                {
                    await UpdateSettingsFactory.InitStoredSettings("");
                }
                else
                {
                    using (StreamReader sr = new StreamReader(UpdateSettingsFactory.StoredSettingsPath))
                    {
                        await UpdateSettingsFactory.InitStoredSettings(await sr.ReadToEndAsync());
                    }
                }
            }
            catch (Exception e)
            {
                // A failed read also yields defaults instead of an exception.
                HelperLog.LogWithConsole($"GetStoredUpdateSettings unexpected error: {e}");
                await UpdateSettingsFactory.InitStoredSettings("");
            }

            return UpdateSettingsFactory.storedSettings;
        }

        public async static Task UpdateStoredToolVersion(string id, ThirdPartyToolVersion info)
        {
            try
            {
                await asyncLocker.WaitAsync();

                // Lets a tool version be recorded even if GetStoredUpdateSettings was never
                // called. The entry then starts from defaults, and a later save replaces the file
                // with only what is in memory.
                if (UpdateSettingsFactory.storedSettings == null)
                {
                    UpdateSettingsFactory.storedSettings = new UpdateSettings("");
                }

                // Only the settings folder is created here; nothing is written until
                // SaveStoredUpdateSettings runs.
                HelperUpdater.CreateDirectory(HelperUpdater.GetAppPath(HelperUpdater.NameSettingsFolder), HelperLog.Log);

                UpdateSettingsFactory.storedSettings.SetThirdPartyToolVersionData(id, info);
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so callers cannot tell whether the entry was
                // recorded.
                HelperLog.LogWithConsole($"UpdateStoredToolVersion unexpected error: {e}");
            }
            finally
            {
                SafeReleaseAsyncLocker();
            }
        }

        public async static Task SaveStoredUpdateSettings()
        {
            if (UpdateSettingsFactory.storedSettings == null) return;

            try
            {
                await asyncLocker.WaitAsync();

                HelperUpdater.CreateDirectory(HelperUpdater.GetAppPath(HelperUpdater.NameSettingsFolder), HelperLog.Log);

                string json = UpdateSettingsFactory.storedSettings.GetSettingsJson();

                // StreamWriter opened on a path overwrites any existing file, so the file ends up
                // holding the whole serialized snapshot.
                using (StreamWriter sw = new StreamWriter(StoredSettingsPath))
                {
                    await sw.WriteAsync(json);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"SaveStoredUpdateSettings unexpected error: {e}");
            }
            finally
            {
                SafeReleaseAsyncLocker();
            }
        }
    }

    public class UpdateSettings : IUpdateSettings
    {
        private readonly UpdateSettings.Settings data;

        public UpdateSettings(string json)
        {
            try
            {
                // JSON properties that are absent keep the Settings field initializers, but a
                // property explicitly set to null becomes null, so the accessors below check
                // externalTools for null.
                this.data = Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateSettings.Settings>(json) ?? new UpdateSettings.Settings();
            } 
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"UpdateSettings error {e}");
                this.data = new UpdateSettings.Settings();
            }
        }

        public string GetGameModUrl(string game)
        {
            try
            {
                // A missing or null key makes the indexer throw; the catch turns that into a null
                // result and a log line.
                return this.data.modUrls[game];
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GetGameModUrl error {e}. Game {game}");
                return null;
            }
        }

        public string GetAppUrl()
        {
            return this.data.appUrl;
        }

        public string GetAppVersionUrl()
        {
            return this.data.appVersionUrl;
        }

        public string GetGameModVersionsUrl()
        {
            return this.data.modsVersionsUrl;
        }

        public string GetSettingsJson()
        {
            // The field names of Settings become the JSON property names, written indented, in the
            // same shape the constructor reads back.
            return JsonConvert.SerializeObject(this.data, Formatting.Indented);
        }

        /// <summary>
        /// Returns null, with a log line, for a null or empty id, a null map or an unknown id.
        /// </summary>
        public ThirdPartyToolVersion GetThirdPartyToolVersionData(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                HelperLog.LogWithConsole("GetTrirdPatyToolVersionData null / empty id");
                return null;
            }

            if (this.data.externalTools == null)
            {
                HelperLog.LogWithConsole("GetTrirdPatyToolVersionData null storage");
                return null;
            }

            if (this.data.externalTools.ContainsKey(id))
            {
                return this.data.externalTools[id];
            }

            HelperLog.LogWithConsole("GetTrirdPatyToolVersionData Id " + id + " not found");

            return null;
        }

        public void SetThirdPartyToolVersionData(string id, ThirdPartyToolVersion tool)
        {
            // A null id is ignored because Dictionary rejects null keys; an existing id is
            // overwritten, not duplicated.
            if (id == null) return;

            if (this.data.externalTools == null)
            {
                this.data.externalTools = new Dictionary<string, ThirdPartyToolVersion>() { { id, tool } };
                return;
            }

            this.data.externalTools[id] = tool;
        }

        /// <summary>
        /// Its fields are public, so Newtonsoft.Json reads and writes them even though the class
        /// itself is private.
        /// </summary>
        private class Settings
        {
            public Dictionary<string, string> modUrls = new Dictionary<string, string>();
            public Dictionary<string, ThirdPartyToolVersion> externalTools = new Dictionary<string, ThirdPartyToolVersion>();
            public string appUrl = String.Empty;
            public string appVersionUrl = String.Empty;
            public string modsVersionsUrl = String.Empty;
        }
    }
}
