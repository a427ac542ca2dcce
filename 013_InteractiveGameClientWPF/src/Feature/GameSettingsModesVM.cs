using System;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Settings page of a game played in modes (GameSettingsModelModes).
    /// </summary>
    public class GameSettingsModesVM : GameSettingsVM
    {
        public GameSettingsModesVM(GameSettingsModelModes gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
        }
    }
}
