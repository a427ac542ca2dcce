/*
 * Exposes one toggle, ApplyEffectsToAll, as a dependency property tied to the parameters model.
 * Opening the menu loads parameters from GetParametersPath and copies them into the property with
 * change handling suppressed. Later changes copy the value into the model and send an update
 * command for gameInfo.
 */
using HelperIO;
using System;
using System.Windows;
using static InteractiveGameClientWPF.Feature.ParametersModelGhostExile;
using static InteractiveGameClientWPF.HelperUI.Lang;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelGhostExile : GameParametersVM
    {
        private readonly IGameInfo gameInfo;
        /// <summary>
        /// Set during OnMenuParametersSelected so that the callback fired by assigning a loaded
        /// value does not send an update.
        /// </summary>
        private bool isParametersLoading;

        private readonly GameParametersModel<ParametersModelGhostExile> model = new GameParametersModel<ParametersModelGhostExile>();

        public ParametersViewModelGhostExile(IGameInfo info) : base(GameNames.ghost_exile.ToString())
        {
            this.gameInfo = info;
        }

        /// <summary>
        /// The lambda reads model.Parameters on each call, so it returns the current instance,
        /// which the code here checks for null before use.
        /// </summary>
        public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;

        public string ParameterApplyEffectsToAllText { get => Instance.ApplyGhostExileEventsToAllTextParameter.Trans; }

        /// <summary>
        /// PropertyMetadata requires a static callback, so this routes the change to the instance
        /// whose property changed.
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is ParametersViewModelGhostExile view)
            {
                view.OnChangeParameters();
            }
        }

        public static readonly DependencyProperty ApplyEffectsToAllProperty = DependencyProperty.Register("ApplyEffectsToAll",
                   typeof(bool), typeof(ParametersViewModelGhostExile), new PropertyMetadata(DEFAULT_APPLY_EFFECTS_TO_ALL, OnPropertyChanged));

        public bool ApplyEffectsToAll
        {
            get => (bool)GetValue(ApplyEffectsToAllProperty);
            set => SetValue(ApplyEffectsToAllProperty, value);
        }

        public void OnChangeParameters()
        {
            if (!isParametersLoading)
            {
                // When no parameters are loaded the value is not copied, but the update command is
                // still sent.
                if (model.Parameters != null)
                {
                    model.Parameters.ApplyEffectsToAll = ApplyEffectsToAll;
                }
                model.SendCommandUpdateParametersInGame(gameInfo);
            }
        }

        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;

            model.LoadParameters(GetParametersPath());
            if (model.Parameters != null)
            {
                ApplyEffectsToAll = model.Parameters.ApplyEffectsToAll;
            }

            isParametersLoading = false;
        }
    }
}
