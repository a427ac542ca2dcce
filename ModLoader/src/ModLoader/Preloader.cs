/*
 * Runs first: it opens the preloader log, records the directory holding this assembly as the mod
 * folder, adds an assembly resolver for that folder and starts the Patcher. baseFolderFullPath
 * must be set before Loader reads it through GetAssemblyModFolderFullPath.
 */
using System;
using System.IO;
using System.Reflection;
using ModHelper.Interfaces;
using ModHelper.Loggers;
using Debug = UnityEngine.Debug;

namespace ModLoader
{
	public static class Preloader
	{
		/// <summary>
		/// Passed to both file loggers; DLLs are loaded from baseFolderFullPath instead.
		/// </summary>
		public static string BaseFolder { get; private set; } = "ChaosTricks_InteractiveModData";
		private static ILogger logger;
		private static string baseFolderFullPath;

		public static string GetAssemblyModFolderFullPath()
		{
			return baseFolderFullPath;
		}

		public static void Main()
		{
			logger = new FileLogger(BaseFolder, "preloader_log.txt");
			logger.ClearLog(Debug.LogError);
			logger.LogInfo("Preloader main");
			
			baseFolderFullPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			logger.LogInfo($"base path: {baseFolderFullPath}");

			AppDomain.CurrentDomain.AssemblyResolve += ModAssemblyResolve;

			var patcher = new Patcher();
			patcher.ExecutePatch(logger);
		}

		/// <summary>
		/// Maps a missing dependency's simple name to name.dll in the mod folder; returning null
		/// lets resolution fail normally when no file exists.
		/// </summary>
		private static Assembly ModAssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				var assemblyPath = Path.Combine(GetAssemblyModFolderFullPath(), $"{new AssemblyName(args.Name).Name}.dll");
				logger.LogInfo($"{assemblyPath}");

				if (File.Exists(assemblyPath))
				{
					return Assembly.LoadFrom(assemblyPath);
				}
			}
			catch (Exception e)
			{
				logger.LogError($"error: {e}");
			}

			return null;
		}
	}
}
