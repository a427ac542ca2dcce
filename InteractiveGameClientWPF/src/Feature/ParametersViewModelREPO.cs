/*
 * Backs a parameters screen whose one option, IsAllPlayers, is held in a WPF dependency property.
 * When the option changes, the value is copied into the model's parameters, saved under the game's
 * parameters path and sent to the game through the injected game info. OnMenuParametersSelected
 * works the other way: it loads the saved parameters and assigns them to the property.
 */
using System;
using System.Windows;
using HelperIO;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.HelperUI;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelREPO : GameParametersVM
    {
        /// <summary>
        /// Defaults to true, and WPF invokes OnPropertyChanged whenever the value actually changes.
        /// </summary>
        public static readonly DependencyProperty IsAllPlayersProperty =
            DependencyProperty.Register("IsAllPlayers", typeof(bool), typeof(ParametersViewModelREPO), new PropertyMetadata(true, OnPropertyChanged));

        private readonly IGameInfo gameInfo;

        public ParametersViewModelREPO(IGameInfo info) : base(GameNames.repo.ToString()) 
        { 
            gameInfo = info;
        }

        /// <summary>
        /// True only while OnMenuParametersSelected runs, so assigning loaded values to
        /// IsAllPlayers does not trigger a save and resend of the same data.
        /// </summary>
        private bool isParametersLoading;
        private readonly GameParametersModel<ParametersModelREPO> model = new GameParametersModel<ParametersModelREPO>();

        /// <summary>
        /// Returns a delegate rather than the object, so callers read whatever Parameters holds
        /// when they invoke it, including after a later load.
        /// </summary>
        public override Func<GameParametersBase> FactoryModParameters { get { return () => { return model.Parameters; }; } }

        public string ParameterIsAllPlayersText { get => Lang.Instance.IsAllPlayersTextParameterROR2.Trans; }
        public string ParametersHotkeysBlockDescription { get => Lang.Instance.ParametersHotkeysBlockDescription.Trans; }
        public string ParametersHotkeyKillYourCharacter { get => Lang.Instance.HotkeyKillYourCharacterROR2.Trans; }

        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is ParametersViewModelREPO vm)
            {
                vm.OnChangeParameters();
            }
        }
        public bool IsAllPlayers
        {
            get { return (bool)GetValue(IsAllPlayersProperty); }
            set { SetValue(IsAllPlayersProperty, value); }
        }

        public void OnChangeParameters()
        {
            if (!isParametersLoading)
            {
                if (model.Parameters != null)
                {
                    model.Parameters.IsAllPlayers = IsAllPlayers;
                }
                // The directory is made first so that SaveParameters has a folder to write into.
                CreateLocalDirectoryIfNoExist(GameName);
                model.SaveParameters(GetParametersPath());
                
                model.SendCommandUpdateParametersInGame(gameInfo);
            }
        }
        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;
            model.LoadParameters(GetParametersPath());
            if (model.Parameters != null)
            {
                // If loading leaves Parameters null, the property keeps its current value.
                IsAllPlayers = model.Parameters.IsAllPlayers;
            }
            isParametersLoading = false;
        }
    }
}
