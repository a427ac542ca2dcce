/*
 * Loads the mod assembly from the mod folder as raw bytes, finds its MonoBehaviour type by name
 * and attaches it to a persistent GameObject. LoadAssembly schedules StartInitTask on the caller's
 * synchronization context, and after a delay StartInitTask creates the object kept in hookObj.
 * HotReload destroys that object and repeats the load, and Init is the exception-guarded entry
 * used by Patcher.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ModHelper.Interfaces;
using ModHelper.Loggers;
using Debug = UnityEngine.Debug;

namespace ModLoader
{
	public static class Loader
	{
		private const string ASSEMBLY_NAME = "InteractiveMod";
		private const string CLASS_MOD = "InteractiveMod";

		private static readonly ILogger logger;
		private static UnityEngine.GameObject hookObj;


		/// <summary>
		/// Runs on first use of Loader, so the log is cleared once per process, not on every hot
		/// reload.
		/// </summary>
		static Loader()
		{
			logger = new FileLogger(Preloader.BaseFolder, "loader_log.txt");
			logger.ClearLog(Debug.LogError);
		}

		public static async Task StartInitTask(Type type, int delayInMs)
		{
			var counter = 0;
			// The loop waits at least three delays and at most eleven. On the first pass it
			// creates the object, and counter becomes 1 and then 2 (both at most 2), so it loops
			// twice more and exits at 3. Later passes only recreate the object if Unity reports it
			// destroyed.
			do
			{
				await Task.Delay(delayInMs);
				if (hookObj == null)
				{
					logger.LogInfo("Background task: trying to create mod instance");
					hookObj = new UnityEngine.GameObject();
					UnityEngine.GameObject.DontDestroyOnLoad(hookObj);
					hookObj.AddComponent(type);
					hookObj.SetActive(true);
				}
			} while (++counter <= 10 && (hookObj == null || counter <= 2));
			logger.LogInfo("Background task closed");
		}

		public static void HotReload(int delayInMs = 1000)
		{
			if (hookObj != null)
			{
				hookObj.SetActive(false);
				var objAux = hookObj;
				// Clearing the field before destroying lets the next StartInitTask see null and
				// build a fresh instance.
				hookObj = null;
				UnityEngine.GameObject.DestroyImmediate(objAux);
			}

			LoadAssembly(delayInMs);
		}

		public static void LoadAssembly(int delayInMs = 5000)
		{
			logger.LogInfo("load mod assembly");
			var modFullPath = Path.Combine(Preloader.GetAssemblyModFolderFullPath(), $"{ASSEMBLY_NAME}.dll");

			logger.LogInfo($"load mod assembly at {modFullPath}");
			byte[] assemblyBytes;
			using (var ms = new MemoryStream(File.ReadAllBytes(modFullPath)))
			{
				assemblyBytes = ms.ToArray();
			}

			// Loading from a byte array leaves the loaded assembly independent of the file on
			// disk.
			var assembly = AppDomain.CurrentDomain.Load(assemblyBytes);
			var cts = new CancellationTokenSource();
			var token = cts.Token;

			if (!string.Equals(assembly.GetName().Name, CLASS_MOD, StringComparison.OrdinalIgnoreCase))
			{
				logger.LogError("wrong assembly mod name");
				return;
			}

			foreach (var type in assembly.GetTypes())
			{
				if (string.Equals(type.Name, CLASS_MOD, StringComparison.OrdinalIgnoreCase) &&
				    (type.
					    IsAssignableFrom(typeof(UnityEngine.MonoBehaviour)) ||
				     type.IsSubclassOf(typeof(UnityEngine.MonoBehaviour))))
				{
					logger.LogInfo("Found valid type in Loader class");
					// This scheduler runs the delays' continuations and the GameObject creation on
					// the calling thread's context; it throws if the caller has none, which Init
					// catches.
					Task.Factory.StartNew(async () =>
					{
						try
						{
							await StartInitTask(type, delayInMs);
						}
						catch (Exception e)
						{
							logger.LogError(
								$"LoadAssembly task error {e}");
						}
					}, token, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
					return;
				}
			}
			logger.LogError("init failed");
		}

		public static void Init()
		{
			logger.LogInfo("Loader triggered");


			try
			{
				LoadAssembly();
			}
			catch (Exception e)
			{
				logger.LogError($"ModHelperUnity.Init {e}");
			}
		}
	}
}
