/*
 * WPF view-model base for a Chaos Plugin game's parameters. It keeps the IsShowConsole dependency
 * property in step with the plugin parameters of the model supplied by the subclass. When the UI
 * changes the property, OnParametersChanged copies the value into the parameters, saves them to
 * "<game>_parameters.json" in the local settings folder and sends an update command to the game.
 * Opening the menu reloads from disk and pushes the value back into the property with change
 * handling switched off, so a load neither saves nor resends.
 */
namespace InteractiveGameClientWPF.Feature
{
    using System;
    using System.Windows;
    using HelperIO;
    using HelperUI;
    using System.IO;
    using Extension;

    public abstract class GameParametersChaosPluginVM<T> : GameParametersVM
        where T : ChaosPluginParametersBase
    {
        /// <summary>
        /// Defaults to ChaosPluginParametersBase.DefaultIsShowConsole, and the callback runs on
        /// every value change.
        /// </summary>
        public static readonly DependencyProperty IsShowConsoleProperty = DependencyProperty.Register(nameof(IsShowConsole), typeof(bool), typeof(GameParametersChaosPluginVM<T>), new PropertyMetadata(ChaosPluginParametersBase.DefaultIsShowConsole, OnChaosPluginPropertyChanged));

        protected readonly IGameInfo gameInfo;

        public GameParametersChaosPluginVM(IGameInfo info, string gameName): base(gameName)
        {
            gameInfo = info;
        }

        /// <summary>
        /// Subclasses supply the model, parameters and config. Any of them may be null; the
        /// matching step is then skipped.
        /// </summary>
        protected abstract GameParametersModel<T> BaseParametersModel { get; }

        /// <summary>
        /// Cleared while loading so that setting IsShowConsole from the model does not trigger a
        /// save and resend.
        /// </summary>
        protected bool isEnableTriggerOnParametersChanged = true;

        public override Func<GameParametersBase> FactoryModParameters
        {
            get
            {
                // Each call of the returned factory builds a new snapshot from the current
                // parameters and config. The config is serialized to a string inside
                // ChaosPluginParameters.
                return () => { return new ChaosPluginParameters(this.PluginParameters, this.PluginConfig); };
            }
        }

        public string ChaosPluginBlockDescription => Lang.Instance.ChaosPluginBlockDescription.Trans;
        public string ChaosPluginParameterShowConsole => Lang.Instance.ChaosPluginParameterShowConsole.Trans;

        protected abstract ChaosPluginParametersBase PluginParameters { get;}
        protected abstract ChaosPluginConfigBase PluginConfig { get;}

        protected static void OnChaosPluginPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by all instances, so it checks the flag of the
            // instance whose property changed.
            if (d is GameParametersChaosPluginVM<T> gameParametersChaosPluginVM && gameParametersChaosPluginVM.isEnableTriggerOnParametersChanged)
            {
                gameParametersChaosPluginVM.OnParametersChanged();
            }
        }

        protected virtual string GetSettingPath()
        {
            // For example, GameName "Hades2" gives "Hades2_parameters.json". Subclasses may
            // override it.
            return Path.Combine(GetLocalSettingsFolder(), $"{GameName}_parameters.json");
        }

        protected virtual void OnParametersChanged()
        {
            try
            {
                var pluginParameter = this.PluginParameters;

                if (pluginParameter != null)
                {
                    pluginParameter.isShowConsole = this.IsShowConsole;
                }

                var baseModel = this.BaseParametersModel;

                if ((baseModel) != null)
                {
                    // The folder is ensured before saving, and saving comes before the game is
                    // told to update.
                    CreateLocalDirectoryIfNoExist(GameName);

                    baseModel.SaveParameters(GetSettingPath());

                    baseModel.SendCommandUpdateParametersInGame(gameInfo);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GameParametersChaosPluginVM->OnParametersChanged unexpected error: {e}");
            }
        }

        protected virtual void OnChaosPluginModelChanged()
        {
            try
            {
                var pluginParameter = this.PluginParameters;

                if (pluginParameter != null)
                {
                    // Setting the property fires the change callback. OnMenuParametersSelected
                    // disables the flag first so this does not save again.
                    this.IsShowConsole = pluginParameter.isShowConsole;
                }

            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GameParametersChaosPluginVM->OnChaosPluginModelChanged unexpected error: {e}");
            }
        }

        public bool IsShowConsole
        {
            get { return (bool)GetValue(IsShowConsoleProperty); }

            set
            {
                this.SetValue(IsShowConsoleProperty, value);
            }
        }
        public override void OnMenuParametersSelected()
        {
            var baseModel = this.BaseParametersModel;

            if (baseModel is not null)
            {
                // Switched back on after the try/catch, so a failed load cannot leave change
                // handling off.
                isEnableTriggerOnParametersChanged = false;

                try
                {
                    baseModel.LoadParameters(GetSettingPath());

                    OnChaosPluginModelChanged();
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"GameParametersChaosPluginVM->OnChaosPluginModelChanged unexpected error: {e}");
                }

                isEnableTriggerOnParametersChanged = true;
            }
        }
    }

}
