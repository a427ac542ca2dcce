namespace ModHelper.Interfaces
{
    /// <summary>
    /// Интерфейс для реализации сисемы логов
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Пишет информацию
        /// </summary>
        /// <param name="obj">Информация для вывода</param>
        void Log(object obj);

        /// <summary>
        /// Удаляет напрочь логи для чистого LOG'а
        /// </summary>
        void LogClear();
    }
}
