/*
 * Provides settings view models for games whose mod lives on Steam, plus a Dota 2 variant.
 * GameSettingsSteamModVM supplies localized texts and a command that opens SteamModURL and then
 * shows that URL in a popup. GameSettingsViewModelDota2 builds on GameSettingsSteamAuthVM, hides
 * both test-game menus and overrides the open-mod text.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.Windows;
using System.Windows.Input;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Feature.Popup.Notify;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsViewModelDota2 : GameSettingsSteamAuthVM
    {
        public GameSettingsViewModelDota2(GameSettingsModel gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
            HelperLog.LogConsole("GameSettingsDota2");
        }
        
        /// <summary>
        /// Returning a constant false hides the test-game menu for Dota 2 whatever the base class
        /// would decide.
        /// </summary>
        public override bool ShowTestGameMenu
        {
	        get { return false; }
        }
        
        public override bool ShowNotInstalledTestGameMenu
        {
	        get { return false; }
        }
        
        public override string SteamOpenModText
        {
	        get { return Lang.Instance.SteamOpenModDota2Text.Trans; }
        }
    }
    
    public class GameSettingsSteamModVM : GameSettingsVM
    {
        /// <summary>
        /// Starts as the literal "empty" until a caller assigns a real address, and the command
        /// uses it exactly as stored.
        /// </summary>
        public string SteamModURL { get; set; } = "empty";
        public GameSettingsSteamModVM(GameSettingsModel gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
            HelperLog.LogConsole("GameSettingsSteamMod");
        }

        public virtual string SteamOpenModText
        {
            get { return Lang.Instance.SteamOpenModText.Trans; }
        }
        
        public string SteamOpenModBtnText
        {
            get { return Lang.Instance.SteamOpenModBtnText.Trans; }
        }

        /// <summary>
        /// Each read of this property builds a new RelayCommand. The lambda reads SteamModURL when
        /// it runs, so a URL assigned later is still the one opened.
        /// </summary>
        public ICommand CmdSteamOpenMod { get { return new RelayCommand(o =>
        {
	        HelperLog.LogWithConsole("run CmdSteamOpenMod for " + Name);
	        Tools.SafeOpenUrl(SteamModURL, true);
	        // The popup is shown after the open attempt whether or not it succeeded, because the
	        // result of SafeOpenUrl is not checked.
	        NotifyWindow.CreateAndShow_CopyToClipboardPopup(SteamModURL, 5000);
        }); } }
    }
}
