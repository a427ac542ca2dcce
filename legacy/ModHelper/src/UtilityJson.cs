using ModHelper.Interfaces;
using System;
using System.IO;

namespace ModHelper
{
    /// <summary> Вспомогательный класс, осуществляет работу с данными и типами данных, переведённых через Json.</summary>
    public class UtilityJson
    {
        static Func<IJsonUtil> customGenerator;

        public static IJsonUtil Generate(ILogger logger)
        {
            if (customGenerator != null)
                return customGenerator();
            // The debug flag file is looked up relative to the working directory, not the mod data
            // folder.
            bool isDebug = File.Exists(".mod_debug");
            return new HelperJson(logger, isDebug);
        }

        /// <summary>
        /// Sets the json utility that Generate, and JsonUtils.Generate, hand out from now on.
        /// </summary>
        public static void RegisterCustomGenerator(Func<IJsonUtil> generator)
        {
            customGenerator = generator;
            JsonUtils.RegisterCustomGenerator(generator);
        }
    }
}
