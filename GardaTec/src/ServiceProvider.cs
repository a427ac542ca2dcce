/*
 * Keeps one process-wide set of service references in the static inst, filled by the Register
 * methods and read directly as fields by other code, such as ServiceProvider.inst.settingsService.
 * Nothing checks for null, so a service is unusable until its Register call has run. The event
 * emitter must be registered before constructing WinCounterService, whose constructor subscribes
 * through it, and the logger must be registered before any emitter error is logged.
 */
using GardaTec.Services;
using ModHelper;
using ModHelper.Interfaces;

namespace GardaTec
{
	class ServiceProvider
	{
		/// <summary>
		/// Created once at type initialization; a second Register call for the same service
		/// overwrites the first on this shared instance.
		/// </summary>
		public static readonly ServiceProvider inst = new ServiceProvider();

		public IDebugLogger logger;

		public ScheduleManager scheduleManager;

		public CommandArgsReader commandArgsReader;

		public EventEmitter eventEmitter;

		public AlertService alertService;

		public SettingsService settingsService;

		public EntityService entityService;
		public ContainerSpawner containerSpawner;
		public TeleportationService teleportationService;
		public FinishService finishService;
		public WinCounterService winCounterService;

		public void RegisterLog(IDebugLogger logger)
		{
			this.logger = logger;
		}

		public void RegisterScheduleManager(ScheduleManager scheduleManager)
		{
			this.scheduleManager = scheduleManager;
		}

		public void RegisterCommandArgsReader(CommandArgsReader commandArgsReader)
		{
			this.commandArgsReader = commandArgsReader;
		}

		public void RegisterEventEmitter(EventEmitter eventEmitter)
		{
			this.eventEmitter = eventEmitter;
		}

		public void RegisterAlertService(AlertService alertService)
		{
			this.alertService = alertService;
		}

		public void RegisterSettingsService(SettingsService settingsService)
		{
			this.settingsService = settingsService;
		}

		public void RegisterEntityService(EntityService entityService)
		{
			this.entityService = entityService;
		}

		public void RegisterContainerSpawner(ContainerSpawner containerSpawner)
		{
			this.containerSpawner = containerSpawner;
		}

		public void RegisterTeleportationService(TeleportationService teleportationService)
		{
			this.teleportationService = teleportationService;
		}

		public void RegisterFinishService(FinishService finishService)
		{
			this.finishService = finishService;
		}
		public void RegisterWinCounterService(WinCounterService winCounterService)
		{
			this.winCounterService = winCounterService;
		}
	}
}
