/*
 * Holds the settings view-model for the ugc game and keeps three copies of each setting in step:
 * the WPF dependency properties bound to the UI, the GameParametersModel saved as a JSON file, and
 * the running game reached through a WebSocketUGC_Sender. OnMenuParametersSelected loads the file
 * and fills the properties while isParametersLoading is set, so the shared change callback stays
 * quiet during the load. After that, each user edit goes through OnPropertyChanged. It copies
 * every property back into the model and starts a delayed save, and some edits are also sent at
 * once to the sender, the hotkey service or the settings view-model.
 */
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.Pages.Settings.Game.UnityGameChallenger;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using Keyboard = MacrosUtility.Keyboard;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelUGC : GameParametersVM
    {
        /// <summary>
        /// Holds the parameters that are loaded from and saved to GetSettingPath.
        /// FactoryModParameters hands out this same instance.
        /// </summary>
        private readonly GameParametersModel<ParametersModelUGC> model = new GameParametersModel<ParametersModelUGC>();
        /// <summary>
        /// Comes from the constructor. It is used for sending to the game after a save and for
        /// pushing values during a load.
        /// </summary>
        private readonly IGameInfo gameInfo;
        /// <summary>
        /// Gets refilled with display labels on each OnMenuParametersSelected. The loaded display
        /// index is checked against its count.
        /// </summary>
        public ObservableCollection<string> DisplayList { get; private set; } = new ObservableCollection<string>();

        /// <summary>
        /// Gets rebuilt on each load with one translated label per CaptureNotifyModeType value. The
        /// bound selection then matches strings from GetCaptureNotifyModeFromParameter.
        /// </summary>
        public ObservableCollection<string> CaptureNotifyModeList { get; private set; } = new ObservableCollection<string>();

        /// <summary>
        /// Is true only inside OnMenuParametersSelected. While it is set, OnPropertyChanged returns
        /// early, so loading values does not trigger saves or sends.
        /// </summary>
        private bool isParametersLoading = false;
        /// <summary>
        /// All properties share the OnPropertyChanged callback. WPF calls it only when a value
        /// really changes, so setting a property to its current value neither saves nor sends
        /// anything.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume", typeof(double), typeof(ParametersViewModelUGC), new PropertyMetadata(50.0, new PropertyChangedCallback(OnPropertyChanged)));
        /// <summary>
        /// The default label is built once, when the type is initialised. It uses the language that
        /// is current at that moment.
        /// </summary>
        public static readonly DependencyProperty SelectedDisplayProperty = DependencyProperty.Register("SelectedDisplay", typeof(string), typeof(ParametersViewModelUGC), new PropertyMetadata(GetSelectedDisplayFromParameter(0), new PropertyChangedCallback(OnPropertyChanged)));
        public static readonly DependencyProperty IsEnabledAlertAnimationProperty = DependencyProperty.Register("IsEnabledAlertAnimation", typeof(bool), typeof(ParametersViewModelUGC), new PropertyMetadata(true, new PropertyChangedCallback(OnPropertyChanged)));
        public static readonly DependencyProperty IsEnabledAppStopAlertsHotkeyProperty = DependencyProperty.Register("IsEnabledAppStopAlertsHotkey", typeof(bool), typeof(ParametersViewModelUGC), new PropertyMetadata(true, new PropertyChangedCallback(OnPropertyChanged)));
        public static readonly DependencyProperty IsEventAlertsDisabledProperty = DependencyProperty.Register("IsEventAlertsDisabled", typeof(bool), typeof(ParametersViewModelUGC), new PropertyMetadata(false, new PropertyChangedCallback(OnPropertyChanged)));
        public static readonly DependencyProperty IsCaptureWindowDisabledProperty = DependencyProperty.Register("IsCaptureWindowDisabled", typeof(bool), typeof(ParametersViewModelUGC), new PropertyMetadata(false, new PropertyChangedCallback(OnPropertyChanged)));
        public static readonly DependencyProperty IsForceFrontWindowNonTopmostProperty = DependencyProperty.Register("IsForceFrontWindowNonTopmost", typeof(bool), typeof(ParametersViewModelUGC), new PropertyMetadata(false, new PropertyChangedCallback(OnPropertyChanged)));
        public static readonly DependencyProperty IsRunWithAdminRightsProperty = DependencyProperty.Register("IsRunWithAdminRights", typeof(bool), typeof(ParametersViewModelUGC), new PropertyMetadata(false, new PropertyChangedCallback(OnPropertyChanged)));
        /// <summary>
        /// No default value is given, so WPF uses false, the default for bool. The same holds for
        /// ShowWelcomeUIProperty.
        /// </summary>
        public static readonly DependencyProperty ShowInTaskbarProperty = DependencyProperty.Register("ShowInTaskbar", typeof(bool), typeof(ParametersViewModelUGC), new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));
        public static readonly DependencyProperty ShowWelcomeUIProperty = DependencyProperty.Register("ShowWelcomeUI", typeof(bool), typeof(ParametersViewModelUGC), new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));
        /// <summary>
        /// The default label is the one mapped from CaptureNotifyModeType.all, also computed once
        /// at type initialisation.
        /// </summary>
        public static readonly DependencyProperty SelectedCaptureNotifyModeProperty = DependencyProperty.Register("SelectedCaptureNotifyMode", typeof(string), typeof(ParametersViewModelUGC), new PropertyMetadata(GetCaptureNotifyModeFromParameter(CaptureNotifyModeType.all.ToString()), new PropertyChangedCallback(OnPropertyChanged)));

        public ParametersViewModelUGC(IGameInfo info) : base(GameNames.ugc.ToString())
        {
            gameInfo = info;
            AlertParametersModel alertModel = AlertParametersViewModel.Model;
            // Runs only when the alert model still has its default values, so a user's saved
            // choices are not overwritten.
            if (alertModel != null && alertModel.IsDefaultParameters)
            {
                // The sound-alert change is made while IsSaveOnPropertyChanged is false. The flag
                // is back on before the voice-alert change, so only that second assignment happens
                // with saving enabled.
                AlertParametersViewModel.IsSaveOnPropertyChanged = false;
                AlertParametersViewModel.IsEnabledCommonSoundAlert = false;
                AlertParametersViewModel.IsSaveOnPropertyChanged = true;
                AlertParametersViewModel.IsEnabledCommonVoiceAlert = false;
            }
        }

        /// <summary>
        /// Returns a factory, so callers get model.Parameters as it is when called, including after
        /// a later LoadParameters.
        /// </summary>
        public override Func<GameParametersBase> FactoryModParameters { get { return () => { return model.Parameters; }; } }
        public override string ParametersBlockDescription { get { return HelperUI.Lang.Instance.UGC_ParametersDescription.Trans; } }
        public string ParametersVolumeText { get { return HelperUI.Lang.Instance.UGC_VolumeTextParameter.Trans; } }
        public string ParametersDisplayText { get { return HelperUI.Lang.Instance.UGC_DisplayTextParameter.Trans; } }
        public string ParametersIsEnabledAlertAnimationText { get { return HelperUI.Lang.Instance.UGC_IsEnabledAlertAnimationTextParameter.Trans; } }
        public string ParametersIsEnabledAppStopAlertsHotkeyText { get { return HelperUI.Lang.Instance.UGC_IsEnabledAppStopAlertsHotkeyTextParameter.Trans; } }
        public string ParametersCaptureNotifyModeParameterText { get { return HelperUI.Lang.Instance.ChaosCraftCaptureNotifyModeParameter.Trans; } }
        public string ParametersHideEventAlertsText { get { return HelperUI.Lang.Instance.ChaosCraftHideEventAlertsParameter.Trans; } }
        public string ParametersDisableCaptureWindowText { get { return HelperUI.Lang.Instance.ChaosCraftDisableCaptureWindowParameter.Trans; } }
        public string ParametersIsForceFrontWindowNonTopmostText { get { return HelperUI.Lang.Instance.ChaosCraftIsForceFrontWindowNonTopmostTextParameter.Trans; } }
        public string ParametersIsRunWithAdminRightsText { get { return HelperUI.Lang.Instance.ChaosCraftIsRunWithAdminRightsTextParameter.Trans; } }
        public string ParametersShowInTaskbarText { get { return HelperUI.Lang.Instance.ChaosCraftShowInTaskbarTextParameter.Trans; } }
        public string ParametersShowWelcomeUIText { get { return HelperUI.Lang.Instance.ChaosCraftShowWelcomeUITextParameter.Trans; } }

        /// <summary>
        /// Handles every registered property. It first copies all values into the model and
        /// schedules a save, then acts on a few properties. The hotkey flag re-registers hotkeys.
        /// The event-alert, capture-window and notify-mode flags go straight to the sender.
        /// Capture-window and non-topmost also update the priority manager. Any exception is
        /// logged, never thrown into the binding.
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is ParametersViewModelUGC vm)
            {
                if (vm.isParametersLoading)
                    return;
                try
                {
                    // Runs before the early returns below, so the model and the delayed save are
                    // updated even when no sender can be found.
                    vm.OnChangeParameters();
                    if (e.Property == IsEnabledAppStopAlertsHotkeyProperty)
                    {
                        vm.PrepareHotkeys();
                    }
                    else
                    {
                        // Looks up game info through AppSettingsProvider, not the instance's
                        // gameInfo field. A missing entry or a sender of another type is only
                        // logged.
                        var gameInfo = AppSettingsProvider.GetInstance().CommonInfo?.GetGameInfo(GameNames.ugc);
                        if (gameInfo == null)
                        {
                            HelperLog.LogWithConsole("OnPropertyChanged can't get game info for ugc (Chaos Craft)");
                            return;
                        }

                        if (!(gameInfo.GetEventSender() is WebSocketUGC_Sender sender))
                        {
                            HelperLog.LogWithConsole("OnPropertyChanged warning: can't get WebSocketUGC_Sender for ugc (Chaos Craft)");
                            return;
                        }

                        if (e.Property == IsEventAlertsDisabledProperty)
                        {
                            sender.UpdateIsEventAlertsDisabledParameter((bool)e.NewValue);
                        }
                        else if (e.Property == IsCaptureWindowDisabledProperty)
                        {
                            sender.UpdateIsCaptureWindowDisabledParameter((bool)e.NewValue);
                            if (GameInfoProvider.GetInstance().GetGameVM(GameNames.ugc) is GameSettingsViewModelUGC ugcVM)
                            {
                                // Both flags are always passed together. This flag comes from the
                                // event and the non-topmost flag comes from the view-model's
                                // current value. The non-topmost branch below mirrors this with
                                // the arguments in the same order.
                                ugcVM.SetPriorityManagerActivatedOnParameterChanged(vm.IsForceFrontWindowNonTopmost, (bool)e.NewValue);
                            }
                            else
                            {
                                HelperLog.LogWithConsole($"{nameof(OnPropertyChanged)} UGC {nameof(IsCaptureWindowDisabledProperty)} error: wrong vm");
                            }
                        }
                        else if (e.Property == SelectedCaptureNotifyModeProperty)
                        {
                            string modeStr = (string)e.NewValue;
                            // The sender takes an enum, but the property holds translated text.
                            // ParseNotifyMode turns the text back into an id and then into the
                            // enum.
                            sender.UpdateCaptureNotifyModeParameter(vm.ParseNotifyMode(modeStr));
                        }
                        else if (e.Property == IsForceFrontWindowNonTopmostProperty)
                        {
                            if (GameInfoProvider.GetInstance().GetGameVM(GameNames.ugc) is GameSettingsViewModelUGC ugcVM)
                            {
                                ugcVM.SetPriorityManagerActivatedOnParameterChanged((bool)e.NewValue, vm.IsCaptureWindowDisabled);
                            }
                            else
                            {
                                HelperLog.LogWithConsole($"{nameof(OnPropertyChanged)} UGC IsForceFrontWindowNonTopmostEnabledProperty error: wrong vm");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"{nameof(OnPropertyChanged)} UGC unexpected error: {ex}");
                }
            }
        }

        public double Volume { get { return (double)GetValue(VolumeProperty); } set { SetValue(VolumeProperty, value); } }

        public string SelectedDisplay { get { return (string)GetValue(SelectedDisplayProperty); } set { SetValue(SelectedDisplayProperty, value); } }

        public bool IsEnabledAlertAnimation { get { return (bool)GetValue(IsEnabledAlertAnimationProperty); } set { SetValue(IsEnabledAlertAnimationProperty, value); } }

        public bool IsEnabledAppStopAlertsHotkey { get { return (bool)GetValue(IsEnabledAppStopAlertsHotkeyProperty); } set { SetValue(IsEnabledAppStopAlertsHotkeyProperty, value); } }

        public bool IsEventAlertsDisabled { get { return (bool)GetValue(IsEventAlertsDisabledProperty); } set { SetValue(IsEventAlertsDisabledProperty, value); } }

        public bool IsCaptureWindowDisabled { get { return (bool)GetValue(IsCaptureWindowDisabledProperty); } set { SetValue(IsCaptureWindowDisabledProperty, value); } }

        public bool IsForceFrontWindowNonTopmost { get { return (bool)GetValue(IsForceFrontWindowNonTopmostProperty); } set { SetValue(IsForceFrontWindowNonTopmostProperty, value); } }

        public bool IsRunWithAdminRights { get { return (bool)GetValue(IsRunWithAdminRightsProperty); } set { SetValue(IsRunWithAdminRightsProperty, value); } }

        public bool ShowInTaskbar { get { return (bool)GetValue(ShowInTaskbarProperty); } set { SetValue(ShowInTaskbarProperty, value); } }

        public bool ShowWelcomeUI { get { return (bool)GetValue(ShowWelcomeUIProperty); } set { SetValue(ShowWelcomeUIProperty, value); } }

        public string SelectedCaptureNotifyMode { get { return (string)GetValue(SelectedCaptureNotifyModeProperty); } set { SetValue(SelectedCaptureNotifyModeProperty, value); } }

        /// <summary>
        /// Maps a translated label back to a mode id by comparing against each label. Any text that
        /// matches neither the on-active nor the never label, including null or another language's
        /// label, gives "all".
        /// </summary>
        public static string GetCaptureNotifyModeFromProperty(string displayText)
        {
            if (Lang.Instance.ChaosCraftCaptureNotifyOnActiveModeParameter.Trans == displayText)
                return CaptureNotifyModeType.on_active.ToString();
            else if (Lang.Instance.ChaosCraftCaptureNotifyNeverModeParameter.Trans == displayText)
                return CaptureNotifyModeType.never.ToString();
            else
                return CaptureNotifyModeType.all.ToString();
        }

        /// <summary>
        /// Works the reverse way. Unknown ids, and "all", give the always label, so an unrecognised
        /// stored mode shows as always.
        /// </summary>
        public static string GetCaptureNotifyModeFromParameter(string id)
        {
            if (CaptureNotifyModeType.on_active.ToString() == id)
                return Lang.Instance.ChaosCraftCaptureNotifyOnActiveModeParameter.Trans;
            else if (CaptureNotifyModeType.never.ToString() == id)
                return Lang.Instance.ChaosCraftCaptureNotifyNeverModeParameter.Trans;
            else
                return Lang.Instance.ChaosCraftCaptureNotifyAlwaysModeParameter.Trans;
        }

        private string GetSettingPath()
        {
            // The file name is the game name plus "_parameters.json", inside the local settings
            // folder.
            return Path.Combine(GetLocalSettingsFolder(), GameName + "_parameters.json");
        }

        /// <summary>
        /// Expects the label form built by GetSelectedDisplayFromParameter and reads the number
        /// after the first space as a 1-based display. For example, "&lt;label&gt; 2" splits into
        /// two tokens, and 2 - 1 gives index 1. Null input, a missing second token or a non-number
        /// is logged and gives 0.
        /// </summary>
        public static int GetSelectedDisplayFromProperty(string display)
        {
            try
            {
                string[] strings = display.Split(' ');
                return int.Parse(strings[1]) - 1;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Can't parse selected display {display}: {e}");
                return 0;
            }
        }

        public static string GetSelectedDisplayFromParameter(int index)
        {
            // Spaces are removed from the translated label, so the only space left separates the
            // label from the number. That is what lets Split(' ')[1] find the number. Index 0
            // becomes "<label> 1".
            return $"{Lang.Instance.DisplayItemTextJumpscare.Trans.Replace(" ", "")} {index + 1}";
        }

        /// <summary>
        /// Guards updateParametersTaskTimer, which is read and written by saves running on
        /// thread-pool tasks.
        /// </summary>
        private object updateParametersTaskLocker = new object();

        /// <summary>
        /// Counts the milliseconds left before the pending save. When it is zero or less, no delay
        /// loop is counting down.
        /// </summary>
        private int updateParametersTaskTimer = 0;
        private int UpdateParametersTaskTimer
        {
            get { lock (updateParametersTaskLocker) { return this.updateParametersTaskTimer; } }
            set { lock (updateParametersTaskLocker) { this.updateParametersTaskTimer = value; } }
        }

        /// <summary>
        /// Delays the save until edits stop. If a loop is already counting down, a new call only
        /// resets the counter to timer and returns, so that loop waits longer. Otherwise the call
        /// runs the loop itself. Each pass subtracts 500 before waiting 500 ms, so a counter of
        /// 1500 makes three passes, about 1.5 s, after the last reset.
        /// </summary>
        private async Task UpdateParametersTask(int timer)
        {
            lock (updateParametersTaskLocker)
            {
                if (updateParametersTaskTimer > 0)
                {
                    updateParametersTaskTimer = timer;
                    return;
                }
                updateParametersTaskTimer = timer;
            }

            while (UpdateParametersTaskTimer > 0)
            {
                UpdateParametersTaskTimer -= 500;
                await Task.Delay(500);
            }
            // Saving always happens. The game is updated only if the current session is ugc.
            model.SaveParameters(GetSettingPath());
            if (ServiceProvider.GetInstance().GetGameSessionService().CurrentSessionGame == GameNames.ugc)
            {
                model.SendCommandUpdateParametersInGame(gameInfo);

                // The sender is taken from the instance's gameInfo. Other sender types skip the
                // config and animation messages but the save still happens.
                if (gameInfo.GetEventSender() is WebSocketUGC_Sender ws)
                {
                    ws.SendUpdateCommandConfig();
                    ws.SendAlertAnimationChangedEvent(model.Parameters.IsEnabledAlertAnimation);
                }
                else
                {
                    HelperLog.LogWithConsole("UGC->UpdateParametersTask warning: found invalid event sender which is not support plugin parameter events");
                }
            }
        }

        /// <summary>
        /// Copies every property into the model on each change, not only the one that changed. This
        /// keeps the model a full snapshot of the UI before the delayed save writes it.
        /// </summary>
        private void OnChangeParameters()
        {
            if (model.Parameters != null)
            {
                // Display text and notify-mode text are turned back into the stored forms: a
                // 0-based index and a mode id.
                model.Parameters.SelectedDisplay = GetSelectedDisplayFromProperty(SelectedDisplay);
                model.Parameters.Volume = Volume;
                model.Parameters.IsEnabledAlertAnimation = IsEnabledAlertAnimation;
                model.Parameters.IsEnabledAppStopAlertsHotkey = IsEnabledAppStopAlertsHotkey;
                model.Parameters.IsEventAlertsDisabled = IsEventAlertsDisabled;
                model.Parameters.IsCaptureWindowDisabled = IsCaptureWindowDisabled;
                model.Parameters.IsForceFrontWindowNonTopmost = IsForceFrontWindowNonTopmost;
                model.Parameters.IsRunWithAdminRights = IsRunWithAdminRights;
                model.Parameters.ShowInTaskbar = ShowInTaskbar;
                model.Parameters.ShowWelcomeUI = ShowWelcomeUI;

                model.Parameters.CaptureNotifyMode = GetCaptureNotifyModeFromProperty(SelectedCaptureNotifyMode);
            }

            // Runs the delayed save on the thread pool so the UI thread is not blocked. Failures
            // are handed to LogWithConsole instead of being lost.
            TaskExtension.FireAndForgetSafeAsync(Task.Run(async () =>
            {
                await UpdateParametersTask(500);
            }),
            HelperLog.LogWithConsole);
        }

        /// <summary>
        /// Turns display text into an enum through the id string. If TryParse fails, mode keeps the
        /// enum's default value.
        /// </summary>
        private CaptureNotifyModeType ParseNotifyMode(string modeStr)
        {
            Enum.TryParse<CaptureNotifyModeType>(GetCaptureNotifyModeFromProperty(modeStr), out var mode);
            return mode;
        }

        /// <summary>
        /// Loads the stored parameters into the properties. Because isParametersLoading is set, the
        /// change callbacks do nothing. That is why the flags needed by the game are pushed
        /// directly to the sender here. The finally block clears the flag even when loading throws.
        /// </summary>
        public override void OnMenuParametersSelected()
        {
            try
            {
                HelperLog.LogWithConsole("ParametersViewModelUGC->OnMenuParametersSelected");
                isParametersLoading = true;
                model.LoadParameters(GetSettingPath());
                ParametersViewModelJumpscare.UpdateDisplayList(DisplayList);
                // Builds one label per enum value in declaration order. The list is cleared first,
                // so repeated selection does not add duplicates.
                var notifyModeList = from item in Enum.GetValues(typeof(CaptureNotifyModeType)).OfType<CaptureNotifyModeType>() select GetCaptureNotifyModeFromParameter(item.ToString());
                CaptureNotifyModeList.Clear();
                foreach (var item in notifyModeList)
                {
                    CaptureNotifyModeList.Add(item);
                }
                if (model.Parameters != null)
                {
                    IsRunWithAdminRights = model.Parameters.IsRunWithAdminRights;
                    ShowInTaskbar = model.Parameters.ShowInTaskbar;
                    ShowWelcomeUI = model.Parameters.ShowWelcomeUI;

                    int selectedDisplay = model.Parameters.SelectedDisplay;
                    // A stored display index at or beyond the current number of displays falls
                    // back to 0. This is written into the model as well, and the next save keeps
                    // it.
                    if (selectedDisplay >= DisplayList.Count)
                    {
                        selectedDisplay = 0;
                        model.Parameters.SelectedDisplay = 0;
                    }
                    SelectedDisplay = GetSelectedDisplayFromParameter(selectedDisplay);
                    Volume = model.Parameters.Volume;
                    IsEnabledAlertAnimation = model.Parameters.IsEnabledAlertAnimation;
                    IsEnabledAppStopAlertsHotkey = model.Parameters.IsEnabledAppStopAlertsHotkey;
                    bool isParamenterValue = model.Parameters.IsEventAlertsDisabled;
                    IsEventAlertsDisabled = isParamenterValue;
                    // The sender is null if gameInfo has a different sender type, and the ?. calls
                    // are then skipped. The priority manager and hotkeys are not touched during a
                    // load.
                    var sender = gameInfo.GetEventSender() as WebSocketUGC_Sender;
                    sender?.UpdateIsEventAlertsDisabledParameter(isParamenterValue);

                    isParamenterValue = model.Parameters.IsCaptureWindowDisabled;
                    IsCaptureWindowDisabled = isParamenterValue;
                    sender?.UpdateIsCaptureWindowDisabledParameter(isParamenterValue);

                    IsForceFrontWindowNonTopmost = model.Parameters.IsForceFrontWindowNonTopmost;

                    string mode = model.Parameters.CaptureNotifyMode;
                    SelectedCaptureNotifyMode = GetCaptureNotifyModeFromParameter(mode);

                    // Parses the label just set instead of the stored id. An unknown stored id is
                    // therefore sent as the mode for the always label.
                    sender?.UpdateCaptureNotifyModeParameter(ParseNotifyMode(SelectedCaptureNotifyMode));
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(ParametersViewModelUGC)}->{nameof(OnMenuParametersSelected)} error: {ex}");
            }
            finally
            {
                isParametersLoading = false;
            }
        }

        /// <summary>
        /// Needs game info for ugc before adding anything. If it is missing, neither hotkey is
        /// registered.
        /// </summary>
        private void RegisterGlobalHotkeys()
        {
            try
            {
                IGlobalHotkeys service = ServiceProvider.GetInstance().GetGlobalHotkeys();
                var gameInfo = AppSettingsProvider.GetInstance().CommonInfo.GetGameInfo(GameNames.ugc);
                if (gameInfo == null)
                {
                    HelperLog.LogWithConsole("RegisterGlobalHotkeys can't find game info for ugc (Chaos Craft)");
                    return;
                }
                if (model.Parameters.IsEnabledAppStopAlertsHotkey)
                {
                    // The Delete hotkey is added only when the stop-alerts flag is set. The sender
                    // is looked up when the key is pressed, so a sender replaced later is still
                    // found.
                    service.AddHotkey(Keyboard.Keys.Delete, delegate
                    {
                        if (gameInfo.GetEventSender() is WebSocketUGC_Sender sender)
                        {
                            sender.SendCancelAllEventsCommand();
                        }
                    });
                }
                // F10 is added whether or not the stop-alerts flag is set.
                service.AddHotkey(Keyboard.Keys.F10, new Action(CaptureWindowUtility.CaptureActiveWindow));
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(ParametersViewModelUGC)}->{nameof(RegisterGlobalHotkeys)} error: {ex}");
            }
        }

        /// <summary>
        /// Removes only the Delete binding, and only when game info for ugc exists.
        /// </summary>
        private void UnregisterGlobalHotkeys()
        {
            try
            {
                IGlobalHotkeys service = ServiceProvider.GetInstance().GetGlobalHotkeys();
                var gameInfo = AppSettingsProvider.GetInstance().CommonInfo.GetGameInfo(GameNames.ugc);
                if (gameInfo == null)
                {
                    HelperLog.LogWithConsole("RegisterGlobalHotkeys can't find game info for ugc (Chaos Craft)");
                }
                else
                {
                    service.RemoveHotkey(Keyboard.Keys.Delete);
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(ParametersViewModelUGC)}->{nameof(UnregisterGlobalHotkeys)} error: {ex}");
            }
        }

        /// <summary>
        /// Removes before adding, so turning the stop-alerts flag off drops the Delete binding, and
        /// turning it on does not leave the old one in place. OnPropertyChanged calls this for that
        /// flag after the model has been updated.
        /// </summary>
        public void PrepareHotkeys()
        {
            try
            {
                UnregisterGlobalHotkeys();
                RegisterGlobalHotkeys();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(ParametersViewModelUGC)}->{nameof(PrepareHotkeys)} error: {ex}");
            }
        }
    }
}
