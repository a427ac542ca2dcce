/*
 * Writes log lines to the console, each starting with the local time. Levelled messages get a
 * coloured tag such as [WARN], and their text first goes through a UTF-8 round trip that replaces
 * characters UTF-8 cannot encode with "_". Console failures are handed to onLogWriteError rather
 * than thrown. The clearing methods do nothing.
 */
using System;
using ModHelper.Interfaces;

namespace ModHelper.Loggers
{
    public class ConsoleLogger : ILogger
    {
        public ConsoleColor commonColor = ConsoleColor.DarkGray;
        public ConsoleColor debugColor = ConsoleColor.Gray;
        public ConsoleColor infoColor = ConsoleColor.White;
        public ConsoleColor warningColor = ConsoleColor.Yellow;
        public ConsoleColor errorColor = ConsoleColor.Red;
        public bool enableDebugLog = false;
        public Action<Exception> onLogWriteError;
        
        /// <summary>
        /// 12-hour clock with milliseconds and no AM/PM mark; 15:07:09.042 prints as 3:07:09:042.
        /// </summary>
        protected virtual string LogTime => DateTime.Now.ToString("h:mm:ss:fff");
        private const string NULL_INPUT_TEXT = "null input";
        
        public virtual void LogWithColor(string text, string prefix, ConsoleColor prefixColor)
        {
            try
            {
                // Only the time and tag are coloured; ResetColor restores the default colours
                // before the message text.
                Console.ForegroundColor = prefixColor;
                Console.Write(LogTime + " " + prefix + " ");
                Console.ResetColor();
                Console.WriteLine(ConvertToValidUTF8(text));
            }
            catch (Exception e)
            {
                // With no handler set, the exception is swallowed and the line is lost.
                onLogWriteError?.Invoke(e);
            }
        }
        
        /// <summary>
        /// The replacement fallbacks make encoding and decoding substitute "_" instead of throwing,
        /// so a lone surrogate char becomes "_".
        /// </summary>
        protected static readonly System.Text.Encoding utf8Encoder = System.Text.Encoding.GetEncoding(
            "UTF-8",
            new System.Text.EncoderReplacementFallback("_"),
            new System.Text.DecoderReplacementFallback("_")
        );
        
        public static string ConvertToValidUTF8(string s)
        {
            try
            {
                // A null s throws here, and the method then returns the error text instead.
                var encodedBytes = utf8Encoder.GetBytes(s);
                return utf8Encoder.GetString(encodedBytes);
            }
            catch (Exception e)
            {
                return $"text conversion error: {e}";
            }
        }
        
        protected virtual void LogWithPrefix(object obj, string prefix, ConsoleColor color)
        {
            LogWithColor(obj?.ToString() ?? NULL_INPUT_TEXT, prefix, color);
        }
        
        public virtual void Log(object obj)
        {
            try
            {
                Console.ForegroundColor = commonColor;
                Console.Write(LogTime + " ");
                Console.ResetColor();
                // Plain lines skip the UTF-8 cleanup that the levelled methods apply.
                Console.WriteLine(obj?.ToString() ?? NULL_INPUT_TEXT);
            }
            catch (Exception e)
            {
                onLogWriteError?.Invoke(e);
            }
        }
        
        public virtual void LogDebug(object obj)
        {
            // Debug lines are dropped unless enableDebugLog is set, and it defaults to false.
            if (!enableDebugLog) return;
            LogWithPrefix(obj, "[DEBUG]", debugColor);
        }
        
        public virtual void LogInfo(object obj)
        {
            LogWithPrefix(obj, "[INFO]", infoColor);
        }
        
        public virtual void LogWarn(object obj)
        {
            LogWithPrefix(obj, "[WARN]", warningColor);
        }
        
        public virtual void LogError(object obj)
        {
            LogWithPrefix(obj, "[ERROR]", errorColor);
        }

        public virtual void LogWarning(object obj) => LogWarn(obj);

        public virtual void LogClear() => ClearLog(null);
        
        public virtual void ClearLog(Action<string> onError)
        {
            // nothing to do
        }
        
        public virtual void ClearLogBySize(int fileSizeInBytes, Action<string> onError) 
        {
            // nothing to do
        }
    }
}
