/*
 * Stores two Minecraft options, whether events target all players and whether mob griefing is on,
 * in a JSON file in the local settings folder. The bool IsAllPlayers maps to the model's integer
 * TargetPlayers through two small converters. Loading runs under the isParametersLoading guard.
 * Each later property change copies both values back, makes sure the folder exists, saves the file
 * and sends an update command through IGameInfo.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.IO;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelMinecraft : GameParametersVM
    {
        // IsAllPlayers property
        public static readonly DependencyProperty IsAllPlayersProperty =
            DependencyProperty.Register(
                nameof(IsAllPlayers),
                typeof(bool),
                typeof(ParametersViewModelMinecraft),
                new PropertyMetadata(GetPlayerFromParameter(1), OnPropertyChanged));

        // IsMobGriefing property
        public static readonly DependencyProperty IsMobGriefingProperty =
            DependencyProperty.Register(
                nameof(IsMobGriefing),
                typeof(bool),
                typeof(ParametersViewModelMinecraft),
                new PropertyMetadata(true, OnPropertyChanged));

        private readonly IGameInfo gameInfo;
        private readonly GameParametersModel<ParametersModelMinecraft> model =
            new GameParametersModel<ParametersModelMinecraft>();
        /// <summary>
        /// True only while loaded values are being pushed into the properties, so those sets do not
        /// trigger a save.
        /// </summary>
        private bool isParametersLoading;

        public ParametersViewModelMinecraft(IGameInfo info) : base(GameNames.minecraft.ToString())
        {
            gameInfo = info;
        }

        public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;

        public string ParameterPlayersText => Lang.Instance.PlayersTextParameterMinecraft.Trans;

        /////////////////////////////////////////////////////////////
        /// Parameters
        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is ParametersViewModelMinecraft model) model.OnChangeParameters();
        }

        /// <summary>
        /// Encodes the checkbox for the model: true gives 1 and false gives 2.
        /// </summary>
        private static int GetPlayerFromProperty(bool value)
        {
            return value == true ? 1 : 2;
        }

        /// <summary>
        /// Inverse of GetPlayerFromProperty: only 1 means all players, so 2 or any other stored
        /// number gives false. IsAllPlayers' registered default comes from
        /// GetPlayerFromParameter(1), which is true.
        /// </summary>
        private static bool GetPlayerFromParameter(int value)
        {
            return value == 1;
        }

        public bool IsAllPlayers
        {
            get => (bool)GetValue(IsAllPlayersProperty);
            set => SetValue(IsAllPlayersProperty, value);
        }

        public string ParameterBlockGriefingText => Lang.Instance.MobGriefingTextParameterMinecraft.Trans;

        public bool IsMobGriefing
        {
            get => (bool)GetValue(IsMobGriefingProperty);
            set => SetValue(IsMobGriefingProperty, value);
        }
        ////
        /// Parameters
        /////////////////////////////////////////////////////////////

        private string GetSettingPath()
        {
            // This uses the same path rule as the base GetParametersPath, giving
            // minecraft_parameters.json in the local settings folder.
            var parameterFilePath = Path.Combine(GetLocalSettingsFolder(), GameName + "_parameters.json");
            return parameterFilePath;
        }

        public void OnChangeParameters()
        {
            if (isParametersLoading)
                return;

            if (model.Parameters != null)
            {
                model.Parameters.TargetPlayers = GetPlayerFromProperty(IsAllPlayers);
                model.Parameters.IsMobGriefing = IsMobGriefing;
            }

            // The local folder may not exist yet; creation errors are logged by the base helper,
            // and the save is still attempted.
            CreateLocalDirectoryIfNoExist(GameName);
            model.SaveParameters(GetSettingPath());
            model.SendCommandUpdateParametersInGame(gameInfo);
        }

        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;

            model.LoadParameters(GetSettingPath());
            if (model.Parameters != null)
            {
                // A stored TargetPlayers of 1 checks IsAllPlayers; 2 unchecks it.
                IsAllPlayers = GetPlayerFromParameter(model.Parameters.TargetPlayers);
                IsMobGriefing = model.Parameters.IsMobGriefing;
            }

            isParametersLoading = false;
        }
    }
}
