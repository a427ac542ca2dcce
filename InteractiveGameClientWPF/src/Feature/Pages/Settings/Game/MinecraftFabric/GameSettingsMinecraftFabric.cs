/*
 * Minecraft Fabric settings. The model overrides the version-list base to turn off constructed
 * events and modes and to return the same fixed test-heal commands for every event. The view model
 * opens the pack_mc_fabric folder on request and unpacks pack_mc_fabric.zip in the background when
 * the game is picked on the wheel. It follows the Hytale flow but has no session step.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.Game.MinecraftFabric
{
    class GameSettingsFabricModel : GameSettingsModelVersionList
    {
        public GameSettingsFabricModel(HelperIO.GameNames name, string defaultVersionId, string defaultOldVersionId, Dictionary<string, VersionInfo> versions) : base(name, defaultVersionId, defaultOldVersionId, versions)
        {
        }

        public override bool UseConstructEvents()
        {
            return false;
        }

        public override bool SupportsModes()
        {
            return false;
        }

        public override string GetSelectedModeId()
        {
            // Empty because SupportsModes returns false, so there is no mode to name.
            return "";
        }

        /// <summary>
        /// eventId is ignored. Every event gives a tellraw message, a drink sound and an instant
        /// health effect, with the %target_players% and %target% placeholders left in the strings.
        /// </summary>
        public override string[] GetEventCommands(string eventId)
        {
            return
            [
                "/tellraw %target_players% {\"text\":\"[Chaos Tricks] test heal\",\"color\":\"white\"}",
                "/playsound minecraft:entity.generic.drink player %target% ~ ~ ~ 0.75 1 0.75",
                "/effect give %target% minecraft:instant_health 1 50",
            ];
        }

        public override string GetEventNotifyText(string eventId)
        {
            // No notify text for any event id.
            return "";
        }
    }

    class GameSettingsFabricVM : GameSettingsVersionListVM
    {
        public GameSettingsFabricVM(GameSettingsModel gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
        }

        protected override async Task InternalOpenModFolder()
        {
            string originalModPacksFolder = HelperUpdater.GetAppPath(HelperUpdater.NameModPacksFolder);
            string mcModFolder = Path.Combine(originalModPacksFolder, "pack_mc_fabric");

            if (await DirectoryUtility.DirExistsSafe(mcModFolder))
            {
                UserHelper.SafeOpenFolderInExplorer(mcModFolder);
            }
            else
            {
                HelperLog.LogWithConsole($"{this.Name} can't find game pack folder");
                ErrorUI?.Invoke(HelperUI.Lang.Instance.UnexpectedRuntimeError.Trans);
            }
            // Holds the task one second after either branch.
            await Task.Delay(1000);
        }

        protected override void InternalOnSelectedByWheel()
        {
            // Not awaited; the archive is unpacked when it is not yet unpacked or its hash has
            // changed.
            Task.Run(async () =>
            {
                var packs = ServiceProvider.GetInstance().GetModPacksService();
                if (await packs.IsPackFileUnpackedSafe("pack_mc_fabric.zip") == false
                    || packs.IsPackHashChanged("pack_mc_fabric.zip"))
                {
                    HelperLog.LogWithConsole($"Unpack mods pack for {Name}");
                    await packs.UnpackModPackSafe("pack_mc_fabric.zip");
                }
            });
        }
    }
}
