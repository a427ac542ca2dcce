/*
 * Binds the single all-players flag for the sbgolf game to a WPF dependency property and saves it.
 * While parameters load, an isParametersLoading guard keeps the change callback from saving or
 * sending as values are copied in. A user change writes the value to the model, saves it to the
 * parameters path and sends an update to the game.
 */
using System;
using System.Windows;
using HelperIO;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.HelperUI;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelSuperGolf : GameParametersVM
    {
        /// <summary>
        /// Defaults to true to match the model. WPF calls OnPropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public static readonly DependencyProperty IsAllPlayersProperty =
            DependencyProperty.Register("IsAllPlayers", typeof(bool), typeof(ParametersViewModelSuperGolf), new PropertyMetadata(true, OnPropertyChanged));

        private readonly IGameInfo gameInfo;
        public ParametersViewModelSuperGolf(IGameInfo info) : base(GameNames.sbgolf.ToString())
        {
            gameInfo = info;
        }

        private bool isParametersLoading;
        private readonly GameParametersModel<ParametersModelSuperGolf> model = new GameParametersModel<ParametersModelSuperGolf>();

        /// <summary>
        /// Returns a delegate that reads model.Parameters when it is invoked, so callers see
        /// whichever object the latest load produced.
        /// </summary>
        public override Func<GameParametersBase> FactoryModParameters { get { return () => { return model.Parameters; }; } }

        public string ParameterIsAllPlayersText { get => Lang.Instance.IsAllPlayersTextParameterROR2.Trans; }

        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is ParametersViewModelSuperGolf vm)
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
            // Skipped during OnMenuParametersSelected so that loading does not at once save and
            // resend the same values.
            if (!isParametersLoading)
            {
                if (model.Parameters != null)
                {
                    model.Parameters.IsAllPlayers = IsAllPlayers;
                }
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
                IsAllPlayers = model.Parameters.IsAllPlayers;
            }
            isParametersLoading = false;
        }
    }
}
