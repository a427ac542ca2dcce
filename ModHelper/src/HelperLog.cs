/*
 * Writes timestamped lines to a UTF-8 file, reopening it in append mode for each line, and echoes
 * tagged messages to the console with a colored prefix. The tagged methods go through
 * LogWithConsole, which writes to the file via Log and to the console via LogConsole; isLogFile
 * and isLogConsole switch each output off. If the directory is missing, path stays null and file
 * writes and ClearLog do nothing.
 */
using System;
using System.IO;
using System.Text;
using ModHelper.Interfaces;

namespace ModHelper
{
	public class HelperLog : ILoggerWithConsole
	{
		protected readonly string path;
		protected const string baseLogName = "interactive_mod_log.txt";


		public HelperLog(string logDir) : this(logDir, baseLogName) { }

		public bool isLogConsole = true;
		public bool isLogFile = true;
		public ConsoleColor infoColor = ConsoleColor.White;
		public ConsoleColor warningColor = ConsoleColor.Yellow;
		public ConsoleColor errorColor = ConsoleColor.Red;

		public HelperLog(string logDir, string logFname)
		{
			// An empty logDir puts the file in the working directory; a directory that does not
			// exist leaves path null.
			if (logDir == "" || Directory.Exists(logDir))
			{
				path = Path.Combine(logDir, logFname);
			}
		}


		protected virtual void WriteToFile(string s)
		{
			if (path == null)
				return;
			using (var sw = new StreamWriter(path, true, Encoding.UTF8))
			{
				sw.WriteLine(s);
			}
		}

		/// <summary>
		/// Uses a 12-hour clock without AM/PM, so 3:07:09.045 in the morning and in the afternoon
		/// both print as 3:07:09:045.
		/// </summary>
		protected virtual string LogTime => DateTime.Now.ToString("h:mm:ss:fff");

		public virtual void Log(object obj)
		{
			if(isLogFile)
				WriteToFile($"{LogTime} {obj}");
		}


		public virtual void LogConsole(string text, string prefix, ConsoleColor prefixColor)
		{
			// Only the time and prefix are colored; ResetColor restores the color before the
			// message text.
			Console.ForegroundColor = prefixColor;
			Console.Write(LogTime + " " + prefix + " ");
			Console.ResetColor();
			Console.WriteLine(text);
		}

		protected virtual void LogWithConsole(object obj, string prefix, ConsoleColor color)
		{
			// The file line carries the prefix after the time, e.g. '3:07:09:045 [ERROR] text'.
			Log($"{prefix} {obj}");
			if(isLogConsole)
				LogConsole(obj.ToString(), prefix, color);
		}

		public virtual void LogInfo(object obj) => LogWithConsole(obj, "[INFO]", infoColor);

		public virtual void LogWarning(object obj) => LogWithConsole(obj, "[WARNING]", warningColor);

		public virtual void LogError(object obj) => LogWithConsole(obj, "[ERROR]", errorColor);

		public virtual void LogDebug(object obj) => LogWithConsole(obj, "[DEBUG]", infoColor);

		public virtual void LogWarn(object obj) => LogWarning(obj);

		public virtual void LogClear() => ClearLog(null);


		// Console only

		public virtual void LogInfoConsoleOnly(object obj)
		{
			if(isLogConsole)
				LogConsole(obj.ToString(), "[INFO]", infoColor);
		}

		public virtual void LogWarningConsoleOnly(object obj)
		{
			if(isLogConsole)
				LogConsole(obj.ToString(), "[WARNING]", warningColor);
		}

		public virtual void LogErrorConsoleOnly(object obj)
		{
			if(isLogConsole)
				LogConsole(obj.ToString(), "[ERROR]", errorColor);
		}


		// File only

		public virtual void LogInfoFileOnly(object obj) => Log($"[INFO] {obj}");
		public virtual void LogWarningFileOnly(object obj) => Log($"[WARNING] {obj}");
		public virtual void LogErrorFileOnly(object obj) => Log($"[ERROR] {obj}");


		// Clear Log

		public virtual void ClearLog(Action<string> onError)
		{
			if (path == null) 
				return;

			try
			{
				// Opening a StreamWriter without append truncates the file to zero length; errors
				// go to onError if one is given.
				using(new StreamWriter(path)) {};
			}
			catch (Exception e) {
				if(onError != null)
					onError.Invoke($"ClearLog error: {e}");
			}
		}

		public virtual void ClearLogBySize(int fileSizeInBytes, Action<string> onError) {
			try
			{
				// A null path makes FileInfo throw, which is reported through onError. With
				// fileSizeInBytes 1048576, a 2 MB file is emptied, while a file of exactly 1048576
				// bytes is kept.
				var fi = new FileInfo(path);
				if(fi.Exists && fi.Length > fileSizeInBytes)
					ClearLog(onError);
			}
			catch (Exception e) {
				if(onError != null)
					onError.Invoke($"ClearLogBySize error: {e}");
			}
		}
	}
}
