/*
 * Formats each message with a UTC time to microseconds, a level tag and the logger's id, then
 * sends it to Unity's Debug log. LogDebug prints only while isDebug is set, and TimedLog throttles
 * its output through the shared lastLogTime.
 */
using utility_plugin.Interfaces;

using UnityEngine;
using System;

namespace utility_plugin
{
    public class PluginLogger : IPluginLogger
    {
        private readonly string id;

        public bool isDebug = false;

        /// <summary>
        /// Starts at construction, so TimedLog calls within the first window after creation print
        /// nothing.
        /// </summary>
        private DateTime lastLogTime = DateTime.UtcNow;

        public PluginLogger(string id)
        {
            this.id = id;
        }

        private string CurrentTime
        {
            get
            {
                return DateTime.UtcNow.ToString("HH:mm:ss.ffffff");
            }
        }

        public void LogDebug(string msg)
        {
            if (isDebug)
                Debug.Log($"{CurrentTime} [DEBUG] {id}: {msg}");
        }

        public void Log(string msg)
        {
            Debug.Log($"{CurrentTime} [INFO] {id}: {msg}");
        }

        /// <summary>
        /// Prints only when more than secBeforeNextLog seconds have passed since the last TimedLog
        /// print, and dropped calls leave lastLogTime unchanged. For example, with 5, a call 3 s
        /// after a print is dropped and one 6 s after prints.
        /// </summary>
        public void TimedLog(string msg, int secBeforeNextLog)
        {
            var currentTime = DateTime.UtcNow;
            var span        = currentTime - lastLogTime;
            if (span.TotalSeconds > secBeforeNextLog)
            {
                Debug.Log($"{CurrentTime} [INFO] {id}: {msg}");
                lastLogTime = currentTime;
            }
        }

        public void LogWarning(string msg)
        {
            Debug.LogWarning($"{CurrentTime} [WARNING] {id}: {msg}");
        }

        public void LogError(string msg)
        {
            Debug.LogError($"{CurrentTime} [ERROR] {id}: {msg}");
        }
    }
}
