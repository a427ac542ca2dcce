/*
 * Keeps per-game registrations keyed by GameNames, and all callers reach them through one shared
 * Lazy instance. It holds game info, settings view models, event type presets, parameter
 * factories, events config schemas and view models, and TikTok config models and view models. Each
 * Register method logs and ignores a null value and otherwise replaces any earlier entry for that
 * game. Each getter logs when the game is missing and returns null, an empty string or default
 * instead of throwing. The dictionaries are independent, so a game can be present in one and
 * absent from another, and no lock guards them.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Feature.EventsConfig;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InteractiveGameClientWPF.Service
{
	public class GameInfoProvider
	{
		#region GameInfo

		readonly Dictionary<GameNames, IGameInfo> gameInfoStorage;
		readonly Dictionary<GameNames, GameSettingsVM> gameVMStorage;
		readonly Dictionary<GameNames, EventTypePresetModel> eventTypeStorage;

		/// <summary>
		/// Holds factories rather than values: each GetGameParameters or GetGameParametersJSON call
		/// invokes the factory, so the result reflects the game's state at that moment.
		/// </summary>
		readonly Dictionary<GameNames, Func<GameParametersBase>> gameParametersStorage;
		readonly Dictionary<GameNames, EventsConfigSchemaManager> eventsConfigSchemaStorage;
		readonly Dictionary<GameNames, EventsConfigVM> eventsConfigVMStorage;
		readonly Dictionary<GameNames, TikTokConfigModel> tikTokConfigModelStorage;
		readonly Dictionary<GameNames, TikTokConfigVM> tikTokConfigVMStorage;

		public GameInfoProvider() {
			gameInfoStorage = new Dictionary<GameNames, IGameInfo>();
			gameVMStorage = new Dictionary<GameNames, GameSettingsVM>();
			eventTypeStorage = new Dictionary<GameNames, EventTypePresetModel>();

			gameParametersStorage = new Dictionary<GameNames, Func<GameParametersBase>>();
			eventsConfigSchemaStorage = new Dictionary<GameNames, EventsConfigSchemaManager>();
			eventsConfigVMStorage = new Dictionary<GameNames, EventsConfigVM>();
			tikTokConfigModelStorage = new Dictionary<GameNames, TikTokConfigModel>();
			tikTokConfigVMStorage = new Dictionary<GameNames, TikTokConfigVM>();
		}

		/// <summary>
		/// Lazy&lt;T&gt; with no factory calls the public parameterless constructor on first Value
		/// and, by default, lets only one thread create it.
		/// </summary>
		private static readonly Lazy<GameInfoProvider> instance = new();

		public static GameInfoProvider GetInstance()
		{
			return instance.Value;
		}

		public void RegisterGameVM(GameNames name, GameSettingsVM vm)
		{
			if (vm == null)
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't register game vm {name} (null)");
				return;
			}
			// Indexer assignment overwrites an existing entry, whereas Add would throw on a
			// duplicate game.
			gameVMStorage[name] = vm;
		}

		public void RegisterEventTypeModel(GameNames name, EventTypePresetModel model)
		{
			if (model == null)
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't register event type model {name} (null)");
				return;
			}
			eventTypeStorage[name] = model;
		}

		public void RegisterGameInfo(GameNames name, IGameInfo info)
		{
			if (info == null)
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't register game info {name} (null)");
				return;
			}
			gameInfoStorage[name] = info;
		}

		public void RegisterGameParameters(GameNames name, Func<GameParametersBase> funcGetParams)
		{
			if (funcGetParams == null)
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't register game parameters {name} (null)");
				return;
			}
			gameParametersStorage[name] = funcGetParams;
		}

		public void RegisterEventsConfigScheme(GameNames name, EventsConfigSchemaManager eventsConfigSchema)
		{
			if (eventsConfigSchema == null)
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't register EventsConfigSchema {name} (null)");
				return;
			}
			eventsConfigSchemaStorage[name] = eventsConfigSchema;
		}

		public void RegisterEventsConfigVM(GameNames name, EventsConfigVM vm)
		{
			if (vm == null)
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't register EventsConfigVM {name} (null)");
				return;
			}
			eventsConfigVMStorage[name] = vm;
		}

		public IGameInfo GetGameInfo(GameNames name)
		{
			// A missing game is logged and returned as null instead of letting the indexer throw
			// KeyNotFoundException.
			if (!gameInfoStorage.ContainsKey(name))
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't get game info {name}");
				return null;
			}
			return gameInfoStorage[name];
		}

		public IGameInfo[] GetAllGameInfos()
		{
			// Dictionary value order is not defined, so callers should not rely on the order of
			// this array.
			return gameInfoStorage.Values.ToArray();
		}

		public GameSettingsVM GetGameVM(GameNames name)
		{
			if (!gameVMStorage.ContainsKey(name))
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't get game vm {name}");
				return null;
			}
			return gameVMStorage[name];
		}

		public GameSettingsVM GetGameVM(string name)
		{
			// Enum.TryParse is case-sensitive here and also accepts numeric text. "2" parses to
			// the GameNames value 2 even if no member has that value, and then fails the
			// dictionary lookup in the overload below, which writes its own log.
			if (string.IsNullOrEmpty(name) || !Enum.TryParse(name, out GameNames gameName))
			{
				HelperLog.LogWithConsole("GameInfoProvider error: can't get game name for " + name);
				return null;
			}
			return GetGameVM(gameName);
		}

		public EventTypePresetModel GetEventTypeModel(GameNames name)
		{
			if (!eventTypeStorage.ContainsKey(name))
			{
				HelperLog.LimitedLogWithConsole($"GameInfoProvider warning: can't get event type model {name}", $"GameInfoProvider_{name}", 1);
				return null;
			}
			return eventTypeStorage[name];
		}

		/// <summary>
		/// suppressWarning lets callers check for a game that has no schema without writing a log
		/// line. The TikTok getters use the same flag the same way.
		/// </summary>
		public EventsConfigSchemaManager GetEventsConfigScheme(GameNames name, bool suppressWarning)
		{
			if (!eventsConfigSchemaStorage.ContainsKey(name))
			{
				if (!suppressWarning)
				{
					HelperLog.LogWithConsole($"GameInfoProvider warning: can't get events config scheme {name}");
				}
				return null;
			}
			return eventsConfigSchemaStorage[name];
		}

		public EventsConfigVM GetEventsConfigVM(GameNames name)
		{
			if (!eventsConfigVMStorage.ContainsKey(name))
			{
				HelperLog.LogWithConsole($"GameInfoProvider warning: can't get events config vm {name}");
				return null;
			}
			return eventsConfigVMStorage[name];
		}

		public T GetGameParameters<T>(GameNames name) where T : GameParametersBase
		{
			if (!gameParametersStorage.ContainsKey(name))
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't get game parameters {name}");
				return default;
			}
			// The as cast gives null when the factory returns a different parameters type. So
			// default comes back both for a missing game and for a type mismatch, with different
			// log lines.
			T parameters = gameParametersStorage[name].Invoke() as T;
			if (parameters == null)
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't convert game parameters {name}");
			}
			return parameters;
		}

		public string GetGameParametersJSON(GameNames name)
		{
			if (!gameParametersStorage.ContainsKey(name))
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't get game parameters json {name}");
				return "";
			}
			// A missing game yields an empty string, but a factory that returns null serializes to
			// the JSON text null.
			return JsonConvert.SerializeObject(gameParametersStorage[name]?.Invoke());
		}

		public string GetCurrentGameVersionId(GameNames gameName)
		{
			// Only version-list view models carry a selected version; any other view model, or
			// none at all, gives an empty string.
			if (GetGameVM(gameName) is GameSettingsVersionListVM gameSettingsVersionListVM)
			{
				string versionId = gameSettingsVersionListVM.VersionListModel.SelectedModVersion.VersionId;
				// The sentinel "default" also maps to an empty string, so callers cannot tell it
				// apart from having no version list.
				if (versionId != "default")
				{
					return versionId;
				}
				return "";
			}
			return "";
		}

		public TikTokConfigModel GetTikTokConfigModel(GameNames name, bool suppressWarning)
		{
			if (!tikTokConfigModelStorage.ContainsKey(name))
			{
				if (!suppressWarning)
				{
					HelperLog.LogWithConsole($"GameInfoProvider warning: can't get TikTok config model {name}");
				}
				return null;
			}
			return tikTokConfigModelStorage[name];
		}

		public void RegisterTikTokConfigModel(GameNames name, TikTokConfigModel model)
		{
			if (model == null)
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't register TikTokConfigModel {name} (null)");
				return;
			}
			tikTokConfigModelStorage[name] = model;
		}

		public TikTokConfigVM GetTikTokConfigVM(GameNames name, bool suppressWarning)
		{
			if (!tikTokConfigVMStorage.ContainsKey(name))
			{
				if (!suppressWarning)
				{
					HelperLog.LogWithConsole($"GameInfoProvider warning: can't get TikTokConfigVM {name}");
				}
				return null;
			}
			return tikTokConfigVMStorage[name];
		}

		public void RegisterTikTokConfigVM(GameNames name, TikTokConfigVM model)
		{
			if (model == null)
			{
				HelperLog.LogWithConsole($"GameInfoProvider error: can't register TikTokConfigVM {name} (null)");
				return;
			}
			tikTokConfigVMStorage[name] = model;
		}

		#endregion GameInfo
	}
}
