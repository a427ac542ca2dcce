/*
 * Writes a message to the mod logger and, prefixed with "$>", to Unity's console.
 */
using UnityEngine;
using ModHelper.Interfaces;
using forest_mod.Helpers;

namespace forest_mod.Helpers
{
    public class WriteLogsEverywhere
    {
        public static void Log(string msg)
        {
            LoggerFactory.Logger.Log(msg);
            Debug.Log("$>" + msg);
        }
    }
}
