namespace ModHelper.Interfaces
{
    /// <summary>
    /// Расширенный отладочный логгер
    /// </summary>
    public interface IDebugLogger : ILogger
    {
        /// <summary>
        /// Пишет отладочную информацию
        /// </summary>
        void LogDebugInfo(object obj);

        /// <summary>
        /// Пишет отладочное предупреждение
        /// </summary>
        void LogDebugWarning(object obj);

        /// <summary>
        /// Пишет отладочную ошибку
        /// </summary>
        void LogDebugError(object obj);
    }
}
