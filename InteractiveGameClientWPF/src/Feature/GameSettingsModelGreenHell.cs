using System;
using System.Collections.Generic;
using System.IO;

using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Green Hell model whose uninstall first restores the original core module from its .bak copy.
    /// </summary>
    public class GameSettingsModelGreenHell : GameSettingsModelVersionListValidateExe
    {
        #region ctor
        public GameSettingsModelGreenHell(GameNames name, string defaultVersionId, string defaultOldVersionId, Dictionary<string, VersionInfo> versions) : base (name, defaultVersionId, defaultOldVersionId, versions)
        {
        }
        #endregion

        // button restore
        public override void Uninstall(Action<string> errorUI = null, bool runMetric = true)
        {
            try
            {
                string installPath = SettingsData.InstallPath;
                // With no valid install path or no .bak file, the file restore is skipped entirely
                // and only base uninstall runs.
                if (IsValidDirectory(installPath))
                {
                    string file = Path.Combine(installPath, "GH_Data", "Managed", "UnityEngine.CoreModule.dll");
                    string afterOriginalFile = Path.Combine(installPath, "GH_Data", "Managed", "UnityEngine.CoreModule.dll.bak");

                    if(File.Exists(afterOriginalFile))
                    {
                        HelperLog.LogWithConsole("GameSettingsModelGreenHell->Uninstall found bak file, try to restore.");
                        // The modded file is deleted first because File.Move throws when the target
                        // already exists.
                        if(File.Exists(file)) File.Delete(file);
                        File.Move(afterOriginalFile, file);
                    }
                }
            }
            catch(Exception ex)
            {
                HelperLog.LogWithConsole($"GameSettingsModelGreenHell->Uninstall error: {ex}");
                errorUI?.Invoke(Lang.Instance.ModUninstallRestoreOriginalError.Trans);
            } 

            // Reached after a successful or skipped restore or after a logged restore error, so the base
            // uninstall still runs even if the restore failed.
            base.Uninstall(errorUI, runMetric: true);
        }
    }
}
