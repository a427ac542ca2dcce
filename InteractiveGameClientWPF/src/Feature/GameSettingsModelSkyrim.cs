/*
 * Game settings model that edits the game's user files around install and launch and builds this
 * game's event string. Install runs the base install, then turns on logging flags in the user ini
 * file and ensures an entry in Plugins.txt; RunGame repeats the plugin step before every launch.
 * PrepareThirdPartyToolFiles copies a skse64_ tool folder into a prepared folder. The nested
 * generator reads a ParametersModelSkyrim from FactoryModParameters or falls back to fixed
 * defaults.
 */
using EventsIO;
using EventsIO.Interfaces;
using HelperIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsModelSkyrim : GameSettingsModelVersionListValidateExe
    {
        /// <summary>
        /// May be null or may return null; either way the generator uses its built-in defaults.
        /// </summary>
        public Func<ParametersModelSkyrim> FactoryModParameters { get; set; }

        public GameSettingsModelSkyrim(GameNames name,
            string defaultVersionId,
            string defaultOldVersionId,
            Dictionary<string, VersionInfo> versions) :
            base(name, defaultVersionId, defaultOldVersionId, versions)
        {
            HelperLog.LogConsole($"{nameof(GameSettingsModelSkyrim)} name={Name}");
        }

        public override IEventsGenerator GetEventsGenerator()
        {
            return new SkyrimGenerator(FactoryModParameters?.Invoke());
        }

        private void SetEnabledLogs()
        {
            // Declared before the try so the directory-not-found message can include it; it is
            // still empty there if GetUserGamePath is what threw.
            string path = "";
            try
            {
                path = UserHelper.GetUserGamePath("Skyrim Special Edition");
                var iniPath = Path.Combine(path, "Skyrim.ini");
                AccessControlHelper.SetFileFullAccess(iniPath, HelperLog.LogWithConsole);
                var text = File.ReadAllText(iniPath);
                // Only exact key=0 spellings change; a key already at 1, written with spaces, or
                // absent is left as is, so repeating the call changes nothing further.
                text = text.Replace("bEnableLogging=0", "bEnableLogging=1").
                    Replace("bEnableTrace=0", "bEnableTrace=1").
                    Replace("bLoadDebugInformation=0", "bLoadDebugInformation=1");
                File.WriteAllText(iniPath, text);
            }
            catch (DirectoryNotFoundException)
            {
                HelperLog.LogWithConsole($"Skyrim SetEnabledLogs warning: directory not found '{path}'");
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"Skyrim SetEnabledLogs error: {ex}");
            }
        }

        private void SetEnabledPlugin()
        {
            try
            {
                var path = UserHelper.GetUserLocalAppDataPath("Skyrim Special Edition");
                var filePath = Path.Combine(path, "Plugins.txt");
                // Folder and empty file are created when missing, so the read below does not fail
                // for a missing file.
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                if (!File.Exists(filePath))
                {
                    // SetFolderFullAccess runs only when the file is being created;
                    // SetFileFullAccess below runs on every call.
                    AccessControlHelper.SetFolderFullAccess(path, HelperLog.LogWithConsole);
                    File.Create(filePath).Close();
                }

                AccessControlHelper.SetFileFullAccess(filePath, HelperLog.LogWithConsole);
                var text = File.ReadAllText(filePath);
                var needLine = "*MireZa.esp";
                // The substring check keeps the call repeated before each launch from adding the
                // entry twice; newlines on both sides keep it on its own line even without a
                // trailing newline in the file.
                if (!text.Contains(needLine))
                    File.AppendAllText(filePath, $"{Environment.NewLine}{needLine}{Environment.NewLine}");
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"Skyrim SetEnabledPlugin error: {ex}");
            }
        }

        private string GetDirNameSKSE(string path)
        {
            // Returns the first subfolder name starting with skse64_ in the order the file system
            // lists them, or null when none matches; a missing toolDir throws from GetDirectories.
            foreach (var smth in Directory.GetDirectories(path))
            {
                var info = new DirectoryInfo(smth);
                if (info.Name.StartsWith("skse64_"))
                    return info.Name;
            }

            return null;
        }

        public override string PrepareThirdPartyToolFiles(string id, string toolDir)
        {
            var dirSkse = GetDirNameSKSE(toolDir);
            if (dirSkse == null) return null;
            var dirSkseFull = Path.Combine(toolDir, dirSkse);
            var dirNew = Path.Combine(toolDir, "prepared");
            HelperUpdater.CreateDirectory(dirNew);
            HelperUpdater.CopyDirFiles(dirSkseFull, dirNew, log: HelperLog.Log);
            // The Data subtree is copied separately with an ignore rule for directories named
            // Source.
            HelperUpdater.CopyDir(Path.Combine(dirSkseFull, "Data"), Path.Combine(dirNew, "Data"),
                isIgnoreDir: name => name == "Source", log: HelperLog.Log);
            return dirNew;
        }

        public override async Task Install(string installPath, System.Action<string> errorUI = null)
        {
            // File edits run only after the base install completes; if it throws, neither file is
            // touched.
            await base.Install(installPath, errorUI);
            SetEnabledLogs();
            SetEnabledPlugin();
        }

        public override void RunGame(System.Action<string> errorUI)
        {
            SetEnabledPlugin();
            base.RunGame(errorUI);
        }

        private class SkyrimGenerator : EventsGenerator
        {
            private readonly ParametersModelSkyrim modParameter;

            public SkyrimGenerator(ParametersModelSkyrim modParameter)
            {
                this.modParameter = modParameter;
            }

            public override string Generate()
            {
                string summonsType;
                string EffectsType;
                int minPower;
                int maxPower;
                bool isSaveModeAutomatic;
                if (modParameter != null)
                {
                    summonsType = modParameter.EventsPower;
                    EffectsType = modParameter.EffectsType;
                    // TryParse leaves userCost at 0 for a missing or non-numeric cost. Example:
                    // cost 50 with limit 100 gives ForceSave 0; with the default limit 0, any
                    // non-negative or unparsable cost gives 1.
                    int.TryParse(data.Cost, out int userCost);
                    isSaveModeAutomatic = modParameter.IsSaveOnTriggerEvent &&
                                          userCost >= modParameter.AutosaveCostLimit;
                    minPower = modParameter.MinEventPower;
                    maxPower = modParameter.MaxEventPower;
                }
                else
                {
                    EffectsType = ParametersModelSkyrim.DefaultEffectsType;
                    summonsType = HelperUI.ComboBoxDifficultyConverter.DefaultDifficultyValue;
                    // Without parameters, ForceSave is always 1.
                    isSaveModeAutomatic = true;
                    minPower = ParametersModelSkyrim.DefaultMinEventPower;
                    maxPower = ParametersModelSkyrim.DefaultMaxEventPower;
                }

                // base.Generate() and the cost are read before data is replaced with a fresh
                // EventsData; reversing the order would build from the empty instance.
                StringBuilder encodeBuilder = new StringBuilder(base.Generate());
                data = new EventsData();
                var force = isSaveModeAutomatic ? "1" : "0";
                return encodeBuilder.
                    Append($"{encoderParams.ClientAppSep}Summons{encoderParams.ClientAppEqual}{summonsType}").
                    Append($"{encoderParams.ClientAppSep}ForceSave{encoderParams.ClientAppEqual}{force}").
                    Append($"{encoderParams.ClientAppSep}EffectsType{encoderParams.ClientAppEqual}{EffectsType}").
                    Append($"{encoderParams.ClientAppSep}MinPower{encoderParams.ClientAppEqual}{minPower}").
                    Append($"{encoderParams.ClientAppSep}MaxPower{encoderParams.ClientAppEqual}{maxPower}").
                    ToString();
            }
        }
    }
}
