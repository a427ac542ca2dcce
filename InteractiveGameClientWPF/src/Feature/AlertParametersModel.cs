/*
 * Holds the parameters for one named alert. They are loaded from a per-name JSON file in the local
 * settings folder, or built as defaults when that file does not exist. The constructor fixes the
 * file path from the name and loads at once, so Data is set before the object is returned unless
 * loading throws. UpdateParameters replaces Data and by default writes it back as indented JSON. A
 * null input or a failed write leaves Data as freshly generated defaults.
 */
namespace InteractiveGameClientWPF.Feature
{
    using HelperIO;
    using Newtonsoft.Json;
    using System;
    using System.IO;


    public class AlertParametersModel
    {
        /// <summary>
        /// The current parameters. This class replaces the whole object and never edits it in
        /// place.
        /// </summary>
        public AlertParameters Data { get; private set; }

        /// <summary>
        /// Computed once in the constructor from the name. Whether a file exists at this path
        /// decides between defaults and custom data.
        /// </summary>
        protected string customParametersPath;

        protected readonly string name;

        public AlertParametersModel(string name)
        {
            this.name = name;

            customParametersPath = GetAlertParametersPath(name);
            LoadParameters();
        }

        /// <summary>
        /// Builds a new AlertParameters whose common sound path points at the default sound in the
        /// app data folder. If resolving that path throws, the error is logged and the object is
        /// returned without the path set.
        /// </summary>
        private AlertParameters GenerateDefaultAlertData()
        {
            AlertParameters parameters = new AlertParameters();
            try
            {
                parameters.CommonSoundAlertPath = HelperUpdater.GetAppPath(new[] { HelperUpdater.NameDataFolder, "alert_default_sound.mp3" });
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Generate ParametersAlert error: {e}");
            }

            return parameters;
        }

        /// <summary>
        /// Static so callers can locate the file without an instance. For example, name "follow"
        /// gives "&lt;local settings folder&gt;/alert_custom_follow_parameters.json".
        /// </summary>
        public static string GetAlertParametersPath(string name)
        {
            return Path.Combine(GameParametersVM.GetLocalSettingsFolder(), $"alert_custom_{name}_parameters.json");
        }

        public void LoadParameters()
        {
            try
            {
                GameParametersVM.CreateLocalDirectoryIfNoExist(name);

                // Defaults are not written to disk here, so IsDefaultParameters stays true until
                // UpdateParameters saves a file.
                if (IsDefaultParameters)
                {
                    HelperLog.LogWithConsole($"Used default parameters for {name}");
                    Data = GenerateDefaultAlertData();

                    HelperLog.LogWithConsole("loading completed");
                }
                else
                {
                    ReadParametersFromJson(customParametersPath);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"{name} parameters error: {e}");
            }
        }

        /// <summary>
        /// Checks the disk on every read, so it reflects files created or deleted after
        /// construction.
        /// </summary>
        public bool IsDefaultParameters => File.Exists(customParametersPath) == false;

        public void UpdateParameters(AlertParameters parameters, bool needSave = true)
        {
            if (parameters is null)
            {
                Data = GenerateDefaultAlertData();

                HelperLog.LogWithConsole($"UpdateParameters {name} parameters null error");
            }
            else
            {
                Data = parameters;
            }

            // With needSave false, only the in-memory Data changes and the file is left as it was.
            if (needSave == false)
            {
                return;
            }

            try
            {
                WriteParametersToJson(Data, customParametersPath);
            }
            catch (Exception e)
            {
                // After a failed write, the values just passed in are dropped in favour of
                // defaults.
                Data = GenerateDefaultAlertData();

                HelperLog.LogWithConsole($"Write {name} parameters error: {e}");
            }
        }

        private void WriteParametersToJson(AlertParameters parameters, string path)
        {
            string json = JsonConvert.SerializeObject(parameters, Formatting.Indented);

            using (StreamWriter sw = new StreamWriter(path))
            {
                sw.Write(json);
            }
        }

        private void ReadParametersFromJson(string path)
        {
            using (StreamReader sr = new StreamReader(path))
            {
                string data = sr.ReadToEnd();
                // JSON that deserializes to null, such as the literal "null", falls back to
                // defaults instead of leaving Data null.
                Data = JsonConvert.DeserializeObject<AlertParameters>(data) ?? GenerateDefaultAlertData();
            }
        }
    }
}
