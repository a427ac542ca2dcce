/*
 * Tracks whether the user's Steam account is linked and offers a command to request that link, on
 * top of the Steam mod settings view model. The command asks the Steam auth service only when the
 * preview menu reports a completed login. Global auth-change events clear the flag on logout; on
 * the first completed login after that, they start a background lookup of the platform id. The
 * IsSteamAuthCompleted setter raises change notifications through the dispatcher for itself and
 * for ShowPreviewInstalledBlock, which needs both an installed game and Steam auth.
 */
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using System;
using System.Threading.Tasks;
using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsSteamAuthVM : GameSettingsSteamModVM
    {
        public GameSettingsSteamAuthVM(GameSettingsModel gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
            HelperLog.LogConsole("GameSettingsSteamAuth");

            CmdSteamAuthorize = new AsyncRelayCommand(async () =>
            {
                HelperLog.LogConsole("GameSettingsSteamAuth->CmdAuthorize");
                // The `== true` comparison treats a null menu or preview view model the same as an
                // unfinished login, so no request is sent.
                if (MenuViewModel?.PreviewMenuVM?.IsAuthCompleted == true)
                {
                    var userGUID = AppSettingsProvider.GetInstance().CommonSettings.GUID;
                    // The result is assigned through the property rather than the field, so bound
                    // views are notified.
                    IsSteamAuthCompleted = await ServiceProvider.GetInstance().GetSteamAuthService().RequestAuth(userGUID, true);
                }
            });

            RegisterAuthHandler();
        }
        private bool isSteamAuthCompleted = false;
        /// <summary>
        /// Latch set once a completed login has started a status check; repeated "completed" events
        /// start no further checks until a logout event clears it.
        /// </summary>
        private bool oldLoginAuthCompleted = false;

        public IAsyncRelayCommand CmdSteamAuthorize { get; }

        public string NeedSteamAuthText { get => Lang.Instance.NeedSteamAuthText.Trans; }
        public string NeedSteamAuthBtnText { get => Lang.Instance.NeedSteamAuthBtnText.Trans; }

        public string SteamReauthText { get => Lang.Instance.SteamReauthText.Trans; }
        public string SteamReauthBtnText { get => Lang.Instance.SteamReauthBtnText.Trans; }
        public bool IsSteamAuthCompleted
        {
            get { return isSteamAuthCompleted; }
            set
            {
                isSteamAuthCompleted = value;
                // Notifications are queued on the dispatcher because the setter is called after
                // awaits and from event handlers.
                Dispatcher.InvokeAsync(() =>
                {
                    OnPropertyChanged(nameof(IsSteamAuthCompleted));
                    OnPropertyChanged(nameof(ShowPreviewInstalledBlock));
                });
            }
        }

        /// <summary>
        /// Example: a game that is installed but not Steam-linked yields false, and so does a
        /// linked but uninstalled one.
        /// </summary>
        public override bool ShowPreviewInstalledBlock => model.IsInstalled && IsSteamAuthCompleted;

        public void RegisterAuthHandler()
        {
            ServiceProvider.GetInstance().GetEventEmitterService().AddHandler_OnAnyAuthChanged((_, isAuthCompleted) =>
            {
                if (!isAuthCompleted)
                {
                    IsSteamAuthCompleted = false;
                    oldLoginAuthCompleted = false;
                }
                else if (!IsSteamAuthCompleted && !oldLoginAuthCompleted)
                {
                    oldLoginAuthCompleted = true;
                    // The check is not awaited; its exceptions are passed to the log.
                    TaskExtension.RunTaskFireAndForgetSafe(CheckSteamAuthStatus(), HelperLog.LogWithConsole);
                }
            });
        }

        async private Task CheckSteamAuthStatus()
        {
            var userGUID = AppSettingsProvider.GetInstance().CommonSettings.GUID;
            var steamId = await ServiceProvider.GetInstance().GetSteamAuthService().GetUserPlatformId(userGUID);
            // A null, empty or whitespace platform id counts as not linked.
            IsSteamAuthCompleted = !string.IsNullOrWhiteSpace(steamId);
        }
    }
}
