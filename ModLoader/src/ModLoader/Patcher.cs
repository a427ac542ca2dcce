/*
 * Defers mod loading until Unity reports the first scene load: ExecutePatch subscribes
 * OnSceneLoaded, which calls Loader.Init once and then unsubscribes.
 */
using System;
using System.Reflection;
using ModHelper.Interfaces;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace ModLoader
{
	public class Patcher
	{
		private ILogger logger;
		private bool isPatched = false;

		internal void ExecutePatch(ILogger logger)
		{
			try
			{
				this.logger = logger;
				logger.ClearLog(Debug.LogError);
				logger.LogInfo($"Patcher v{Assembly.GetExecutingAssembly().GetName().Version}");

				SceneManager.sceneLoaded += OnSceneLoaded;
			}
			catch (Exception e)
			{
				logger.LogError($"Patcher unexpected error: {e}");
			}
		}

		private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
		{
			try
			{
				logger.Log($"OnSceneLoaded triggered: {scene.name}");

				// The flag and the unsubscribe both keep later scene loads from starting a second
				// mod instance.
				if (!isPatched)
				{
					Loader.Init();
					isPatched = true;
					SceneManager.sceneLoaded -= OnSceneLoaded;
				}
			}
			catch (Exception e)
			{
				logger.LogError($"Patcher unexpected error: {e}");
			}
		}
	}
}
