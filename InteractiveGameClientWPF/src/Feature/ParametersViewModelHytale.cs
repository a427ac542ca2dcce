/*
 * Binds four parameters to dependency properties and writes changes back to the model, the
 * parameters file and the game. Opening the menu loads the file, fills the properties under
 * isParametersLoading, and sets EnableDebugPluginLogs from the debug settings, an option that has
 * no property. A change copies the properties into the model at once, then
 * RunHighLoadParametersTask saves and sends on a thread-pool task after a 500 ms delay. Changes
 * that arrive while a run is active only set a flag, so all of them collapse into a single
 * follow-up run.
 */
using HelperIO;
using System;
using System.Threading.Tasks;
using System.Windows;
using static InteractiveGameClientWPF.Feature.ParametersModelHytale;
using static InteractiveGameClientWPF.HelperUI.Lang;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelHytale : GameParametersVM
    {
        private readonly IGameInfo gameInfo;
        /// <summary>
        /// Suppresses the change callbacks while OnMenuParametersSelected assigns loaded values.
        /// </summary>
        private bool isParametersLoading;

        /// <summary>
        /// Set when a change arrives during a run; the finishing run then starts one more run so
        /// the latest values reach the file and the game.
        /// </summary>
        private bool isHighLoadTaskPlanned;
        /// <summary>
        /// True from the start of a run until its finally block; while true, new requests only set
        /// isHighLoadTaskPlanned.
        /// </summary>
        private bool isHighLoadTaskExecuting;

        private readonly GameParametersModel<ParametersModelHytale> model = new GameParametersModel<ParametersModelHytale>();

        public ParametersViewModelHytale(IGameInfo info) : base(GameNames.hytale.ToString())
        {
            this.gameInfo = info;
        }

        public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;

        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is ParametersViewModelHytale view)
            {
                view.OnChangeParameters();
            }
        }

        public static readonly DependencyProperty TargetPlayerProperty = DependencyProperty.Register("TargetPlayer",
               typeof(string), typeof(ParametersViewModelHytale), new PropertyMetadata(DEFAULT_TARGET_PLAYER, OnPropertyChanged));

        public string TargetPlayer_ParameterText { get => Instance.TargetPlayer_HytaleParameter.Trans; }

        /// <summary>
        /// The setter substitutes DEFAULT_TARGET_PLAYER for null, empty or whitespace, and the
        /// getter does the same on read, which also covers values set directly through the
        /// dependency property; for example "  " reads as "*".
        /// </summary>
        public string TargetPlayer
        {
            get
            {
                var storedValue = (string)GetValue(TargetPlayerProperty);
                return IsValidTarget(storedValue) ? storedValue : DEFAULT_TARGET_PLAYER;
            }
            set
            {
                var targetValue = IsValidTarget(value) ? value : DEFAULT_TARGET_PLAYER;
                SetValue(TargetPlayerProperty, targetValue);
            }
        }

        private bool IsValidTarget(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        public static readonly DependencyProperty SendNotifyInChatProperty = DependencyProperty.Register("SendNotifyInChat",
               typeof(bool), typeof(ParametersViewModelHytale), new PropertyMetadata(DEFAULT_SEND_NOTIFY_IN_CHAT, OnPropertyChanged));

        public string SendNotifyInChat_ParameterText { get => Instance.SendNotifyInChat_HytaleParameter.Trans; }

        public bool SendNotifyInChat
        {
            get => (bool)GetValue(SendNotifyInChatProperty);
            set => SetValue(SendNotifyInChatProperty, value);
        }

        public static readonly DependencyProperty ShowNotifyProperty = DependencyProperty.Register("ShowNotify",
               typeof(bool), typeof(ParametersViewModelHytale), new PropertyMetadata(DEFAULT_SHOW_NOTIFY, OnPropertyChanged));

        public string ShowNotify_ParameterText { get => Instance.ShowNotify_HytaleParameter.Trans; }

        public bool ShowNotify
        {
            get => (bool)GetValue(ShowNotifyProperty);
            set => SetValue(ShowNotifyProperty, value);
        }

        public static readonly DependencyProperty ReduceServerPluginLogsProperty = DependencyProperty.Register("ReduceServerPluginLogs",
               typeof(bool), typeof(ParametersViewModelHytale), new PropertyMetadata(DEFAULT_REDUCE_SERVER_PLUGIN_LOGS, OnPropertyChanged));

        public string ReduceServerPluginLogs_ParameterText { get => Instance.ReduceServerPluginLogs_HytaleParameter.Trans; }

        public bool ReduceServerPluginLogs
        {
            get => (bool)GetValue(ReduceServerPluginLogsProperty);
            set => SetValue(ReduceServerPluginLogsProperty, value);
        }

        public void OnChangeParameters()
        {
            if (!isParametersLoading)
            {
                if (model.Parameters != null)
                {
                    // Reads through the TargetPlayer getter, so a blank entry reaches the model as
                    // the default.
                    model.Parameters.TargetPlayer = TargetPlayer;
                    model.Parameters.SendNotifyInChat = SendNotifyInChat;
                    model.Parameters.ShowNotify = ShowNotify;
                    model.Parameters.ReduceServerPluginLogs = ReduceServerPluginLogs;
                }
                // The model is already updated here on the calling thread; only saving and sending
                // are deferred to the background run.
                RunHighLoadParametersTask();
            }
        }

        private void RunHighLoadParametersTask()
        {
            if (isHighLoadTaskExecuting)
            {
                isHighLoadTaskPlanned = true;
                return;
            }
            // Cleared before the run starts, so any request during the run sets it again and
            // triggers the follow-up.
            isHighLoadTaskExecuting = true;
            isHighLoadTaskPlanned = false;
            Task.Run(async () =>
            {
                try
                {
                    // Example: an edit at 0 ms starts a run, and an edit at 200 ms updates the
                    // model and sets the planned flag. At about 500 ms the save writes both edits,
                    // and the finally block then starts one more run that saves again about 500 ms
                    // later.
                    await Task.Delay(500);
                    CreateLocalDirectoryIfNoExist(GameName);
                    model.SaveParameters(GetParametersPath());
                    model.SendCommandUpdateParametersInGame(gameInfo);
                }
                finally
                {
                    // Runs even if saving or sending throws, so later changes can still start a
                    // run.
                    isHighLoadTaskExecuting = false;
                    if (isHighLoadTaskPlanned)
                    {
                        // Starts a new Task.Run from the pool thread rather than nesting the work
                        // inside the current run.
                        RunHighLoadParametersTask();
                    }
                }
            });
        }

        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;

            model.LoadParameters(GetParametersPath());
            if (model.Parameters != null)
            {
                TargetPlayer = model.Parameters.TargetPlayer;
                SendNotifyInChat = model.Parameters.SendNotifyInChat;
                ShowNotify = model.Parameters.ShowNotify;
                ReduceServerPluginLogs = model.Parameters.ReduceServerPluginLogs;
                // Set from the debug settings each time the menu opens; no property exposes it, so
                // it reaches the file only when the next change saves.
                model.Parameters.EnableDebugPluginLogs = Utility.DebugSettingsFactory.IsDebug;
            }

            isParametersLoading = false;
        }
    }
}
