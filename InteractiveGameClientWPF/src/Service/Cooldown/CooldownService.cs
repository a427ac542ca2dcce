/*
 * Tracks per-key cooldowns in two forms under one lock. The timed form stores the whole UTC second
 * of the last update; the session form, once set, lasts until reset. A cooldown of -1 selects the
 * session form in both the check and the update, and the check looks only at the form its argument
 * selects. Null keys are ignored everywhere.
 */
using HelperIO;
using System;
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Service.Cooldown
{
    public class CooldownService
    {
        private readonly object locker = new object();

        private readonly Dictionary<string, long> cooldowns = new Dictionary<string, long>();
        private readonly HashSet<string> cooldownsPerSession = new HashSet<string>();
        /// <summary>
        /// Whole seconds taken from DateTime.UtcNow ticks; only differences between them are used.
        /// </summary>
        private long GetTotalSec() => DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;

        /// <param name="cooldown">-1 for check in session</param>
        public bool IsInCooldown(string key, int cooldown)
        {
            if (key == null)
                return false;
            lock (locker)
            {
                if (cooldown == -1)
                {
                    bool inCooldown = cooldownsPerSession.Contains(key);
                    HelperLog.LogDebugWithConsole($"Cooldown service session: {key} {cooldown} in cooldown {inCooldown}");
                    return inCooldown;
                }
                else if (cooldowns.TryGetValue(key, out long lastTime))
                {
                    // The duration is given at check time, not stored. After an update at second
                    // 1000, a check at 1029 with cooldown 30 is in cooldown and one at 1030 is
                    // not.
                    bool inCooldown = GetTotalSec() < lastTime + cooldown;
                    HelperLog.LogDebugWithConsole($"Cooldown service: {key} {cooldown} in cooldown {inCooldown}");
                    return inCooldown;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <param name="cooldown">-1 for check in session</param>
        public void UpdateCooldown(string key, int cooldown)
        {
            if (key == null)
                return;

            HelperLog.LogDebugWithConsole($"Cooldown service: {key} {cooldown}");
            lock (locker)
            {
                if (cooldown == -1)
                {
                    cooldownsPerSession.Add(key);
                }
                else
                {
                    // Overwrites any earlier time, restarting the timed cooldown.
                    cooldowns[key] = GetTotalSec();
                }
            }
        }

        public void ResetCooldown(string key)
        {
            if (key == null) return;
            lock (locker)
            {
                cooldowns.Remove(key);
                cooldownsPerSession.Remove(key);
            }
        }

        public void ResetAllCooldowns()
        {
            lock (locker)
            {
                cooldowns.Clear();
                cooldownsPerSession.Clear();
            }
        }
    }
}
