/*
 * Holds one lazily created schedule manager built with the shared logger, and can swap it for a
 * fresh one.
 */
using ModHelper.Interfaces;
using ModHelper;

namespace forest_server_mod.Helpers
{
    public static class ScheduleFactory
    {
        private static ScheduleManager managerInstance = null;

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

        public static void ReinitScheduleManager()
        {
            // If a manager already exists, FinishAllImmediatly is called on it before it is
            // replaced; with none, only the new manager is created.
            managerInstance?.FinishAllImmediatly();
            managerInstance = new ScheduleManager(LoggerFactory.Logger);
        }
    }
}
