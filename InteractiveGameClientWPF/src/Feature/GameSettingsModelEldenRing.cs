using System;
using System.Collections.Generic;
using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Elden Ring: a chaos plugin game whose versions are given by ComplexVM.
    /// </summary>
    public class GameSettingsModelEldenRing : GameSettingsModelChaosPlugin
    {
        public GameSettingsModelEldenRing(string defaultVersionId, string defaultOldVersionId, Dictionary<string, VersionInfo> versions)
            : base(GameNames.eldenring, defaultVersionId, defaultOldVersionId, versions)
        {
        }
    }

    /// <summary>
    /// Elden Ring's settings page: the chaos plugin page for its model.
    /// </summary>
    public class GameSettingsEldenRingVM : GameSettingsChaosPluginVM
    {
        public GameSettingsEldenRingVM(GameSettingsModelEldenRing gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
        }
    }

    /// <summary>
    /// Elden Ring's mod parameters: the chaos plugin's console flag; the plugin has no config of
    /// its own.
    /// </summary>
    public class ParametersViewModelEldenRing : GameParametersChaosPluginVM<ChaosPluginParametersBase>
    {
        private readonly GameParametersModel<ChaosPluginParametersBase> model = new GameParametersModel<ChaosPluginParametersBase>();

        public ParametersViewModelEldenRing(IGameInfo info) : base(info, GameNames.eldenring.ToString())
        {
        }

        protected override GameParametersModel<ChaosPluginParametersBase> BaseParametersModel => model;
        protected override ChaosPluginParametersBase PluginParameters => model.Parameters;
        protected override ChaosPluginConfigBase PluginConfig => null;
    }
}
