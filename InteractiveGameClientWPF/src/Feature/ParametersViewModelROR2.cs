/*
 * Manages the single ROR2 option IsAllPlayers, stored in settings.txt inside a
 * MireZa_InteractiveModData folder under the game's install path. Opening the menu loads the file
 * into the property with change handling suppressed. Toggling it afterwards copies the value into
 * the model, saves the file and sends an update command through IGameInfo.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.IO;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelROR2 : GameParametersVM
    {
        // IsAllPlayers property
        public static readonly DependencyProperty IsAllPlayersProperty =
            DependencyProperty.Register(nameof(IsAllPlayers), typeof(bool), typeof(ParametersViewModelROR2),
                new PropertyMetadata(true, OnPropertyChanged));

        /// <summary>
        /// Provides both the install path used for the settings file and the target for the update
        /// command.
        /// </summary>
        private readonly IGameInfo gameInfo;
        private readonly GameParametersModel<ParametersModelROR2> model = new GameParametersModel<ParametersModelROR2>();

        /// <summary>
        /// Guards OnChangeParameters while OnMenuParametersSelected writes the loaded value into
        /// the property.
        /// </summary>
        private bool isParametersLoading;

        public ParametersViewModelROR2(IGameInfo info) : base(GameNames.ror2.ToString())
        {
            gameInfo = info;
        }

        public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;

        public string ParameterIsAllPlayersText => Lang.Instance.IsAllPlayersTextParameterROR2.Trans;

        public string ParametersHotkeysBlockDescription =>
            Lang.Instance.ParametersHotkeysBlockDescription.Trans;

        public string ParametersHotkeyKillYourCharacter =>
            Lang.Instance.HotkeyKillYourCharacterROR2.Trans;
        /////////////////////////////////////////////////////////////
        /// Parameters
        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Fires only when IsAllPlayers' effective value actually changes.
            if (depObj is ParametersViewModelROR2 model) model.OnChangeParameters();
        }

        public bool IsAllPlayers
        {
            get => (bool)GetValue(IsAllPlayersProperty);
            set => SetValue(IsAllPlayersProperty, value);
        }
        ////
        /// Parameters
        /////////////////////////////////////////////////////////////

        private string GetSettingPath()
        {
            var settingsFilePath = Path.Combine(gameInfo.GetCommonGameSettings().InstallPath,
                "MireZa_InteractiveModData", "settings.txt");

            return settingsFilePath;
        }

        public void OnChangeParameters()
        {
            if (isParametersLoading)
                return;

            // With a null Parameters the copy is skipped, but saving and sending still happen.
            if (model.Parameters != null) model.Parameters.IsAllPlayers = IsAllPlayers;

            model.SaveParameters(GetSettingPath());
            model.SendCommandUpdateParametersInGame(gameInfo);
        }

        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;

            model.LoadParameters(GetSettingPath());
            // The assignment fires OnPropertyChanged only if the value differs, and even then
            // OnChangeParameters returns early while the flag is set.
            if (model.Parameters != null) IsAllPlayers = model.Parameters.IsAllPlayers;

            isParametersLoading = false;
        }
    }
}
