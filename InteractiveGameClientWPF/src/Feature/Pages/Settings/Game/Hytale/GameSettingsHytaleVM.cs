/*
 * Hytale settings view model built on the version-list base. When the game is picked on the wheel,
 * it unpacks pack_hytale.zip in the background. When the dedicated-server version is selected, it
 * shows a copyable chat command that carries a session id. Selecting the game or changing the
 * version calls IsSessionVesionSelected, and on a match FetchSessionId reads an existing session
 * id or has the dedicated mods service create one on a pool thread. The isFetching and
 * isFetchingError flags choose the text of CopyTextBlockBottomDescription. The two
 * Show...SessionBlock methods set those flags and raise the change through the UI dispatcher.
 */
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.DedicatedMods;
using InteractiveGameClientWPF.Service.ModPacks;
using InteractiveGameClientWPF.Utility;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Timers;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.Game.Hytale
{
    class GameSettingsHytaleVM : GameSettingsVersionListVM
    {
        /// <summary>
        /// Filled only by ShowSuccessSessionBlock, from the dedicated mods service.
        /// </summary>
        private string sessionId;

        private bool isFetchingError;
        /// <summary>
        /// Starts true, so the bottom description shows the fetching text until the first fetch
        /// result arrives.
        /// </summary>
        private bool isFetching = true;

        public GameSettingsHytaleVM(GameSettingsModel gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
            // If sessionId is still null, string interpolation yields the command with nothing
            // after the last space.
            CmdCopyTextBlock = new AsyncRelayCommand(() =>
            {
                string clipboardCopyText = HelperUI.Lang.Instance.CopyTextBlockSessionNotify_HytaleDashboard.Trans;
                // The popup appears only when the clipboard copy reports success.
                if (Tools.CopyToClipboard($"/chaos start {sessionId}"))
                {
                    Feature.Popup.Notify.NotifyWindow.CreateAndShow_CopyToClipboardPopup(clipboardCopyText);
                }
            }); 
        }

        protected override async Task InternalOpenModFolder()
        {
            string originalModPacksFolder = HelperUpdater.GetAppPath(HelperUpdater.NameModPacksFolder);
            string packModFolder = Path.Combine(originalModPacksFolder, "pack_hytale");

            if (await DirectoryUtility.DirExistsSafe(packModFolder))
            {
                UserHelper.SafeOpenFolderInExplorer(packModFolder);
            }
            else
            {
                HelperLog.LogWithConsole($"{this.Name} can't find game pack folder");
                ErrorUI?.Invoke(HelperUI.Lang.Instance.UnexpectedRuntimeError.Trans);
            }
            // The one-second wait runs after either branch, so the task finishes one second after
            // the folder open or the error report.
            await Task.Delay(1000);
        }

        public override string CopyTextBlockBtn
        {
            get
            {                
                return HelperUI.Lang.Instance.CopyTextBlockBtn_HytaleDashboard.Trans;
            }
        }

        public override string CopyTextBlockDescription
        {
            get
            { 
                return HelperUI.Lang.Instance.CopyTextBlockDescription_HytaleDashboard.Trans;
            }
        }

        public override string CopyTextBlockBottomDescription
        {
            get
            {
                // Fetching is checked before error, so a new fetch hides an earlier failure while
                // it runs.
                if (isFetching) return CopyTextBlockSessionFetching;
                if (isFetchingError) return CopyTextBlockSessionError;
                return HelperUI.Lang.Instance.CopyTextBlockBottomDescription_HytaleDashboard.TransWithId(sessionId);
            }
        }

        public string CopyTextBlockSessionError
        {
            get => HelperUI.Lang.Instance.CopyTextBlockSessionError_HytaleDashboard.Trans;
        }

        public string CopyTextBlockSessionFetching
        {
            get => HelperUI.Lang.Instance.CopyTextBlockSessionFetching_HytaleDashboard.Trans;
        }

        protected override void InternalOnSelectedByWheel()
        {
            // Not awaited, so the session check below runs at once. The pack is unpacked when it
            // is not yet unpacked or its hash has changed.
            Task.Run(async () =>
            {
                ModPacksService packs = ServiceProvider.GetInstance().GetModPacksService();
                if (await packs.IsPackFileUnpackedSafe("pack_hytale.zip") == false
                    || packs.IsPackHashChanged("pack_hytale.zip"))
                {
                    HelperLog.LogWithConsole($"Unpack mods pack for {Name}");
                    await packs.UnpackModPackSafe("pack_hytale.zip");
                }
            });

            // State changes only for the session version; with any other version the dashboard and
            // parameter flags keep their current values.
            if (IsSessionVesionSelected())
            {
                FetchSessionId();
                ShowCopyTextBlockOnDashboard = true;
                this.ParametersViewModel.HideModParameters = true;
            }
        }

        protected override void OnSelectedModVersionChanged(string newValue)
        {
            if (IsSessionVesionSelected())
            {
                FetchSessionId();
                ShowCopyTextBlockOnDashboard = true;
            }
            else
            {
                ShowCopyTextBlockOnDashboard = false;
            }

            // Mod parameters are hidden exactly when the copy block is shown.
            this.ParametersViewModel.HideModParameters = ShowCopyTextBlockOnDashboard;
        }

        private bool IsSessionVesionSelected()
        {
            // Compares the selected version id with the enum member's name as text.
            return this.versionListModel.SelectedModVersion.VersionId == HytaleVersion.survival_dedicated_server.ToString();
        }

        public void FetchSessionId()
        {
            DedicatedModsManager server = ServiceProvider.GetInstance().GetDedicatedModsService();
            // With an existing id the success path runs at once on the calling thread; otherwise
            // the creation runs on a pool thread.
            if (server.SessionIdExists() == false)
            {
                isFetching = true;
                // Raised on the calling thread before the background work starts, so the fetching
                // text shows first.
                OnPropertyChanged("CopyTextBlockBottomDescription");
                Task.Run(async () =>
                  {
                      // The result of this call only picks the branch; the id itself is read
                      // afterwards by ShowSuccessSessionBlock.
                      bool success = await server.CreateSessionIdIfNotExists(this.Name);
                      if (success)
                      {
                          ShowSuccessSessionBlock();
                      }
                      else
                      {
                          ShowFailedSessionBlock();
                      }
                  });
            }
            else
            {
                ShowSuccessSessionBlock();
            }
        }

        private void ShowFailedSessionBlock()
        {
            isFetching = false;
            // sessionId is left unchanged, but the error flag makes the bottom description ignore
            // it.
            isFetchingError = true;
            HelperLog.LogWithConsole("fetching session failed");
            // Dispatched because this method can run on the pool thread started in FetchSessionId.
            DispatcherUtilityUI.RunBlockingDispatchedTask(() => OnPropertyChanged("CopyTextBlockBottomDescription"));
        }

        private void ShowSuccessSessionBlock()
        {
            isFetching = false;
            isFetchingError = false;
            sessionId = ServiceProvider.GetInstance().GetDedicatedModsService().GetSessionId();
            HelperLog.LogWithConsole("fetching session: " + sessionId);
            DispatcherUtilityUI.RunBlockingDispatchedTask(() => OnPropertyChanged("CopyTextBlockBottomDescription"));
        }
    }
}
