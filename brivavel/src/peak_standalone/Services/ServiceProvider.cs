/*
 * Single global holder of the schedulers and event emitter that commands and services reach
 * through ServiceProvider.inst. Each field is null until its Register method is called.
 */
using ModHelper;

namespace peak_standalone.Services
{
    public sealed class ServiceProvider
    {
        public static readonly ServiceProvider inst = new();
        public ScheduleManager systemScheduleManager;
        /// <summary>
        /// Commands read this field when they execute, so it must be registered before then.
        /// </summary>
        public ScheduleManager scheduleManager;
        public EventEmitter eventEmitter;

        public void RegisterSystemScheduleManager(ScheduleManager systemScheduleManager)
        {
            this.systemScheduleManager = systemScheduleManager;
        }

        public void RegisterScheduleManager(ScheduleManager scheduleManager)
        {
            this.scheduleManager = scheduleManager;
        }

        public void RegisterEventEmitter(EventEmitter eventEmitter)
        {
            this.eventEmitter = eventEmitter;
        }
    }
}
