/*
 * Acts as the application-wide locator for shared services: one instance, reached through
 * GetInstance, holds a Lazy field per service and a getter that returns its Value. Each service is
 * built on the first call to its getter, and the same object is returned after that. Lazy's
 * default thread-safety mode lets only one thread run each factory. Fields declared with new() and
 * no factory use the type's public parameterless constructor. Some factories read other singletons
 * or settings when they run, so those must be ready by the first request for that service, not
 * when ServiceProvider is created.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Feature.EventsConfig;
using InteractiveGameClientWPF.Feature.Popup.TikTokBrowser;
using InteractiveGameClientWPF.Service.ChannelPoints;
using InteractiveGameClientWPF.Service.Cooldown;
using InteractiveGameClientWPF.Service.DedicatedMods;
using InteractiveGameClientWPF.Service.EventEmitter;
using InteractiveGameClientWPF.Service.EventSource;
using InteractiveGameClientWPF.Service.ModPacks;
using InteractiveGameClientWPF.Service.TikTokData;
using InteractiveGameClientWPF.Service.TikTokGifts;
using InteractiveGameClientWPF.Service.TikTokHerokuAPI;
using InteractiveGameClientWPF.Service.WebCache;
using InteractiveGameClientWPF.Utility;
using StreamerConfigUtility;
using StreamerConfigUtility.Interfaces;
using System;

namespace InteractiveGameClientWPF.Service
{
	public class ServiceProvider
	{
		/// <summary>
		/// The implicit constructor is public, so GetInstance is the shared path but not the only
		/// way to make an instance.
		/// </summary>
		static readonly Lazy<ServiceProvider> instance = new();
		static public ServiceProvider GetInstance()
		{
			return instance.Value;
		}

		/// <summary>
		/// Several services receive HelperLog.LogWithConsole as their logging callback.
		/// </summary>
		readonly Lazy<SoundUtility.Interfaces.ISoundService> soundService = new(() =>
		{
			return new SoundUtility.SoundService(HelperLog.LogWithConsole);
		});
		public SoundUtility.Interfaces.ISoundService GetSoundService()
		{
			return soundService.Value;
		}
		readonly Lazy<IStreamerGamesConfigService> streamerConfigService = new(() =>
		{
			return new StreamerGamesConfigService();
		});
		public IStreamerGamesConfigService GetStreamerConfigsService()
		{
			return streamerConfigService.Value;
		}

		readonly Lazy<IStreamerPointsConfigService> streamerPointsConfigService = new(() =>
		{
			return new StreamerGamesPointsConfigService();
		});
		public IStreamerPointsConfigService GetStreamerPointsConfigService()
		{
			return streamerPointsConfigService.Value;
		}

		readonly Lazy<IStreamerCostPresetsService> costsPresetsService = new(() =>
		{
			return new StreamerCostPresetsService(HelperLog.LogWithConsole);
		});
		public IStreamerCostPresetsService GetCostsPresetService()
		{
			return costsPresetsService.Value;
		}

		readonly Lazy<IStreamerEventTypePresetsService> eventTypePresetsService = new(() =>
		{
			return new StreamerEventTypeConfigService(HelperLog.LogWithConsole);
		});
		public IStreamerEventTypePresetsService GetEventTypePresetService()
		{
			return eventTypePresetsService.Value;
		}

		readonly Lazy<SteamService> steamAuthService = new(() =>
		{
			return new SteamService();
		});
		public SteamService GetSteamAuthService()
		{
			return steamAuthService.Value;
		}

		/// <summary>
		/// Once created, a service lives as long as this provider; nothing here resets or replaces
		/// a Lazy value.
		/// </summary>
		readonly Lazy<IGameSession> gameSession = new(() =>
		{
			return new GameSession();
		});
		public IGameSession GetGameSessionService()
		{
			return gameSession.Value;
		}

		readonly Lazy<IAlertWindowManager> windowAlerts = new(() =>
		{
			// IsDebug is read once, when the manager is first requested; later changes to the flag
			// do not reach this instance.
			return new AlertWindowManager(DebugSettingsFactory.IsDebug);
		});
		public IAlertWindowManager GetWindowAlerts()
		{
			return windowAlerts.Value;
		}

		readonly Lazy<IGlobalHotkeys> globalHotkeys = new(() =>
		{
			return new GlobalHotkeys();
		});
		public IGlobalHotkeys GetGlobalHotkeys()
		{
			return globalHotkeys.Value;
		}

		readonly Lazy<ISystemApp> systemApp = new(() =>
		{
			return new SystemApp(60);
		});
		public ISystemApp GetSystemApp()
		{
			return systemApp.Value;
		}

		readonly Lazy<IEventVersionService> eventVersionManager = new(() =>
		{
			return new EventVersionService();
		});
		public IEventVersionService GetEventVersionService()
		{
			return eventVersionManager.Value;
		}

		readonly Lazy<IChannelPointsService> channelPointsService = new(() =>
		{
			return new ChannelPointsService();
		});
		public IChannelPointsService GetChannelPointsService()
		{
			return channelPointsService.Value;
		}

		readonly Lazy<IChaosConsoleService> chaosConsoleService = new(() =>
		{
			return new ChaosConsoleService();
		});
		public IChaosConsoleService GetChaosConsoleService()
		{
			return chaosConsoleService.Value;
		}

		readonly Lazy<IEventImageManager> eventImageManager = new(() =>
		{
			return new EventImageManager();
		});
		public IEventImageManager GetEventImageManager()
		{
			return eventImageManager.Value;
		}

		/// <summary>
		/// Settings are read only on the first request, so the socket endpoint stays fixed from
		/// then on. The last argument is the negated debug flag.
		/// </summary>
		readonly Lazy<IExternalEventsService> externalEventsService = new(() =>
		{
			string IP = DebugSettingsFactory.GetSettings().CustomDeckSocketIP;
			int port = DebugSettingsFactory.GetSettings().CustomDeckSocketPort;
			return new ExternalEventsService(IP, port, "/chaostricks/api", !DebugSettingsFactory.IsDebug);
		});
		public IExternalEventsService GetExternalEventsService()
		{
			return externalEventsService.Value;
		}

		readonly Lazy<IWebCacheService> webCacheService = new(() =>
		{
			return new WebCacheService();
		});
		public IWebCacheService GetWebCacheService()
		{
			return webCacheService.Value;
		}
		/// <summary>
		/// Without a factory, Lazy&lt;T&gt; throws MissingMemberException on first access if the
		/// type lacks a public parameterless constructor.
		/// </summary>
		readonly Lazy<GmailService> gmailService = new();
		public GmailService GetGmailService()
		{
			return gmailService.Value;
		}

		readonly Lazy<GamePresetService> tikTokPresetService = new Lazy<GamePresetService>(() =>
		{
			// Presets are stored under TikTokConfigModel.ConfigFolder.
			return new GamePresetService(TikTokConfigModel.ConfigFolder, HelperLog.LogWithConsole);
		});
		public GamePresetService GetTikTokPresetService()
		{
			return tikTokPresetService.Value;
		}

		readonly Lazy<EventEmitterService> eventEmitterService = new();
		public EventEmitterService GetEventEmitterService()
		{
			return eventEmitterService.Value;
		}

		readonly Lazy<SubscriptionService> subscriptionService = new();
		public SubscriptionService GetSubscriptionService()
		{
			return subscriptionService.Value;
		}

		readonly Lazy<TikTokGiftsService> tikTokGiftsService = new();
		public TikTokGiftsService GetTikTokGiftsService()
		{
			return tikTokGiftsService.Value;
		}

		readonly Lazy<TikTokImageManager> tikTokImageManager = new();
		public TikTokImageManager GetTikTokImageManager()
		{
			return tikTokImageManager.Value;
		}

		readonly Lazy<TikTokHerokuAPIService> tikTokHerokuAPIService = new();
		public TikTokHerokuAPIService GetTikTokHerokuAPIService()
		{
			return tikTokHerokuAPIService.Value;
		}

		/// <summary>
		/// ComplexVM.ErrorUI is read when the controller is first requested, so AppSettingsProvider
		/// must have its view model set up by then.
		/// </summary>
		readonly Lazy<TikTokBrowserController> tikTokBrowserController = new(() =>
		{
			return new TikTokBrowserController(
				AppSettingsProvider.GetInstance().ComplexVM.ErrorUI
			);
		});
		public TikTokBrowserController GetTikTokBrowserController()
		{
			return tikTokBrowserController.Value;
		}

		/// <summary>
		/// This is a second, separate ExternalEventsService with a fixed loopback address, port and
		/// overlay path. It shares only the interface type with externalEventsService, so the two
		/// getters return different objects.
		/// </summary>
		readonly Lazy<IExternalEventsService> overlayEventsService = new(() =>
		{
			return new ExternalEventsService("127.0.0.1", 13717, "/chaostricks/overlay", false);
		});
		public IExternalEventsService GetOverlayEventsService()
		{
			return overlayEventsService.Value;
		}

		readonly Lazy<LocalServer> localServer = new();
		public LocalServer GetLocalServer()
		{
			return localServer.Value;
		}
		readonly Lazy<RandomNicknames> randomNicknames = new();
		public RandomNicknames GetRandomNicknamesService()
		{
			return randomNicknames.Value;
		}

		readonly Lazy<IntegrationEventSource> integrationEventSource = new();
		public IntegrationEventSource GetIntegrationEventSource()
		{
			return integrationEventSource.Value;
		}

		readonly Lazy<ModPacksService> modPacksService = new();
		public ModPacksService GetModPacksService()
		{
			return modPacksService.Value;
		}

		readonly Lazy<DedicatedModsManager> dedicatedModsManager = new();
		public DedicatedModsManager GetDedicatedModsService()
		{
			return dedicatedModsManager.Value;
		}

		/// <summary>
		/// Each Lazy field holds its own instance, so this CooldownService is shared only by
		/// callers of this getter.
		/// </summary>
		readonly Lazy<CooldownService> tiktokTriggerCooldownService = new();
		public CooldownService GetTiktokTriggerCooldownService()
		{
			return tiktokTriggerCooldownService.Value;
		}
	}
}
