/*
 * Parameters view model for the peak game that exposes two bool options as WPF dependency
 * properties. Loading copies stored values into the properties while a flag suppresses saving. Any
 * later change copies both values into the model, saves them to the game's parameters file, and
 * sends an update to the running game through gameInfo.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;


namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelPEAK : GameParametersVM
    {
        private readonly IGameInfo gameInfo;
        /// <summary>
        /// Set while OnMenuParametersSelected copies loaded values into the properties, so those
        /// writes neither save nor send an update to the game.
        /// </summary>
        private bool isParametersLoading;

        public ParametersViewModelPEAK(IGameInfo info) : base(GameNames.peak.ToString())
        {
            gameInfo = info;
        }

        /// <summary>
        /// The lambda reads model.Parameters on each call, so the base class gets the object
        /// present at that time.
        /// </summary>
        public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;
        private readonly GameParametersModel<ParametersModelPEAK> model = new GameParametersModel<ParametersModelPEAK>();

        public static readonly DependencyProperty ApplySpawnItemsToAllProperty = DependencyProperty.Register(nameof(ApplySpawnItemsToAll), typeof(bool), typeof(ParametersViewModelPEAK), new PropertyMetadata(false, OnPropertyChanged));
        public string ParameterApplySpawnItemsToAllText => Lang.Instance.ApplySpawnItemsToAllTextParameter.Trans;
        /// <summary>
        /// Defaults to true, while the spawn items option defaults to false; these defaults hold
        /// until values are loaded.
        /// </summary>
        public static readonly DependencyProperty ApplyEffectsToAllProperty = DependencyProperty.Register(nameof(ApplyEffectsToAll), typeof(bool), typeof(ParametersViewModelPEAK), new PropertyMetadata(true, OnPropertyChanged));
        public string ParameterApplyEffectsToAllText => Lang.Instance.ApplyEffectsToAllTextParameter.Trans;

        /// <summary>
        /// Shared change callback for both properties, so every change, including one made from
        /// code, goes through OnChangeParameters.
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var vm = depObj as ParametersViewModelPEAK;
            if (vm != null)
            {
                vm.OnChangeParameters();
            }
        }

        public bool ApplySpawnItemsToAll
        {
            get { return (bool)GetValue(ApplySpawnItemsToAllProperty); }
            set { SetValue(ApplySpawnItemsToAllProperty, value); }
        }

        public bool ApplyEffectsToAll
        {
            get { return (bool)GetValue(ApplyEffectsToAllProperty); }
            set { SetValue(ApplyEffectsToAllProperty, value); }
        }

        public void OnChangeParameters()
        {
            if (isParametersLoading)
            {
                return;
            }

            if (model.Parameters != null)
            {
                model.Parameters.ApplySpawnItemsToAll = ApplySpawnItemsToAll;
                model.Parameters.ApplyEffectsToAll = ApplyEffectsToAll;
            }

            // The game's local folder is created before saving, so the first save has somewhere to
            // write.
            CreateLocalDirectoryIfNoExist(GameName);
            model.SaveParameters(GetParametersPath());
            model.SendCommandUpdateParametersInGame(gameInfo);
        }

        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;
            model.LoadParameters(GetParametersPath());
            if (model.Parameters != null)
            {
                ApplySpawnItemsToAll = model.Parameters.ApplySpawnItemsToAll;
                ApplyEffectsToAll = model.Parameters.ApplyEffectsToAll;
            }
            isParametersLoading = false;
        }

    }
}
