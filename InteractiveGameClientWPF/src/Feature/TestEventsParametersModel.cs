/*
 * Loads and saves TestEventsParameters as indented JSON in test_events_parameters.json inside the
 * local settings folder. The constructor fixes the path and loads at once, using defaults while no
 * file exists; UpdateParameters replaces Data and, unless told not to, writes it back.
 */
using HelperIO;
using Newtonsoft.Json;
using System;
using System.IO;

namespace InteractiveGameClientWPF.Feature
{
    public class TestEventsParametersModel
    {
        protected string customParametersPath;

        public TestEventsParametersModel()
        {
            // The path must be set before LoadParameters, which checks it for existence.
            customParametersPath = GetParametersPath();
            LoadParameters();
        }

        public TestEventsParameters Data { get; private set; }

        protected string GetParametersPath()
        {
            return Path.Combine(
                GameParametersVM.GetLocalSettingsFolder(),
                "test_events_parameters.json");
        }

        public bool IsDefaultParameters
        {
            // Re-checked on every read, so it turns false once UpdateParameters has written the
            // file.
            get => !File.Exists(customParametersPath);
        }

        public void LoadParameters()
        {
            try
            {
                if (IsDefaultParameters)
                {
                    HelperLog.LogWithConsole(
                        $"{nameof(TestEventsParametersModel)} used default parameters");
                    Data = new TestEventsParameters();
                }
                else
                    ReadParametersFromJson(customParametersPath);
            }
            catch (Exception ex)
            {
                // A failed read leaves Data as it was, which is null after a failure during
                // construction.
                HelperLog.LogWithConsole(
                    $"{nameof(TestEventsParametersModel)} error: {ex}");
            }
        }

        public void UpdateParameters(TestEventsParameters parameters, bool needSave = true)
        {
            if (parameters == null)
            {
                // A null argument is replaced by defaults, and these defaults are then saved like
                // any other value.
                this.Data = new TestEventsParameters();
                HelperLog.LogWithConsole(
                    $"{nameof(TestEventsParametersModel)} UpdateParameters parameters null error");
            }
            else
                this.Data = parameters;

            // needSave false keeps the change in memory only.
            if (!needSave)
                return;

            try
            {
                WriteParametersToJson(Data, customParametersPath);
            }
            catch (Exception ex)
            {
                // On a failed write Data falls back to defaults, discarding the values just passed
                // in.
                this.Data = new TestEventsParameters();
                HelperLog.LogWithConsole(
                    $"{nameof(TestEventsParametersModel)} write parameters error: {ex}");
            }
        }

        private void WriteParametersToJson(TestEventsParameters parameters, string path)
        {
            var json = JsonConvert.SerializeObject(parameters, Formatting.Indented);
            // StreamWriter with a path overwrites any existing file rather than appending.
            using (var sw = new StreamWriter(path))
            {
                sw.Write(json);
            }
        }

        private void ReadParametersFromJson(string path)
        {
            using (StreamReader r = new StreamReader(path))
            {
                var json = r.ReadToEnd();
                // The ?? covers a file holding the JSON literal null.
                this.Data =
                    JsonConvert.DeserializeObject<TestEventsParameters>(json) ??
                    new TestEventsParameters();
            }
        }
    }
}
