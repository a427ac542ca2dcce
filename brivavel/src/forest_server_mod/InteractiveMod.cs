/*
 * Unity component that hosts the mod on the server. Awake applies the Harmony patches and routes
 * client commands from the patcher to the net console. Start registers the three commands and
 * rebuilds the schedule manager with a five-second log flush, and Update advances scheduled tasks
 * each frame. If the object is destroyed before application quit, it creates a replacement
 * carrying a new instance, which runs the same setup again.
 */
using System;
using ModHelper;
using ModHelperUnity;
using UnityEngine;
using forest_server_mod.Commands;
using forest_server_mod.Helpers;
using forest_server_mod.Pacthers;
using forest_server_mod.Services;

namespace forest_server_mod
{
    public class InteractiveMod : MonoBehaviour
    {
        private int limit = 20;

        private bool isQuiting = false;

        public NetConsole console = new NetConsole(LoggerFactory.Logger);

        /// <summary>
        /// Caps logging at 20 messages per instance so a per-frame error in Update cannot flood the
        /// log; a recreated instance starts again at 20.
        /// </summary>
        public void LimitedLog(string msg)
        {
            if (limit > 0)
            {
                --limit;
                LoggerFactory.Logger.Log(msg);
            }
        }

        public void Awake()
        {
            LoggerFactory.Logger.Log("InteractiveMod Awake");
            DontDestroyOnLoad(gameObject);
            MainPatcher.InitPatch();
            CoopServerCallbacksPatcher.OnCommandTriggered = ProcessClientCommand;
        }

        public void ProcessClientCommand(string arg)
        {
            LoggerFactory.Logger.Log("ProcessClientCommand triggered");
            try
            {
                // Cheats are switched on when a command arrives while they are off; a failure here
                // is logged, and the command still runs.
                if (!SteamDSConfig.AllowCheats)
                {
                    LoggerFactory.Logger.Log("Enable server cheats");
                    SteamDSConfig.AllowCheats = true;
                    PlayerPreferences.SetAllowCheatsMode(SteamDSConfig.AllowCheats);
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"Enable server cheats error {ex}");
            }
            // The prefix and one further character are stripped, so with a four-character prefix
            // the command text starts at index 5.
            console.RunCommand(
                arg.Substring(CoopServerCallbacksPatcher.CmdPrefix.Length + 1),
                null
            );
        }

        public void OnDestroy()
        {
            LoggerFactory.Logger.Log("InteractiveMod OnDestroy");
            // isQuiting is set only in OnApplicationQuit, so any earlier destruction creates a
            // replacement and stores it in Loader.HookObj.
            if (!isQuiting)
            {
                LoggerFactory.Logger.Log("InteractiveMod reinit mod script");
                GameObject gameObject = new GameObject();
                gameObject.AddComponent(typeof(InteractiveMod));
                gameObject.SetActive(true);
                Loader.HookObj = gameObject;
            }
        }

        public void OnApplicationQuit()
        {
            LoggerFactory.Logger.Log("InteractiveMod OnApplicationQuit");
            isQuiting = true;
        }

        public void InitLogFlushTask()
        {
            ScheduleFactory.Instance.NewPeriodicTask(
                new PeriodicTaskData
                {
                    periodicAction = delegate
                    {
                        (LoggerFactory.Logger as BufferedLogger)?.Flush(true);
                    },
                    periodInSec = 5f
                },
                false
            );
        }

        public void InitOthersManagers()
        {
            LoggerFactory.Logger.Log("init ScheduleManager");
            // The flush task is added after the rebuild so that it lands on the new manager.
            ScheduleFactory.ReinitScheduleManager();
            InitLogFlushTask();
        }

        public void InitCommands()
        {
            console.RegisterCommand(new SpawnEnemy());
            console.RegisterCommand(new KillAllEnemiesInRange());
            console.RegisterCommand(new GivePlayerQuickTreeChop());
        }

        public void Start()
        {
            LoggerFactory.Logger.Log("InteractiveMod Start");
            Cheats.DebugConsole = true;
            InitCommands();
            InitOthersManagers();
            LoggerFactory.Logger.Log("InteractiveMod init end");
        }

        public void Update()
        {
            try
            {
                // Scheduled tasks, including the quick-chop expiry and the log flush, advance
                // through this call using the frame's elapsed seconds.
                ScheduleFactory.Instance.OnUpdate(Time.deltaTime);
            }
            catch (Exception ex)
            {
                LimitedLog($"onUpdate error: {ex}");
            }
        }
    }
}
