/*
 * Stores the single applyToAll option as a plain text file of name=value pairs joined by "&", by
 * overriding save and load. Saving always writes a file and creates default parameters first if
 * none are held. Loading parses the file if it exists, keeps the held parameters or creates
 * defaults if it does not, and falls back to defaults after any exception. Unknown keys and
 * malformed pairs are skipped, so a partial file still yields a complete parameters object.
 */
using InteractiveGameClientWPF.HelperUI;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersZomboid : GameParametersBase
    {
        public const bool DEFAULT_APPLY_TO_ALL = true;

        public bool applyToAll = DEFAULT_APPLY_TO_ALL;
    }

    public class ParametersZomboidModel : GameParametersModel<ParametersZomboid>
    {
        private const string SEPARATOR = "&";
        private const string EQUAL = "=";

        private const string PARAM_NAME_APPLY_TO_ALL = "applyToAll";

        private string CustomSerializer(ParametersZomboid parameters)
        {
            if (parameters == null)
            {
                HelperIO.HelperLog.LogWithConsole("CustomSerializer ParametersZomboid null");
                return string.Empty;
            }
            // Produces e.g. "applyToAll=True", because a bool interpolates as True or False; only
            // one pair is written, so SEPARATOR never appears in the output.
            return $"{PARAM_NAME_APPLY_TO_ALL}{EQUAL}{parameters.applyToAll}";
        }

        private ParametersZomboid CustomDeserializer(string text)
        {
            var parameters = new ParametersZomboid();

            // Example: "applyToAll=True&x=1" splits into two items; empty pieces from "&&" or a
            // trailing "&" are dropped.
            var strArgs = text.Split(SEPARATOR.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            if (strArgs == null)
            {
                HelperIO.HelperLog.LogWithConsole("CustomDeserializer: get event info error. Wrong args.");
                return parameters;
            }

            char[] equalArr = EQUAL.ToCharArray();
            foreach (var item in strArgs)
            {
                // Items such as "applyToAll" or "a=b=c" do not split into exactly two parts and
                // are logged and skipped; "applyToAll=" also fails because its empty value is
                // removed.
                var itemArr = item.Split(equalArr, System.StringSplitOptions.RemoveEmptyEntries);
                if (itemArr.Length != 2)
                {
                    HelperIO.HelperLog.LogWithConsole("CustomDeserializer: invalid item error. Item=" + item);
                    continue;
                }

                var fieldName = itemArr[0];
                var value = itemArr[1];

                // The key match is exact and case-sensitive, so "ApplyToAll=False" is ignored and
                // "x=1" is skipped silently.
                if (fieldName == PARAM_NAME_APPLY_TO_ALL)
                {
                    // The field's current value, still the default unless an earlier pair in the
                    // same text set it, is passed as the fallback argument.
                    parameters.applyToAll = Tools.SafeConvertToBoolean(value, parameters.applyToAll);
                }
            }

            return parameters;
        }

        public override void SaveParameters(string path)
        {
            try
            {
                // Missing parameters are replaced with defaults so the written file always holds a
                // full pair.
                if (Parameters == null)
                {
                    Parameters = new ParametersZomboid();
                }
                var output = CustomSerializer(Parameters);
                // StreamWriter overwrites any existing file, and the using declaration flushes and
                // closes it when the try block ends.
                using var writer = new System.IO.StreamWriter(path);
                writer.Write(output);
            }
            catch (System.Exception err)
            {
                HelperIO.HelperLog.LogWithConsole($"SaveParameters error: {err}");
            }
        }

        public override void LoadParameters(string path)
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    using var stream = new System.IO.StreamReader(path);
                    string output = stream.ReadToEnd();
                    Parameters = CustomDeserializer(output);
                }
                else
                {
                    // With no file, the parameters already held are kept rather than reset, so
                    // values set in memory survive a missing file.
                    if (Parameters == null)
                    {
                        Parameters = new ParametersZomboid();
                    }
                }
            }
            catch (System.Exception err)
            {
                HelperIO.HelperLog.LogWithConsole($"LoadParameters error: {err}");
                // Any read or parse exception resets to defaults and discards the parameters held
                // before.
                Parameters = new ParametersZomboid();
                HelperIO.HelperLog.LogWithConsole("Generated default parameters");
            }
        }
    }
}
