using ModHelper.Interfaces;
using System.IO;

namespace ModHelper
{
    /// <summary> Вспомогательный класс, осуществляет работу с данными и типами данных, переведённых через Json.</summary>
    public class UtilityJson
    {
        public static IJsonUtil Generate(ILogger logger)
        {
            // The debug flag file is looked up relative to the working directory, not the mod data
            // folder.
            bool isDebug = File.Exists(".mod_debug");
            return new HelperJson(logger, isDebug);
        }
    }
}
