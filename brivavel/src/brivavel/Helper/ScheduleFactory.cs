/*
 * Provides a lazily created shared ScheduleManager that logs through LoggerFactory.
 */
using ModHelper.Interfaces;
using ModHelper;
using System;

namespace brivavel.Helper
{
    public static class ScheduleFactory
    {
        private static Lazy<ScheduleManager> GenerateLazyObject()
        {
            return new(() =>
            {
                return new ScheduleManager(LoggerFactory.Logger);
            });
        }

        private static Lazy<ScheduleManager> instance = GenerateLazyObject();
        public static ScheduleManager Instance => instance.Value;

        public static void Reinit()
        {
            // If a manager was created, Reinit finishes its tasks immediately and swaps in a new
            // Lazy; if none was ever created, nothing happens.
            if (instance.IsValueCreated)
            {
                Instance.FinishAllImmediatly();
                instance = GenerateLazyObject();
            }
        }
    }
}
