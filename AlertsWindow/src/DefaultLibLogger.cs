/*
 * Writes log lines to the Unity console, each prefixed with the UTC time to the microsecond and a
 * level tag. Debug lines appear only when Utility.isDebug is set. The limited variants keep a
 * counter per log type, so a repeated message stops after a cap.
 */
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DefaultLibLogger : ILogger
{
    private string CurrentTime => DateTime.UtcNow.ToString("HH:mm:ss.ffffff");

    public void Log(object obj)
    {
        Debug.Log($"{CurrentTime} [INFO] {obj}");
    }

    public void LogDebug(object obj)
    {
        if (Utility.isDebug)
        {
            Debug.Log($"{CurrentTime} [DEBUG] {obj}");
        }
    }

    public void LogClear()
    {
       
    }

    // The console has nothing to clear, as in LogClear.
    public void ClearLog(Action<string> onError)
    {
    }

    public void ClearLogBySize(int fileSizeInBytes, Action<string> onError)
    {
    }

    protected Dictionary<string, int> logTypesLimit = new Dictionary<string, int>();

    /// <summary>
    /// Counts calls per key: the first call sets 0 and later ones add 1. With max 20, the first 20
    /// calls return false and every call from the 21st returns true.
    /// </summary>
    protected bool IsLimitReached(string logType, int max)
    {
        if (logTypesLimit.ContainsKey(logType))
        {
            logTypesLimit[logType] += 1;
            return logTypesLimit[logType] >= max;
        }

        logTypesLimit[logType] = 0;
        return false;
    }

    public void LimitedLogError(string logType, string msg, int max = 20)
    {
        // The suffix keeps error and info counts for the same logType apart.
        if (IsLimitReached($"{logType}_error", max))
        {
            return;
        }

        Debug.LogError($"{CurrentTime} [ERROR] {msg}");
    }

    public void LimitedLog(string logType, string msg, int max = 20)
    {
        if (IsLimitReached($"{logType}_info", max))
        {
            return;
        }

        Debug.Log($"{CurrentTime} [INFO] {msg}");
    }

    public void LogInfo(object obj)
    {
        Log(obj);
    }

    public void LogWarn(object obj)
    {
        LogWarning(obj);
    }

    public void LogWarning(object obj)
    {
        Debug.Log($"{CurrentTime} [WARNING] {obj}");
    }

    public void LogError(object obj)
    {
        Debug.Log($"{CurrentTime} [ERROR] {obj}");
    }
}
