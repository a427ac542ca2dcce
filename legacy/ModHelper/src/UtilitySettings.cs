using ModHelper.Interfaces;
using System;
using System.IO;

namespace ModHelper
{
    /// <summary> Вспомогательный класс, хранит и возвращает пути и настройки данных мода </summary>
    public class UtilitySettings
    {
        /// <summary> Имя команды обновления настроек </summary>
        public static string CommandUpdateSettingsID { get { return "command_update_parameters"; } }

        /// <summary>
        /// Every relative path in the library is combined with this folder.
        /// </summary>
        public static string BaseFolder { get { return SettingsUtils.BaseFolder; } set { SettingsUtils.BaseFolder = value; } }

        public static string SettingsFileName { get { return "settings.txt"; } }

        public static string SettingsPath { get { return Path.Combine(BaseFolder, SettingsFileName); } }

        /// <summary>
        /// Вспомогательный класс. при создании делает нужные папки.
        /// </summary>
        static UtilitySettings()
        {
            // Failure to create the folder is ignored; later file access will then fail and be
            // logged by the callers.
            try { Directory.CreateDirectory(BaseFolder); } catch (Exception) { }
        }

        /// <summary>
        /// Загружает настройки из файла и возвращает его. При сбое - возвращает дефолтный тип.
        /// </summary>
        public static T LoadSettings<T>(ILogger logger) where T : class
        {
            string filePath = String.Empty;
            try
            {
                filePath = SettingsPath;
                T result = UtilityJson.Generate(logger).FromFile<T>(filePath);
                if (logger != null) logger.Log("Settings loaded.");
                return result;
            }
            catch (FileNotFoundException) { if (logger != null) logger.Log("Can't load settings. File not found at " + filePath + ". Using standard."); }
            catch (Exception ex) { if (logger != null) logger.Log(string.Format("error: {0}. \n Can't load settings. Using standard.", ex)); }
            T defaultSettings = default(T);
            // Falls back to a fresh instance built with T's parameterless constructor; if that
            // fails too, null is returned.
            try { defaultSettings = Activator.CreateInstance<T>(); }
            catch (Exception ex) { if (logger != null) logger.Log(string.Format("error: {0}. \n Can't create default data class.", ex)); }
            return defaultSettings;
        }
    }
}
