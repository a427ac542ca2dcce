/*
 * Turns spawn-count values into combo box text. A translated postfix is appended when the count
 * equals or exceeds the Hades2 default maximum.
 */
namespace InteractiveGameClientWPF.Feature
{
    using Newtonsoft.Json;
    using InteractiveGameClientWPF.HelperUI;

    public class ComboBoxHades2SpawnCountConverter : ComboBoxBaseIntConverter
    {
        public static string ValueToComponentText(string value)
        {
            int spawnCount = Tools.SafeConvertToInt(value, 0);

            // For example, if the default maximum is N, "N" gets the default postfix, "N+1" gets
            // the unstable postfix, and anything smaller is returned unchanged.
            if (spawnCount == ParametersModelHades2.DefaultSpawnMaxCount)
            {
                return value + " " + Lang.Instance.Hades2SpawnCountDefaultPostfix.Trans;
            }
            if (spawnCount > ParametersModelHades2.DefaultSpawnMaxCount)
            {
                return value + " " + Lang.Instance.Hades2SpawnCountUnstablePostfix.Trans;
            }
            return value;
        }

        protected override string ValueToDisplayedText(string value)
        {
            return ValueToComponentText(value);
        }
    }


    /// <summary>
    /// Adds nothing to the base integer converter.
    /// </summary>
    public class ComboBoxHades2EliteConverter : ComboBoxBaseIntConverter
    {
    }



}
