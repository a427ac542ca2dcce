namespace InteractiveGameClientWPF.Feature
{
    using HelperIO;
    using Newtonsoft.Json;

    /// <summary>
    /// General params for all Chaos Plugin games.
    /// Contains fields with values sended to a game to changing events behaviour.
    /// Can be inherited and/or extended. If so json serialization will be polymorphic.
    /// Class not contain logic.
    /// </summary>
    public class ChaosPluginParameters : ChaosPluginParametersBase
    {
        /// <summary>
        /// Serialized mod config. Serialize -> Deserialize used for safe type casting.
        /// </summary>
        public string modConfig;

        /// <summary>
        /// Copies only the console flag from the given parameters and stores the config as a JSON
        /// string. With null parameters the flag becomes false, not DefaultIsShowConsole.
        /// </summary>
        public ChaosPluginParameters(ChaosPluginParametersBase parameters, ChaosPluginConfigBase config)
        {
            isShowConsole = parameters?.isShowConsole ?? false;

            try
            {
                // A null config leaves modConfig null. The console flag above is already set, so
                // the object is still usable.
                if (config is null)
                {
                    return;
                }

                // Serialization errors are logged, not thrown, so a failing config yields
                // parameters with modConfig left null.
                modConfig = JsonConvert.SerializeObject(config);
            }
            catch (System.Exception e)
            {
                HelperLog.LogWithConsole($"ChaosPluginParameters ctor error: {e}");
            }
        }
    }

    /// <summary>
    /// Base for the Chaos Plugin parameter types. The console flag defaults from a static that can
    /// be changed before instances are created.
    /// </summary>
    public class ChaosPluginParametersBase : GameParametersBase
    {
        /// <summary>
        /// Need for start in the IDE. To prevent starting some console windows.
        /// </summary>
        public static bool DefaultIsShowConsole = true;
        /// <summary>
        /// Show/Hide console window in the Chaos Plugin Game.
        /// </summary>
        public bool isShowConsole = DefaultIsShowConsole;

        public ChaosPluginParametersBase()
        {
        }
    }

    /// <summary>
    /// General config for all Chaos Plugin games.
    /// Contains fields with params for changing events defaults.
    /// Values from the fields can be changed by config file or in the App.
    /// Class not contain logic.
    /// </summary>
    public abstract class ChaosPluginConfigBase
    {
        /// <summary>
        /// Configs derive from this type and are only ever handled as serialized JSON via
        /// ChaosPluginParameters.
        /// </summary>
        protected ChaosPluginConfigBase()
        {
        }
    }
}
