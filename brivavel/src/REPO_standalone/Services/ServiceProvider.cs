/*
 * Holds one shared instance, inst, through which the mod's services are reached. Each Register
 * method stores its argument in the matching public field.
 */
using ModHelper;

namespace REPO_standalone.Services
{
	public sealed class ServiceProvider
	{
		/// <summary>
		/// Fields stay null until registered. A service used before its Register call throws, such
		/// as enemySpawner in the spawn patcher or eventEmitter in SettingsManager.OnUpdate.
		/// </summary>
		public static readonly ServiceProvider inst = new();

		public ScheduleManager systemScheduleManager;
		public ScheduleManager scheduleManager;
		public EventEmitter eventEmitter;
		public ChaosItemManager itemManager;
		public CommandListArgManager commandListArgManager;
		public ChaosEnemySpawner enemySpawner;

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

		public void RegisterItemManager(ChaosItemManager itemManager)
		{
			this.itemManager = itemManager;
		}

		public void RegisterCommandListArgManager(CommandListArgManager commandListArgManager)
		{
			this.commandListArgManager = commandListArgManager;
		}

		public void RegisterEnemySpawner(ChaosEnemySpawner enemySpawner)
		{
			this.enemySpawner = enemySpawner;
		}
	}
}
