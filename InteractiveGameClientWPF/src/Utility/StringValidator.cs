using System.Linq;

namespace InteractiveGameClientWPF.Utility
{
    /// <summary>
    /// Cleans viewer names before they are shown, sent to a game or spoken by an alert.
    /// </summary>
    public static class StringValidator
    {
        public const int MaxUsernameLength = 32;

        /// <summary>
        /// Drops control characters, trims, and cuts the name to MaxUsernameLength; null gives "".
        /// </summary>
        public static string ValidateUsername(string username)
        {
            if (string.IsNullOrWhiteSpace(username))
                return "";
            string clean = new string(username.Where(c => !char.IsControl(c)).ToArray()).Trim();
            return clean.Length > MaxUsernameLength ? clean.Substring(0, MaxUsernameLength).TrimEnd() : clean;
        }

        /// <summary>
        /// Keeps printable ASCII only, for games whose text cannot show other characters.
        /// </summary>
        public static string ValidateUsernameOnlyEnglish(string username)
        {
            return new string(ValidateUsername(username).Where(c => c >= ' ' && c <= '~').ToArray()).Trim();
        }

        /// <summary>
        /// Keeps letters, digits, spaces and - _ . ' so that a voice alert reads the name.
        /// </summary>
        public static string ValidateUsernameForAlert(string username)
        {
            return new string(ValidateUsername(username)
                .Where(c => char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_' || c == '.' || c == '\'')
                .ToArray()).Trim();
        }
    }
}
