/*
 * Holds either a value or an error message.
 */
namespace InteractiveGameClientWPF.Utility
{
    internal readonly struct OptionValue<T>
    {
        public readonly T value;
        public readonly string error;
        private OptionValue(T value, string error)
        {
            this.value = value;
            this.error = error;
        }

        /// <summary>
        /// HasValue tests for null, so for value types it is always true, even on an Error result
        /// holding default(T).
        /// </summary>
        public bool HasValue { get { return value != null; } }
        public bool HasError { get { return error != null; } }
        public static OptionValue<T> Value(T value) { return new OptionValue<T>(value, null); }
        /// <summary>
        /// A null message becomes an empty string, so HasError is true for every Error result.
        /// </summary>
        public static OptionValue<T> Error(string error) { return new OptionValue<T>(default(T), error ?? ""); }
    }
}
