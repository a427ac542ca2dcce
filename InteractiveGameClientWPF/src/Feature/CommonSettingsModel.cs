/*
 * Keeps app-wide settings in two files in the app settings folder: plain indented JSON for
 * CommonAppSettings and an encoded JSON string for EncryptedAppSettigns. Init must run before the
 * data properties or send methods are used. It loads both files, keeps the previous run's version,
 * stamps the current version, moves the GUID into the encoded store if that store has none, and
 * saves. Save and Load each hold one lock across both files, so a plain/encoded pair is handled
 * together. Missing files yield default objects.
 */
namespace InteractiveGameClientWPF.Feature
{
    using Extension;
    using HelperIO;
    using HelperUI;
    using Newtonsoft.Json;
    using Service;
    using StreamerConfigUtility.Interfaces;
    using System;
    using System.IO;
    using System.Threading.Tasks;


    /// <summary>
    /// Object stored common data for hole app
    /// </summary>
    public class CommonSettingsModel : ISettings
    {
        /// <summary>
        /// Null until Load runs. Load always leaves it non-null.
        /// </summary>
        internal CommonAppSettings SettingsData { get; private set; }

        internal EncryptedAppSettigns EncryptedSettingsData { get; private set; }

        public string SettingsFileName => "common.json";
        public string EncryptedSettingsFileName => "common_sec.json";

        /// <summary>
        /// Captured in Init before the stored value is overwritten with the running version.
        /// </summary>
        public string StoredLastExecutedAppVersion { get; set; }

        /// <summary>
        /// Shared by Save and Load. SaveEnc and LoadEnc are only called while it is held.
        /// </summary>
        readonly object locker = new object();

        public CommonSettingsModel()
        {
            HelperLog.LogConsole("CommonSettingsModel");
        }

        public void Init()
        {
            HelperLog.LogConsole("CommonSettingsModel->Init");

            Load();

            // Must be read before the next statement replaces LastExecutedAppVersion.
            StoredLastExecutedAppVersion = SettingsData.LastExecutedAppVersion;

            // update LastExecutedAppVersion
            SettingsData.LastExecutedAppVersion = AppSettingsProvider.GetInstance().AppVersion.Version;

            // move GUID
            if (string.IsNullOrEmpty(EncryptedSettingsData.GUID))
            {
                // Migration step: the GUID is copied to the encoded store and blanked in the plain
                // one, so after Save it lives only in the encoded file.
                EncryptedSettingsData.GUID = SettingsData.GUID;
                SettingsData.GUID = "";
            }

            // save changes
            Save();
        }

        /// <summary>
        /// Only changes memory. The new token persists only when Save is called afterwards.
        /// </summary>
        public void ResetGUID()
        {
            EncryptedSettingsData.GUID = FactoryUniqueToken.CreateUniqueToken();
        }

        ///<inheritdoc/>
        public void Save()
        {
            lock (locker)
            {
                try
                {
                    // Save common
                    string settingsPath = HelperUpdater.GetAppPath(new[] { HelperUpdater.NameSettingsFolder });
                    string fullPath = Path.Combine(settingsPath, SettingsFileName);

                    HelperUpdater.CreateDirectory(settingsPath, (e) => HelperLog.Log(e));
                    AccessControlHelper.SetFileFullAccess(fullPath, HelperLog.LogWithConsole);

                    string json = JsonConvert.SerializeObject(SettingsData, Formatting.Indented);

                    using (StreamWriter sw = new StreamWriter(fullPath))
                    {
                        sw.Write(json);
                    }
                }
                catch (Exception e)
                {
                    // A failure writing the plain file is logged and does not stop the encoded
                    // file from being written.
                    HelperLog.LogWithConsole($"CommonSettingsModel save error: {e}");
                }

                //Save encrypted
                SaveEnc();
            }
        }

        private void SaveEnc()
        {
            try
            {
                string settingsPath = HelperUpdater.GetAppPath(new[] { HelperUpdater.NameSettingsFolder });
                string fullPath = Path.Combine(settingsPath, EncryptedSettingsFileName);

                HelperUpdater.CreateDirectory(settingsPath, (e) => HelperLog.Log(e));
                AccessControlHelper.SetFileFullAccess(fullPath, HelperLog.LogWithConsole);

                // Encode is applied to compact JSON. LoadEnc reverses this with Decode before
                // deserializing.
                string json = EncryptHelper.Encode(JsonConvert.SerializeObject(EncryptedSettingsData));

                using (StreamWriter sw = new StreamWriter(fullPath))
                {
                    sw.Write(json);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"CommonSettingsModel save enc error: {e}");
            }
        }

        ///<inheritdoc/>
        public void Load()
        {
            lock (locker)
            {
                try
                {
                    string fullPath = HelperUpdater.GetAppPath(new[] { HelperUpdater.NameSettingsFolder, SettingsFileName });

                    AccessControlHelper.SetFileFullAccess(fullPath, HelperLog.LogWithConsole);

                    using (StreamReader sr = new StreamReader(fullPath))
                    {
                        string json = sr.ReadToEnd();
                        SettingsData = JsonConvert.DeserializeObject<CommonAppSettings>(json);
                    }
                }
                catch (FileNotFoundException) { }
                catch (DirectoryNotFoundException) { }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"CommonSettingsModel load error: {e}");
                }

                // Also covers a file containing the JSON literal null.
                if (SettingsData is null)
                {
                    SettingsData = new CommonAppSettings("ENGLISH", "", ComplexVM.ProgramVersion, true);
                }

                // load encrypted
                LoadEnc();
            }
        }

        private void LoadEnc()
        {
            try
            {
                string fullPath = HelperUpdater.GetAppPath(new[] { HelperUpdater.NameSettingsFolder, EncryptedSettingsFileName });
                AccessControlHelper.SetFileFullAccess(fullPath, HelperLog.LogWithConsole);

                using (StreamReader sr = new StreamReader(fullPath))
                {
                    string json = EncryptHelper.Decode(sr.ReadToEnd());
                    EncryptedSettingsData = JsonConvert.DeserializeObject<EncryptedAppSettigns>(json);
                }
            }
            catch (FileNotFoundException) { }
            catch (DirectoryNotFoundException) { }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"CommonSettingsModel load error: {e}");
            }

            // Reached as well when decoding or parsing failed, so a corrupt encoded file yields an
            // empty settings object.
            if (EncryptedSettingsData is null)
            {
                EncryptedSettingsData = new EncryptedAppSettigns();
            }
        }

        public void SendChatSettings()
        {
            // Reads both data objects, so Init or Load must already have run.
            var _flag = SettingsData.IsExtensionChatEnabled;
            var _guid = EncryptedSettingsData.GUID;
            var _locale = Lang.Instance.CurrentLangJsonKey;

            HelperLog.LogWithConsole($"SendChatSettings: {_flag}, {_locale}");

            // Fire-and-forget: the method returns before the request finishes, and errors only
            // reach the log.
            HerokuHelper.SendAppChatSettings(_guid, _locale, _flag).FireAndForgetSafeAsync((e) => HelperLog.Log(e));
        }

        public async Task SendAppNeedAutoInstallExt()
        {
            // Awaited, unlike SendChatSettings, so the caller sees any exception.
            await HerokuHelper.SendAppNeedAutoInstallExtSettings(EncryptedSettingsData.GUID, SettingsData.IsSpecialEnableInstallExt);
        }
    }
}
