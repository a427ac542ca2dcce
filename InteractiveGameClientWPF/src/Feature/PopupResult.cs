namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Result from custom popup
    /// </summary>
    /// <typeparam name="T">data type with result</typeparam>
    public class PopupResult<T> : IPopupResult<T>
    {
        private readonly T storedData;

        public PopupResult(T data)
        {
            storedData = data;
        }

        /// <summary>
        /// Get popup result
        /// </summary>
        public T GetResult()
        {
            return storedData;
        }

        /// <summary>
        /// Get popup result if has value else default value
        /// </summary>
        /// <param name="defaultValue">default value for if result is not exists</param>
        public T GetResultOrDefault(T defaultValue)
        {
            // For a value type T, HasValue is always true, so the default is only used for a null
            // reference or empty Nullable.
            return HasValue ? storedData : defaultValue;
        }

        /// <summary>
        /// result is exists or default
        /// </summary>
        public bool HasValue => storedData != null;
    }
}
