/*
 * Holds one shared instance whose public fields give the mod its schedule managers, event emitter
 * and translation service. Each field stays null until its Register call sets it, so the head
 * scale commands and SettingsManager.OnUpdate rely on registration having happened first.
 */
namespace brivavel.Services
{
    public sealed class ServiceProvider
    {
        public static readonly ServiceProvider inst = new ServiceProvider();

        public ModHelper.ScheduleManager systemScheduleManager;

        public ModHelper.ScheduleManager scheduleManager;

        public EventEmitter eventEmitter;

        public TranslationService translationService;

        public void RegisterSystemScheduleManager(ModHelper.ScheduleManager systemScheduleManager)
        {
            this.systemScheduleManager = systemScheduleManager;
        }

        public void RegisterScheduleManager(ModHelper.ScheduleManager scheduleManager)
        {
            this.scheduleManager = scheduleManager;
        }

        public void RegisterEventEmitter(EventEmitter eventEmitter)
        {
            this.eventEmitter = eventEmitter;
        }

        public void RegisterTranslationService(TranslationService translationService)
        {
            this.translationService = translationService;
        }
    }
}
