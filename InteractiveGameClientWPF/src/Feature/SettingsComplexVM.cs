/*
 * Builds and holds every view model of the settings page: a tab selector that wraps the common and
 * account settings, a subscription view model, and one settings view model per game built from the
 * given models. For each game, the constructor registers the model, the view model and the
 * parameter factory with GameInfoProvider. It adds the view model to the list bound as Settings
 * and to GamesVM, and skips any game whose building returns null or throws. It also subscribes
 * SelectPageType to the settings-page-changed event, so the page type and the picker view models
 * are announced to bindings. GenerateGameSettingsViewModel picks the view model and parameters
 * classes for each GameNames value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.HelperUI;
using System;
using InteractiveGameClientWPF.Feature.Pages.Settings.TikTokTriggerPicker;
using InteractiveGameClientWPF.Feature.Pages.Settings.Game.MinecraftFabric;
using InteractiveGameClientWPF.Feature.Pages.Settings.Game.Hytale;
using InteractiveGameClientWPF.Feature.Pages.Settings.ModePicker;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Complex VM is play role for Settings page, as "Master ViewModel".
    /// Contains game settings VMs, keyed by game name, and common settings VM: CommonSettingsVM.
    /// </summary>
    public class SettingsComplexVM : ICommonInfo, INotifyPropertyChanged
    {
        #region PcTricks settings (common)

        /// <summary>
        /// The tab selector is always the first entry. Game view models follow in the order the
        /// games dictionary enumerates them.
        /// </summary>
        private readonly ObservableCollection<IGameSettingsBaseVM> settings;
        /// <summary>
        /// WPF returns the same default view for the same collection, so every binding shares one
        /// view and its current item.
        /// </summary>
        public ICollectionView Settings => CollectionViewSource.GetDefaultView(settings);

        private readonly CommonSettingsTabSelectorVM csTabSelectorVM;
        public CommonSettingsTabSelectorVM TabSelectorVM => csTabSelectorVM;

        private readonly CommonSettingsVM commonVM;
        public CommonSettingsVM CommonSettingsVM => commonVM;

        /// <summary>
        /// Built in the constructor only to be handed to the tab selector; no property of this
        /// class exposes it.
        /// </summary>
        private readonly AccountSettingsVM accountVM;

        private readonly SubscriptionVM subVM;
        public SubscriptionVM SubVM => subVM;

        #endregion

        #region Game list

        /// <summary>
        /// This is the caller's dictionary itself, not a copy, so GetGameInfo sees any later
        /// changes the caller makes to it.
        /// </summary>
        private readonly Dictionary<GameNames, GameSettingsModel> games;

        /// <summary>
        /// Holds only games whose view model was built without error. A game missing here may still
        /// be registered in GameInfoProvider.
        /// </summary>
        private readonly Dictionary<GameNames, GameSettingsVM> gamesVM;
        /// <summary>
        /// Exposes the live dictionary, so callers can change its entries.
        /// </summary>
        public Dictionary<GameNames, GameSettingsVM> GamesVM => gamesVM;

        #endregion


        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills name with the calling member's name when no argument is given.
        /// SelectPageType passes names explicitly because it announces other properties than
        /// itself.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion
        #region PageType

        /// <summary>
        /// The first member, mods, is the value selectedPageType holds until the first
        /// SelectPageType call.
        /// </summary>
        public enum PageType { mods, tiktok_trigger_picker, mode_picker}
        private PageType selectedPageType;
        public PageType SelectedPageType {get => selectedPageType; }
        /// <summary>
        /// Returns the enum member name; for example, PageType.mode_picker gives "mode_picker".
        /// </summary>
        public string SelectedPageTypeString { get => selectedPageType.ToString(); }
        public TikTokTriggerPickerVM CurrentTikTokPickerVM { get; private set; }
        public ModePickerVM CurrentModePickerVM { get; private set; }

        /// <summary>
        /// Raises no change notification. Bindings see the new view model only after the next
        /// SelectPageType call announces the picker properties.
        /// </summary>
        public void InitTikTokPicker(TikTokTriggerPickerVM vm)
        {
            CurrentTikTokPickerVM = vm;
        }
        public void InitModePicker(ModePickerVM vm)
        {
            CurrentModePickerVM = vm;
        }
        /// <summary>
        /// Called through the event emitter when the settings page changes. It announces both
        /// picker view models and SelectedPageTypeString, but not SelectedPageType, so only
        /// bindings on the string form are refreshed by this call.
        /// </summary>
        private void SelectPageType(PageType type)
        {
            selectedPageType = type;
            OnPropertyChanged(nameof(CurrentTikTokPickerVM));
            OnPropertyChanged(nameof(CurrentModePickerVM));
            OnPropertyChanged(nameof(SelectedPageTypeString));
        }
        #endregion

        /// <summary>
        /// Generate view-model generic settings page and build-in games view-models based on list of game-representation model
        /// </summary>
        public SettingsComplexVM(Dictionary<GameNames, GameSettingsModel> games, 
            CommonSettingsVM commonVM,
            Action<string> errorUI)
        {
            HelperLog.LogConsole("SettingsComplexVM");
            this.commonVM = commonVM;
            // Subscription, account and tab selector are built in this order because each later
            // one takes the earlier ones as arguments.
            this.subVM = new SubscriptionVM(errorUI);
            accountVM = new AccountSettingsVM(commonVM.SettingsModel, subVM);
            csTabSelectorVM = new CommonSettingsTabSelectorVM(commonVM, accountVM);
            // Seeded with the tab selector so that it stays the first page entry before any game
            // is added.
            settings = new ObservableCollection<IGameSettingsBaseVM>
            {
                csTabSelectorVM
            };
           
            this.games = games;

            gamesVM = new Dictionary<GameNames, GameSettingsVM>();
            GameInfoProvider gameInfoProvider = GameInfoProvider.GetInstance();



            foreach (var pair in games)
            {
                try
                {
                    // Registered before the view model is built, so the game's info stays
                    // registered even if building returns null or throws below.
                    gameInfoProvider.RegisterGameInfo(pair.Key, pair.Value);
                    var vm = GenerateGameSettingsViewModel(pair.Value, errorUI);
                    // Null comes from GenerateGameSettingsViewModelUGC when its construction
                    // fails. The game is then left out of Settings and GamesVM.
                    if (vm == null)
                    {
                        HelperLog.Log($"Unexpected VM generation error for {pair.Key}: got null vm");
                        continue;
                    }
                    // For each game the order is: register the view model, show it in the list,
                    // index it by name, then register its parameter factory.
                    gameInfoProvider.RegisterGameVM(pair.Key, vm);
                    settings.Add(vm);
                    gamesVM[pair.Key] = vm;
                    // The null-conditional access is needed because the default branch and the
                    // model-type fallbacks set no ParametersViewModel in their initializers. For
                    // those games a null factory is registered.
                    gameInfoProvider.RegisterGameParameters(pair.Key, vm.ParametersViewModel?.FactoryModParameters);
                }
                catch (Exception e)
                {
                    // An exception from any step for one game is logged and the loop moves on to
                    // the next game. Steps already done for that game, such as its registration or
                    // list entry, stay in place.
                    HelperLog.Log($"Unexpected VM generation error for {pair.Key}: {e}");
                }
            }


            // Subscribed once per constructed instance, after all game view models exist.
            ServiceProvider.GetInstance().GetEventEmitterService().AddHandler_OnSettingsAppPageChanged(SelectPageType);
        }

        public string GetAppVersion() => ComplexVM.ProgramVersion;
        public IGameInfo GetGameInfo(GameNames name)
        {
            // Returns null for a null games dictionary or an unknown name instead of throwing.
            // Otherwise the stored model is returned as its IGameInfo.
            if(games == null || !games.ContainsKey(name)) { return null; }
            return games[name];
        }

        #region other

        /// <summary>
        /// Init initial UGC parameters.
        /// </summary>
        /// <param name="model"> Game model </param>
        /// <param name="parameters"> Parameters vm </param>
        private void InitUGCSenderParameters(GameSettingsModel model, ParametersViewModelUGC parameters) {
            // Any exception here, including one caused by a sender that is not a
            // WebSocketUGC_Sender, is caught by GenerateGameSettingsViewModelUGC, which still
            // returns the view model.
            WebSocketUGC_Sender sender = model.GetEventSender() as WebSocketUGC_Sender;
            // Copies the parameters view model's current values into the sender, so the sender
            // starts from the values held at build time.
            sender.UpdateIsEventAlertsDisabledParameter(parameters.IsEventAlertsDisabled);
            sender.UpdateIsCaptureWindowDisabledParameter(parameters.IsCaptureWindowDisabled);
            // The property value is turned into a name and then parsed. If parsing fails, mode
            // keeps the default value of CaptureNotifyModeType, and that value is sent.
            Enum.TryParse(ParametersViewModelUGC.GetCaptureNotifyModeFromProperty(parameters.SelectedCaptureNotifyMode), out CaptureNotifyModeType mode);
            sender.UpdateCaptureNotifyModeParameter(mode);
        }

        #endregion
        /// <summary>
        /// Uses two levels of try. A failure while building the view model returns null, which the
        /// constructor then skips. A failure only while setting up the sender is reported through
        /// errorUI, but the view model is kept.
        /// </summary>
        private GameSettingsViewModelUGC GenerateGameSettingsViewModelUGC(GameSettingsModel model, Action<string> errorUI)
        {
            try
            {
                var parametersVM = new ParametersViewModelUGC(model);
                // This is the only branch that passes true as MenuVM's third argument and sets
                // both force-hide flags explicitly.
                GameSettingsViewModelUGC vm = new GameSettingsViewModelUGC(model, errorUI)
                {
                    ParametersViewModel = parametersVM,
                    MenuViewModel = new MenuVM(parametersVM, model, true),
                    ForceHideInstallMenu = true,
                    ForceHideEventsConfigMenu = false
                };
                try
                {
                    InitUGCSenderParameters(model, parametersVM);
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"GenerateGameSettingsViewModelUGC init sender error: {e}");
                    errorUI?.Invoke(Lang.Instance.UnexpectedRuntimeError.Trans);
                }
                return vm;
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"GenerateGameSettingsViewModelUGC error: {ex}");
                errorUI?.Invoke(Lang.Instance.UnexpectedRuntimeError.Trans);
                return null;
            }

        }

        /// <summary>
        /// Maps the model's NameEnum to a concrete view model and parameters view model. Each
        /// branch that builds parameters creates them first, so the same instance goes both to
        /// ParametersViewModel and to its MenuVM. Names without a case get a plain GameSettingsVM
        /// with no parameters set in the initializer.
        /// </summary>
        private GameSettingsVM GenerateGameSettingsViewModel(GameSettingsModel model, Action<string> errorUI)
        {
            var gameName = model.NameEnum;
            switch (gameName)
            {


                case GameNames.ugc:
                    return GenerateGameSettingsViewModelUGC(model, errorUI);

                case GameNames.greenhell:
                    // Several cases, like this one, pass the model to the parameters constructor.
                    // Others build parameters with no model and link the model to them through
                    // FactoryModParameters instead.
                    var parametersGreenHell = new ParametersViewModelGreenHell(model);
                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersGreenHell,
                        MenuViewModel = new MenuVM(parametersGreenHell, model, false)
                    };

                case GameNames.eldenring:
                    var parametersEldenRing = new ParametersViewModelEldenRing(model);
                    return new GameSettingsEldenRingVM(model as GameSettingsModelEldenRing, errorUI)
                    {
                        ParametersViewModel = parametersEldenRing,
                        MenuViewModel = new MenuVM(parametersEldenRing, model, false),
                        ShowPreviewDescriptionBlock = false
                    };

                case GameNames.jumpscare:
                    var parametersJumpscare = new ParametersViewModelJumpscare(model);
                    return new GameSettingsViewModelJumpscare(model, errorUI)
                    {
                        ParametersViewModel = parametersJumpscare,
                        MenuViewModel = new MenuVM(parametersJumpscare, model, false),
                        ForceHideInstallMenu = true,
                    };

                case GameNames.gta5:
                    var parametersGTA5 = new ParametersViewModelGTA5(model);
                    return new GameSettingsVM(model, errorUI)
                    {
                        ParametersViewModel = parametersGTA5,
                        MenuViewModel = new MenuVM(parametersGTA5, model, false)
                    };

                case GameNames.gta5_challenge:
                    var parametersGTA5_Challenge = new ParametersViewModelGTA5_Challenge(model);
                    return new GameSettingsVM(model, errorUI)
                    {
                        ParametersViewModel = parametersGTA5_Challenge,
                        MenuViewModel = new MenuVM(parametersGTA5_Challenge, model, false),
                    };


                case GameNames.witcher3:
                    // Built without the model. The link runs the other way: the model's
                    // FactoryModParameters calls into this instance.
                    var parametersWitcher = new ParametersViewModelWitcher3();
                    var withcerModel = model as GameSettingsModelWitcher3;
                    // The lambda captures the parameters view model, so each call builds
                    // parameters from that view model's values at call time. A result of another
                    // type becomes null through as.
                    if (withcerModel != null)
                        withcerModel.FactoryModParameters =
                            () => parametersWitcher.FactoryModParameters() as ParametersModelWitcher3;
                    else
                        HelperLog.LogWithConsole("Witcher3SettingsModel init error. Wrong parameters model.");
                    // Reached on both paths. On a model-type mismatch only the log entry differs,
                    // and the view model still gets the parameters.
                    return new GameSettingsVM(model, errorUI)
                    {
                        ParametersViewModel = parametersWitcher,
                        MenuViewModel = new MenuVM(parametersWitcher, model, false)
                    };

                case GameNames.ror2:
                    var parametersROR2 = new ParametersViewModelROR2(model);
                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersROR2,
                        MenuViewModel = new MenuVM(parametersROR2, model, false)
                    };

                case GameNames.mc_fabric:

                    var parametersMinecraftFabric = new ParametersMinecraftFabricVM(model);
                    return new GameSettingsFabricVM(model, errorUI)
                    {
                        ParametersViewModel = parametersMinecraftFabric,
                        MenuViewModel = new MenuVM(parametersMinecraftFabric, model, false)
                    };

                case GameNames.minecraft:
                    var parametersMinecraft = new ParametersViewModelMinecraft(model);
                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersMinecraft,
                        MenuViewModel = new MenuVM(parametersMinecraft, model, false)
                    };
                

                case GameNames.etg:
                    var parametersETG = new ParametersViewModelETG(model);
                    return new GameSettingsVM(model, errorUI)
                    {
                        ParametersViewModel = parametersETG,
                        MenuViewModel = new MenuVM(parametersETG, model, false)
                    };

                case GameNames.valheim:
                    var parametersValheim = new ParametersViewModelValheim(model);
                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersValheim,
                        MenuViewModel = new MenuVM(parametersValheim, model, false)
                    };

                case GameNames.gta_sa:
                    var parametersGTASA = new ParametersViewModelGTASA();
                    return new GameSettingsVM(model, errorUI)
                    {
                        ParametersViewModel = parametersGTASA,
                        MenuViewModel = new MenuVM(parametersGTASA, model, false)
                    };

                case GameNames.stalker_anom:
                    var parametersStalkerAnomaly = new ParametersViewModelStalkerAnomaly(model);

                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersStalkerAnomaly,
                        MenuViewModel = new MenuVM(parametersStalkerAnomaly, model, false)
                    };

                case GameNames.skyrim:

                    var parametersSkyrim = new ParametersViewModelSkyrim();
                    var skyrimModel = model as GameSettingsModelSkyrim;
                    if (skyrimModel != null)
                    {
                        skyrimModel.FactoryModParameters =
                            () => parametersSkyrim.FactoryModParameters() as ParametersModelSkyrim;

                        // The version-list view model is built only in this branch, and it
                        // receives the cast model.
                        return new GameSettingsVersionListVM(skyrimModel, errorUI)
                        {
                            ParametersViewModel = parametersSkyrim,
                            MenuViewModel = new MenuVM(parametersSkyrim, model, false)
                        };
                    }

                    // On a model-type mismatch the fallback carries no parameters or menu view
                    // model.
                    HelperLog.LogWithConsole("SkyrimSettingsModel init error. Wrong parameters model.");
                    return new GameSettingsVM(model, errorUI)
                    {
                    };


                case GameNames.dota2:
                    var parametersDota2 = new ParametersViewModelDota2();
                    // The menu is built on its own so that a nested flag can be set before it is
                    // handed to the game view model.
                    var menuVM = new MenuVM(parametersDota2, model, false);
                    menuVM.EventsSettingsVM.TwitchPointsVM.IsHideTwitchRandomPointsBlock = true;

                    return new GameSettingsViewModelDota2(model, errorUI)
                    {
                        ParametersViewModel = parametersDota2,
                        MenuViewModel = menuVM,
                        SteamModURL = "https://steamcommunity.com/sharedfiles/filedetails/?id=2602215701",
                    };

                case GameNames.dst:
                    var parametersDST = new ParametersViewModelDST(model);

                    return new GameSettingsVM_DST(model, errorUI)
                    {
                        ParametersViewModel = parametersDST,
                        MenuViewModel = new MenuVM(parametersDST, model, false),
                        SteamModURL = "https://steamcommunity.com/sharedfiles/filedetails/?id=2810271888",
                    };
                    

                case GameNames.forest:
                    var parametersForest = new ParametersViewModelForest();

                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersForest,
                        MenuViewModel = new MenuVM(parametersForest, model, false)

                    };

                case GameNames.rl2:
                    var parametersRL2 = new ParametersViewModelRL2();

                    return new GameSettingsVM(model, errorUI)
                    {
                        ParametersViewModel = parametersRL2,
                        MenuViewModel = new MenuVM(parametersRL2, model, false)
                    };
                

                case GameNames.hades:

                    var parametersHades = new ParametersViewModelHades();
                    // Same pattern as the case above: the factory link and the parameters are set
                    // only when the cast succeeds; otherwise a bare GameSettingsVM is returned.
                    var hadesModel = model as GameSettingsModelHades;
                    if (hadesModel != null)
                    {
                        hadesModel.FactoryModParameters =
                            () => parametersHades.FactoryModParameters() as ParametersModelHades;
                        return new GameSettingsVM(model, errorUI)
                        {
                            ParametersViewModel = parametersHades,
                            MenuViewModel = new MenuVM(parametersHades, model, false)
                        };
                    }

                    HelperLog.LogWithConsole("GameSettingsModelHades init error. Wrong parameters model.");
                    return new GameSettingsVM(model, errorUI);
                    

                case GameNames.hades2:

                    var parametersHades2 = new ParametersViewModelHades2();
                    // A successful cast here gives a version-list view model, while the mismatch
                    // fallback is still a plain GameSettingsVM.
                    var hades2Model = model as GameSettingsModelHades2;
                    if (hades2Model != null) {
                        hades2Model.FactoryModParameters =
                            () => parametersHades2.FactoryModParameters() as ParametersModelHades2;
                        return new GameSettingsVersionListVM(model, errorUI)
                        {
                            ParametersViewModel = parametersHades2,
                            MenuViewModel = new MenuVM(parametersHades2, model, false)
                        };
                    }

                    HelperLog.LogWithConsole("GameSettingsModelHades2 init error. Wrong parameters model.");
                    return new GameSettingsVM(model, errorUI);
                    

                case GameNames.raft:
                    var parametersRaft = new ParametersViewModelRaft(model);
                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersRaft,
                        MenuViewModel = new MenuVM(parametersRaft, model, false),
                    };


                case GameNames.forest2:
                    var parametersForest2 = new ParametersViewModelForest2();

                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersForest2,
                        MenuViewModel = new MenuVM(parametersForest2, model, false)

                    };

                case GameNames.repo:
                    var parametersREPO = new ParametersViewModelREPO(model);
                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersREPO,
                        MenuViewModel = new MenuVM(parametersREPO, model, false),
                    };

                case GameNames.peak:
                    var parametersPEAK = new ParametersViewModelPEAK(model);
                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersPEAK,
                        MenuViewModel = new MenuVM(parametersPEAK, model, false),
                    };

                case GameNames.ghost_exile:
                    var parametersGhostExile = new ParametersViewModelGhostExile(model);
                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersGhostExile,
                        MenuViewModel = new MenuVM(parametersGhostExile, model, false),
                    };


                case GameNames.hytale:
                    var parametersHytale = new ParametersViewModelHytale(model);
                    return new GameSettingsHytaleVM(model, errorUI)
                    {
                        ParametersViewModel = parametersHytale,
                        MenuViewModel = new MenuVM(parametersHytale, model, false),
                    };

                case GameNames.pratfall:
                    var parametersPratfall = new ParametersViewModelPratfall(model);
                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersPratfall,
                        MenuViewModel = new MenuVM(parametersPratfall, model, false),
                    };

                case GameNames.sbgolf:
                    var parametersSuperGolf = new ParametersViewModelSuperGolf(model);
                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersSuperGolf,
                        MenuViewModel = new MenuVM(parametersSuperGolf, model, false),
                    };

                case GameNames.zomboid:
                    var parametersZomboid = new ParametersZomboidVM(model);
                    var menuVMZomboid = new MenuVM(parametersZomboid, model, false);

                    return new GameSettingsViewModelZomboid(model, errorUI)
                    {
                        ParametersViewModel = parametersZomboid,
                        MenuViewModel = menuVMZomboid,
                        SteamModURL = "https://steamcommunity.com/sharedfiles/filedetails/?id=3782184255",
                    };

                case GameNames.gta5_modes:
                    var parametersGTA5Modes = new ParametersVM_GTA5_Modes(model);
                    var menuVMGTA5_Modes = new MenuVM(parametersGTA5Modes, model, false);
                    return new GameSettingsModesVM(model as GameSettingsModelModes, errorUI)
                    {
                        ParametersViewModel = parametersGTA5Modes,
                        MenuViewModel = menuVMGTA5_Modes,
                    };

                case GameNames.doom_eternal:
                    var parametersDoomEternal = new ParametersViewModelDoomEternal(model);
                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersDoomEternal,
                        MenuViewModel = new MenuVM(parametersDoomEternal, model, false),
                    };

                case GameNames.gta_sa_de:
                    var parametersGTA_SA_DE = new ParametersViewModelGTA_SA_DE(model);
                    return new GameSettingsVersionListVM(model, errorUI)
                    {
                        ParametersViewModel = parametersGTA_SA_DE,
                        MenuViewModel = new MenuVM(parametersGTA_SA_DE, model, false),
                    };

                // Any GameNames value without a case gets a plain view model with no parameters or
                // menu view model set here.
                default:
                    return new GameSettingsVM(model, errorUI);
            }
        }
    }
}
