/*
 * Loads a settings object of type T from settings.txt under a settable base folder, deserializing
 * it through JsonUtils. Any failure is logged and replaced by a default-constructed T, or by null
 * when T cannot be constructed.
 */
using System;
using System.IO;
using ModHelper.Interfaces;

namespace ModHelper
{
	public class SettingsUtils
	{
		/// <summary>
		/// SettingsPath is computed on each read, so changing BaseFolder moves it too.
		/// </summary>
		public static string BaseFolder { get; set; } = "ChaosTricks_InteractiveModData";

		public static string CommandUpdateSettingsID => "command_update_parameters";

		public static string SettingsFileName => "settings.txt";

		public static string SettingsPath => Path.Combine(BaseFolder, SettingsFileName);

		public static T LoadSettings<T>(IDebugLogger logger) where T : class
		{
			string path = string.Empty;
			try
			{
				path = SettingsPath;
				var sets = JsonUtils.Generate(logger).FromFile<T>(path);
				logger?.LogInfo($"settings loaded");
				return sets;
			}
			catch (FileNotFoundException)
			{
				logger?.LogWarning($"can't load settings. File not found at {path}. Using standard.");
			}
			catch (Exception e)
			{
				logger?.LogError($"can't load settings. Using standard. \n{e}");
			}

			T data = default;
			try
			{
				data = Activator.CreateInstance<T>();
			}
			catch (Exception e)
			{
				logger?.LogError($"can't create default data class. \n{e}");
			}

			return data;
		}
	}
}
