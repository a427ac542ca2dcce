/*
 * Binds four game-parameter toggles to WPF dependency properties and keeps them in step with the
 * parameters model in both directions. Opening the parameters menu loads the file
 * <GameName>_parameters.json from the local settings folder and pushes its values into the
 * properties while isParametersLoading suppresses change handling. After that, every property
 * change copies all four properties back into the model, saves the file and sends an update
 * command for gameInfo. The players toggle maps to an integer: true is DEFAULT_TARGET_PLAYERS,
 * false is 2.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.IO;
using System.Windows;
using static InteractiveGameClientWPF.Feature.ParametersModelMinecraftFabric;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersMinecraftFabricVM : GameParametersVM
    {
        /// <summary>
        /// FactoryModParameters reads model.Parameters each time it is invoked, so callers get
        /// whatever instance the model holds at that moment.
        /// </summary>
        private readonly GameParametersModel<ParametersModelMinecraftFabric> model;
        private readonly IGameInfo gameInfo;
        /// <summary>
        /// True only while OnMenuParametersSelected copies loaded values into the properties, so
        /// the change callbacks those assignments fire do not copy half-updated values back, save
        /// them and send them.
        /// </summary>
        private bool isParametersLoading;

        public ParametersMinecraftFabricVM(IGameInfo info) : base(GameNames.mc_fabric.ToString())
        {
            this.model = new GameParametersModel<ParametersModelMinecraftFabric>();
            this.gameInfo = info;
        }

        public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;
        public string ParameterPlayersText { get => Lang.Instance.PlayersTextParameterMinecraft.Trans; }

        /// <summary>
        /// Shared callback for all four registered properties; a change to any one of them runs the
        /// full copy, save and send path.
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is ParametersMinecraftFabricVM commonVM)
            {
                commonVM.OnChangeParameters();
            }
        }

        /// <summary>
        /// Example: true gives DEFAULT_TARGET_PLAYERS (1) and false gives 2; the toggle never
        /// produces any other integer.
        /// </summary>
        private static int GetPlayerFromProperty(bool value)
        {
            return value ? DEFAULT_TARGET_PLAYERS : 2;
        }

        /// <summary>
        /// Any stored value other than DEFAULT_TARGET_PLAYERS reads as false, so a file value of 3
        /// shows the toggle off and is written back as 2 on the next change.
        /// </summary>
        private static bool GetPlayerFromParameter(int value)
        {
            return value == DEFAULT_TARGET_PLAYERS;
        }

        /// <summary>
        /// The default is GetPlayerFromParameter(DEFAULT_TARGET_PLAYERS), which is true, so the
        /// property starts in step with the model default.
        /// </summary>
        public static readonly DependencyProperty IsAllPlayersProperty = DependencyProperty.Register("IsAllPlayers",
            typeof(bool), typeof(ParametersMinecraftFabricVM), new PropertyMetadata(GetPlayerFromParameter(DEFAULT_TARGET_PLAYERS), OnPropertyChanged));

        public bool IsAllPlayers
        {
            get => (bool)GetValue(IsAllPlayersProperty);
            set => SetValue(IsAllPlayersProperty, value);
        }

        public string ParameterBlockGriefingText { get => Lang.Instance.MobGriefingTextParameterMinecraft.Trans; }

        public static readonly DependencyProperty IsMobGriefingProperty = DependencyProperty.Register("IsMobGriefing",
                typeof(bool), typeof(ParametersMinecraftFabricVM), new PropertyMetadata(DEFAULT_IS_MOB_GRIEFING, OnPropertyChanged));

        public bool IsMobGriefing
        {
            get => (bool)GetValue(IsMobGriefingProperty);
            set => SetValue(IsMobGriefingProperty, value);
        }

        public string ParameterSendNotifyInChatText { get => Lang.Instance.SendNotifyInChatTextParameterMinecraft.Trans; }

        public static readonly DependencyProperty SendNotifyInChatProperty = DependencyProperty.Register("SendNotifyInChat",
                typeof(bool), typeof(ParametersMinecraftFabricVM), new PropertyMetadata(DEFAULT_SEND_NOTIFY_IN_CHAT, OnPropertyChanged));

        public bool SendNotifyInChat
        {
            get => (bool)GetValue(SendNotifyInChatProperty);
            set => SetValue(SendNotifyInChatProperty, value);
        }

        public string ParameterShowNotifyText { get => Lang.Instance.ShowNotifyTextParameterMinecraft.Trans; }

        public static readonly DependencyProperty ShowNotifyProperty = DependencyProperty.Register("ShowNotify",
                typeof(bool), typeof(ParametersMinecraftFabricVM), new PropertyMetadata(DEFAULT_SHOW_NOTIFY, OnPropertyChanged));

        public bool ShowNotify
        {
            get => (bool)GetValue(ShowNotifyProperty);
            set => SetValue(ShowNotifyProperty, value);
        }

        /// <summary>
        /// Example: if GameName is "mc_fabric" the path is &lt;local settings
        /// folder&gt;/mc_fabric_parameters.json.
        /// </summary>
        private string GetSettingPath()
        {
            string localFolder = GetLocalSettingsFolder();
            return Path.Combine(localFolder, GameName + "_parameters.json");
        }

        public void OnChangeParameters()
        {
            if (!isParametersLoading)
            {
                // When no parameters are held, the property values are not copied, but the save
                // and send below still run.
                if (model.Parameters != null)
                {
                    model.Parameters.TargetPlayers = GetPlayerFromProperty(IsAllPlayers);
                    model.Parameters.IsMobGriefing = IsMobGriefing;
                    model.Parameters.SendNotifyInChat = SendNotifyInChat;
                    model.Parameters.ShowNotify = ShowNotify;
                }

                // The folder is created first because saving needs it to exist.
                CreateLocalDirectoryIfNoExist(GameName);
                model.SaveParameters(GetSettingPath());

                model.SendCommandUpdateParametersInGame(gameInfo);
            }
        }

        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;

            model.LoadParameters(GetSettingPath());
            if (model.Parameters != null)
            {
                IsAllPlayers = GetPlayerFromParameter(model.Parameters.TargetPlayers);
                IsMobGriefing = model.Parameters.IsMobGriefing;
                SendNotifyInChat = model.Parameters.SendNotifyInChat;
                ShowNotify = model.Parameters.ShowNotify;
            }

            // Cleared only after all four assignments, so later user edits take the save path
            // again.
            isParametersLoading = false;
        }
    }
}
