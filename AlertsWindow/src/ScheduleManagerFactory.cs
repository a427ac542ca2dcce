/*
 * Holds one ScheduleManager, built lazily with the shared logger; ReinitScheduleManager swaps it
 * for a new one.
 */
using ModHelper;

public static class ScheduleManagerFactory
{
    private static ScheduleManager scheduleManager;

    public static ScheduleManager ScheduleManager
    {
        get
        {
            if (scheduleManager == null)
            {
                scheduleManager = new ScheduleManager(DefaultLibLoggerFactory.Logger);
            }

            return scheduleManager;
        }
    }

    /// <summary>
    /// Calls FinishAllImmediatly on the existing manager, if one was created, before replacing it.
    /// References taken earlier still point at the old manager.
    /// </summary>
    public static void ReinitScheduleManager()
    {
        scheduleManager?.FinishAllImmediatly();
        scheduleManager = new ScheduleManager(DefaultLibLoggerFactory.Logger);
    }
}
