using System;
using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Don't Starve Together, started through its launcher.
    /// </summary>
    public class GameSettingsModelLauncherDST : GameSettingsModelLauncher
    {
        public GameSettingsModelLauncherDST() : base(GameNames.dst)
        {
        }
    }

    /// <summary>
    /// Don't Starve Together's settings page; its mod comes from the Steam workshop.
    /// </summary>
    public class GameSettingsVM_DST : GameSettingsSteamModVM
    {
        public GameSettingsVM_DST(GameSettingsModel gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
        }
    }
}
