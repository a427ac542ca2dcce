/*
 * Holds the shared ScheduleManager that commands register their timer and periodic tasks with. It
 * is created on first access and given the shared logger.
 */
using ModHelper;

namespace forest_mod.Helpers
{
    public static class ScheduleFactory
    {
        private static ScheduleManager managerInstance;

        public static ScheduleManager Instance
        {
            get
            {
                if (managerInstance == null)
                {
                    managerInstance = new ScheduleManager(LoggerFactory.Logger);
                }

                return managerInstance;
            }
        }

        /// <summary>
        /// Calls FinishAllImmediatly on the current manager if one exists, then replaces it. Later
        /// Instance calls return the new manager.
        /// </summary>
        public static void ReinitScheduleManager()
        {
            managerInstance?.FinishAllImmediatly();
            managerInstance = new ScheduleManager(LoggerFactory.Logger);
        }
    }
}
