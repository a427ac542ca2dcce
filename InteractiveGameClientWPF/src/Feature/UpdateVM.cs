/*
 * Drives the update UI: it checks whether a newer version exists, shows the prompt, installs the
 * update and lists the installer's status messages. UpdateModel does the work and reports back
 * through the LogAction and LogProgress callbacks passed to it in the constructor. These callbacks
 * go through the dispatcher because the status collection and dependency properties belong to the
 * UI thread. CheckUpdate is the user-facing path, with skip conditions and an error message.
 * CheckAutoUpdate installs as soon as an update is found and only logs failures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Utility;

namespace InteractiveGameClientWPF.Feature
{
    public class UpdateVM : DependencyObject
    {
        private readonly UpdateModel model;
        private readonly Action<string> ErrorUI;

        public static readonly DependencyProperty ShowUIProperty = DependencyProperty.Register(
            nameof(ShowUI), typeof(bool), typeof(UpdateVM), new PropertyMetadata(false));

        public bool ShowUI
        {
            get => (bool)GetValue(ShowUIProperty);
            set => SetValue(ShowUIProperty, value);
        }

        public static readonly DependencyProperty IsPreparingUpdateProperty = DependencyProperty.Register(
            nameof(IsPreparingUpdate), typeof(bool), typeof(UpdateVM), new PropertyMetadata(false));

        public bool IsPreparingUpdate
        {
            get => (bool)GetValue(IsPreparingUpdateProperty);
            set => SetValue(IsPreparingUpdateProperty, value);
        }

        readonly System.Collections.ObjectModel.ObservableCollection<string> updateStatus;
        public ICollectionView UpdateStatus => CollectionViewSource.GetDefaultView(updateStatus);

        /// <summary>
        /// Queued on the dispatcher without awaiting. UpdateModel may call it from another thread,
        /// and the bound ObservableCollection must be changed on the UI thread.
        /// </summary>
        void LogAction(string msg)
        {
            Dispatcher.InvokeAsync(() => updateStatus?.Add(msg));
        }

        /// <summary>
        /// Rewrites the last status line with a progress suffix that is always seven characters.
        /// For example, " (5%)" gains two spaces, " (42%)" gains one and " (100%)" fits exactly, so
        /// stripping seven characters removes the previous suffix before the new one is added.
        /// </summary>
        async Task LogProgress(int percent)
        {
            if (updateStatus != null)
            {
                await Dispatcher.InvokeAsync(() => 
                {
                    int lastInd = updateStatus.Count - 1;
                    string lastMsg = updateStatus[lastInd];
                    updateStatus.RemoveAt(lastInd);
                    if (lastMsg.Contains("%"))
                        lastMsg = lastMsg.Substring(0, lastMsg.Length - 7);
                    string mid = $" ({percent}%)".PadRight(7, ' ');
                    updateStatus.Add(lastMsg + mid);
                });
            }
        }

        public async Task CheckUpdate()
        {
            if (DebugSettingsFactory.GetSettings().StopCheckUpdates)
            {
                HelperLog.LogWithConsole("StopCheckUpdates prevents check update");
                return;
            }

            await UpdateSettingsFactory.DownloadAndInitActualSettings();
            IGameSession session = ServiceProvider.GetInstance().GetGameSessionService();
            // InvokeAsync with an async lambda returns an operation wrapping a Task. The first
            // await gets that Task, and the second waits for the check itself to finish.
            await await Dispatcher.InvokeAsync(async () =>
            {
                // Skips when the prompt is already shown, a game session is running, an install is
                // in progress, or the model failed to build (a null model counts as installing).
                if (ShowUI || (session?.IsSessionStarted ?? false) || (model?.IsInstalling ?? true))
                    return;

                try
                {
                    HelperLog.LogConsole($"CmdCheckUpdate {(model != null)}");
                    if (model != null)
                    {
                        bool newUpdates = await model.NeedUpdate();
                        ShowUI = newUpdates;
                    }

                    HelperLog.LogConsole($"CmdCheckUpdate: {ShowUI}");
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"UpdateViewModel {ex}");
                    ErrorUI?.Invoke(Lang.Instance.GetUpdatesError.Trans);
                }
            });
        }

        public RelayCommand CmdClose => new RelayCommand(o => 
        {
            HelperLog.LogConsole("UpdateViewModel CmdClose");
            ShowUI = false;
        });

        /// <summary>
        /// ShowUI is cleared before installing, and IsPreparingUpdate is reset after the try/catch,
        /// so the progress view closes whether the install succeeds or fails.
        /// </summary>
        public IAsyncRelayCommand CmdRestartAndUpdate => new AsyncRelayCommand(async () =>
        {
            HelperLog.LogConsole("UpdateViewModel CmdRestartAndUpdate");
            ShowUI = false;
            IsPreparingUpdate = true;
            try
            {
                // Clearing the list first means LogProgress only edits lines from this install.
                updateStatus?.Clear();
                if (model != null)
                    await model.InstallUpdate();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"UpdateViewModel {ex}");
                ErrorUI?.Invoke(Lang.Instance.InstallError.Trans);
            }
            IsPreparingUpdate = false;
        });

        /// <summary>
        /// Unlike CheckUpdate, this ignores StopCheckUpdates and the ShowUI and session checks, and
        /// errors are only logged, with no ErrorUI message.
        /// </summary>
        public async Task CheckAutoUpdate()
        {
            try
            {
                await UpdateSettingsFactory.DownloadAndInitActualSettings();
                if (model != null)
                {
                    bool newUpdates = await model.NeedUpdate();
                    if (newUpdates)
                    {
                        HelperLog.LogWithConsole("AutoUpdate: found a new version");
                        // The install command runs through the dispatcher because it sets
                        // dependency properties, which must be set on the thread that owns this
                        // object. The double await waits for the install itself to finish.
                        await await Dispatcher.InvokeAsync(CmdRestartAndUpdate.ExecuteAsync);
                    }
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"AutoUpdate error: {ex}");
            }
        }

        public void DeleteOldAppFilesTask()
        {
            model.DeleteOldAppFiles();
        }

        public string BtnUpdate => Lang.Instance.BtnGetUpdate.Trans;
        public string BtnClose => Lang.Instance.BtnUpdateWindowClose.Trans;
        public string Description => Lang.Instance.VersionDescription.Trans;

        public UpdateVM(Dictionary<GameNames, GameSettingsModel> games, Action<string> ErrorUI)
        {
            HelperLog.LogConsole("UpdateViewModel");
            // Construction errors are caught and logged, which can leave model null. The null
            // checks in CheckUpdate, CmdRestartAndUpdate and CheckAutoUpdate cover that case.
            try
            {
                updateStatus = new System.Collections.ObjectModel.ObservableCollection<string>();
                this.ErrorUI = ErrorUI;
                model = new UpdateModel(LogAction, ErrorUI, LogProgress, games);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"UpdateViewModel ctor error: {ex}");
            }
        }
    }
}
