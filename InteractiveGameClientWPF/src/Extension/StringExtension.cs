using System;

namespace InteractiveGameClientWPF.Extension
{
    /// <summary>
    /// Extension methods for string
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Truncate string with min(maxLength, str.length)
        /// </summary>
        /// <param name="str">string for truncation</param>
        /// <param name="maxLength">max allowed length</param>
        public static string SafeTruncate(this string str, int maxLength)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            // A negative maxLength makes Substring throw, so callers must pass zero or more.
            return str.Length <= maxLength ? str : str.Substring(0, Math.Min(maxLength, str.Length));
        }
        
        /// <summary>
        /// Substring the str from startIndex to the end of string
        /// Also can return null or ""
        /// </summary>
        public static string SafeSubstring(this string str, int startIndex)
        {
            // A startIndex equal to the length returns an empty string; a negative startIndex
            // still throws from Substring.
            if (str == null || str.Length < startIndex)
            {
                return null;
            }
            return str.Substring(startIndex, str.Length - startIndex);
        }

        /// <summary>
        /// Substring with from startIndex to startIndex + length
        /// Length is min(length, maxRealLength)
        /// Also can return null or ""
        /// </summary>
        public static string SafeSubstring(this string str, int startIndex, int length)
        {
            if (str == null)
            {
                return null;
            } 
            if (startIndex < 0 || length < 0)
            {
                return "";
            }

            // Clamps to the string end, e.g. "abc" with start 5 and length 2 gives start 3, length
            // 0, so the result is empty.
            int startLength = Math.Min(startIndex, str.Length);
            int startAndSubLength = str.Length - startLength;
            int newSubLength = Math.Min(length, startAndSubLength);
            return str.Substring(startLength, newSubLength);
        }
    }
}
