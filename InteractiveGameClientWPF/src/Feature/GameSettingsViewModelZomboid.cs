/*
 * Clears the events file of the game named in the model after integration starts on the first
 * platform and again when integration stops, each time before the base logic runs. The clearing
 * runs on a thread-pool task and logs any exception instead of throwing, so the base start and
 * stop logic still runs after a failed clear. Both install path and install button are reported as
 * hidden.
 */
using HelperIO;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Модель данных для динамического представления для главной формы окна программы
    /// </summary>
    public class GameSettingsViewModelZomboid : GameSettingsSteamModVM
    {
        public GameSettingsViewModelZomboid(GameSettingsModel gameModel, Action<string> errorUI = null)
            : base(gameModel, errorUI)
        {
            HelperLog.LogConsole("GameSettingsViewModelZomboid");
        }

        protected override async Task AfterStartingIntegration_OnFirstPlatform()
        {
            await Task.Run(ClearEventsFile);
            await base.AfterStartingIntegration_OnFirstPlatform();
        }

        protected override async Task InternalStopIntegration(Service.EventSource.IntegrationEventSource.Platform platform, GameNames game)
        {
            await Task.Run(ClearEventsFile);
            await base.InternalStopIntegration(platform, game);
        }

        private void ClearEventsFile()
        {
            try
            {
                // Only a sender that is a FileSender has an events file to clear; for any other
                // sender the cast yields null and nothing is done.
                var gameInfo = Service.GameInfoProvider.GetInstance().GetGameInfo(this.model.NameEnum);
                (gameInfo.GetEventSender() as FileSender)?.ClearEventsFile(gameInfo);
            }
            catch (Exception err)
            {
                HelperLog.LogWithConsole($"GameSettingsViewModelZomboid->ClearEventsFile error: {err}");
            }
        }

        public override bool HideInstallingPath { get => true; }
        public override bool HideInstallingButton { get => true; }
    }
}
