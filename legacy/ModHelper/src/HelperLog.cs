using System.IO;
using System.Text;
using System;
using ModHelper.Interfaces;
namespace ModHelper
{
    public class HelperLog : ILogger
    {
        protected const string basePath = "interactive_mod_log.txt";

        protected readonly string path;

        /// <summary>
        /// Создаёт базовый менеджер логов, пишет в файл, по умолчанию создаёт файл interactive_mod_log.txt
        /// </summary>
        /// <param name="path">Путь файла лога.</param>
        public HelperLog(string path = basePath)
        {
            // An empty path falls back to the default file name rather than the bare folder.
            if (string.IsNullOrEmpty(path)) path = basePath;
            this.path = Path.Combine(UtilitySettings.BaseFolder, path);
        }

        /// <summary>
        ///  Пишет в файл лога
        /// </summary>
        public virtual void Log(object obj)
        {
            // The file is opened and closed on every call, so each line is flushed at once.
            using (var sw = new StreamWriter(path, true, Encoding.UTF8)) sw.WriteLine(DateTime.Now.ToString("h:mm:ss ") + obj);
        }

        /// <summary>
        /// Затирает показания
        /// </summary>
        public virtual void LogClear()
        {
            // Opening without append truncates the file to zero length.
            using (var sw = new StreamWriter(path)) { }
        }
    }
}
