/*
 * Binds the applyToAll option to a dependency property and stores it through
 * ParametersZomboidModel in Zomboid/Lua/chaos_tricks_config.txt under the user profile path,
 * rather than in the local settings folder. Opening the menu loads that file under
 * isParametersLoading. Each later change copies the value into the model, creates the folder if
 * needed, saves the file and sends an update command for gameInfo.
 */
using HelperIO;
using System;
using System.IO;
using System.Windows;
using static InteractiveGameClientWPF.Feature.ParametersZomboid;
using static InteractiveGameClientWPF.HelperUI.Lang;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersZomboidVM : GameParametersVM
    {
        /// <summary>
        /// Declared as the generic model but holding a ParametersZomboidModel, so the overridden
        /// SaveParameters and LoadParameters use the name=value text format.
        /// </summary>
        private readonly GameParametersModel<ParametersZomboid> model;

        private readonly IGameInfo gameInfo;
        private bool isParametersLoading;

        public ParametersZomboidVM(IGameInfo info) : base(GameNames.zomboid.ToString())
        {
            this.model = new ParametersZomboidModel();
            this.gameInfo = info;
        }

        public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;

        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is ParametersZomboidVM view)
            {
                view.OnChangeParameters();
            }
        }

        /// <summary>
        /// Применить к всем значения параметров в данную игру
        /// </summary>
        public string ApplyToAll_ParameterText { get => Instance.ApplyToAll_ZomboidParameter.Trans; }

        public static readonly DependencyProperty ApplyToAllProperty = DependencyProperty.Register("ApplyToAll",
                   typeof(bool), typeof(ParametersZomboidVM), new PropertyMetadata(DEFAULT_APPLY_TO_ALL, OnPropertyChanged));

        public bool ApplyToAll
        {
            get => (bool)GetValue(ApplyToAllProperty);
            set => SetValue(ApplyToAllProperty, value);
        }
        
        private string GetGameParametersFolder()
        {
            // The profile path is read on each call, so a changed path takes effect at the next
            // load or save.
            string userProfilePath = Service.AppSettingsProvider.GetInstance().ComplexVM.userProfilePath;
            return Path.Combine(userProfilePath, "Zomboid", "Lua");
        }

        private string GetGameParametersFullPath(string folder)
        {
            return Path.Combine(folder, "chaos_tricks_config.txt");
        }

        public void OnChangeParameters()
        {
            if (!isParametersLoading)
            {
                if (model.Parameters != null)
                {
                    model.Parameters.applyToAll = ApplyToAll;
                }

                var folder = GetGameParametersFolder();

                // The folder is created before saving because the StreamWriter in SaveParameters
                // throws when the folder is missing, and that error would only be logged.
                HelperUpdater.CreateDirectory(folder, HelperLog.Log);

                model.SaveParameters(GetGameParametersFullPath(folder));

                model.SendCommandUpdateParametersInGame(gameInfo);
            }
        }

        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;

            // A missing file keeps the parameters already held or creates defaults, so the
            // property below is still assigned.
            model.LoadParameters(GetGameParametersFullPath(GetGameParametersFolder()));

            if (model.Parameters != null)
            {
                ApplyToAll = model.Parameters.applyToAll;
            }

            isParametersLoading = false;
        }
    }
}
