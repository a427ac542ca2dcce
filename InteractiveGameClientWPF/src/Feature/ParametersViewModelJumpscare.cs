/*
 * Keeps the jumpscare game's parameters in step between WPF dependency properties, a JSON file and
 * the running game. Opening the menu loads the file, refreshes the display list and copies the
 * stored values into the properties, while a loading flag mutes their callback. Any later property
 * change copies all values into the model and starts a debounced save. After about two quiet
 * seconds, the save writes the file and, if jumpscare is the current session game, sends an update
 * command. The alert flag and the non-topmost flag also take effect at once, through the WebSocket
 * sender and the game settings view model.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using EventsIO.Interfaces;
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.EventSender;
using InteractiveGameClientWPF.Feature.Pages.Settings;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using ProcessUtility;

namespace InteractiveGameClientWPF.Feature;

public class ParametersViewModelJumpscare : GameParametersVM
{
    private readonly IGameInfo gameInfo;
    private bool isParametersLoading;
    private int updateParametersTaskTimer;
    private readonly GameParametersModel<ParametersModelJumpscare> model = new();

    public ObservableCollection<string> DisplayList { get; private set; } = [];

    private readonly object updateParametersTaskLocker = new();

    public ParametersViewModelJumpscare(IGameInfo info) : base(GameNames.jumpscare.ToString())
    {
        gameInfo = info;

        // Runs only while the alert settings are still defaults, and turns off the common sound
        // and voice alerts. Save-on-change is disabled just for the sound flag and re-enabled
        // before the voice flag, so only the second assignment runs with saving on.
        AlertParametersModel alertModel = AlertParametersViewModel.Model;
        if (alertModel != null && alertModel.IsDefaultParameters)
        {
            AlertParametersViewModel.IsSaveOnPropertyChanged = false;
            AlertParametersViewModel.IsEnabledCommonSoundAlert = false;
            AlertParametersViewModel.IsSaveOnPropertyChanged = true;
            AlertParametersViewModel.IsEnabledCommonVoiceAlert = false;
        }
    }

    public override Func<GameParametersBase> FactoryModParameters
    {
        get
        {
            return () => model.Parameters;
        }
    }

    public override string ParametersBlockDescription => Lang.Instance.JumpscareParametersDescription.Trans;
    public string ParametersVolumeText => Lang.Instance.VolumeTextParameterJumpscare.Trans;
    public string ParametersDisplayText => Lang.Instance.DisplayTextParameterJumpscare.Trans;
    public string ParametersHideEventAlertsText => Lang.Instance.ChaosCraftHideEventAlertsParameter.Trans;
    public string ParametersIsForceFrontWindowNonTopmostText => Lang.Instance.JumpscareIsForceFrontWindowNonTopmostTextParameter.Trans;
    public string ParametersIsRunWithAdminRightsText => Lang.Instance.JumpscareIsRunWithAdminRightsTextParameter.Trans;
    public string ParametersShowInTaskbarText => Lang.Instance.JumpscareShowInTaskbarTextParameter.Trans;
    public string ParametersShowWelcomeUIText => Lang.Instance.JumpscareShowWelcomeUITextParameter.Trans;

    /// <summary>
    /// Only the alert-capable sender accepts the flag. With any other sender a warning is logged
    /// and the value is not applied.
    /// </summary>
    private void UpdateWebSocketAlertParameter(bool isDisabled)
    {
        if (gameInfo.GetEventSender() is WebSocketJumpscareSenderWithAlerts socketSender)
        {
            socketSender.UpdateIsEventAlertsDisabledParameter(isDisabled);
            return;
        }
        HelperLog.LogWithConsole("UpdateWebSocketAlertParameter warning: can't get WebSocketJumpscareSenderWithAlerts");
    }

    protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
    {
        if (depObj is ParametersViewModelJumpscare vm)
        {
            // Assignments made by OnMenuParametersSelected stop here, so loading never schedules a
            // save or fires the side effects below.
            if (vm.isParametersLoading) return;
            // Every property schedules the debounced save first. The two special cases then act at
            // once, and their exceptions are only logged.
            vm.OnChangeParameters();

            try
            {
                if (e.Property == IsEventAlertsDisabledProperty)
                {
                    vm.UpdateWebSocketAlertParameter((bool)e.NewValue);
                }
                else if (e.Property == IsForceFrontWindowNonTopmostProperty)
                {
                    if (GameInfoProvider.GetInstance().GetGameVM(GameNames.jumpscare) is GameSettingsViewModelJumpscare gameSettings)
                    {
                        // The task is not awaited; a failure is handed to the log callback.
                        gameSettings.SetPriorityManagerActivated((bool)e.NewValue).FireAndForgetSafeAsync(HelperLog.LogWithConsole);
                    }
                    else
                    {
                        HelperLog.LogWithConsole("OnPropertyChanged Jumpscare IsForceFrontWindowNonTopmostEnabledProperty error: wrong vm");
                    }
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"OnPropertyChanged UGC unexpected error: {ex}");
            }
        }
    }

    /// <summary>
    /// The name registered here matches the CLR property name "Volume", like the other
    /// properties.
    /// </summary>
    public static readonly DependencyProperty VolumeProperty =
        DependencyProperty.Register("Volume", typeof(double), typeof(ParametersViewModelJumpscare),
            new PropertyMetadata(50.0, OnPropertyChanged));

    public double Volume
    {
        get => (double)GetValue(VolumeProperty);
        set => SetValue(VolumeProperty, value);
    }

    /// <summary>
    /// The default is computed once, when the type initializes: the localized display label for
    /// index 0, numbered 1, in the language active at that moment.
    /// </summary>
    public static readonly DependencyProperty SelectedDisplayProperty =
        DependencyProperty.Register("SelectedDisplay", typeof(string), typeof(ParametersViewModelJumpscare),
            new PropertyMetadata(GetSelectedDisplayFromParameter(0), OnPropertyChanged));

    public string SelectedDisplay
    {
        get => (string)GetValue(SelectedDisplayProperty);
        set => SetValue(SelectedDisplayProperty, value);
    }

    public static readonly DependencyProperty IsEventAlertsDisabledProperty =
        DependencyProperty.Register("IsEventAlertsDisabled", typeof(bool), typeof(ParametersViewModelJumpscare),
            new PropertyMetadata(false, OnPropertyChanged));

    public bool IsEventAlertsDisabled
    {
        get => (bool)GetValue(IsEventAlertsDisabledProperty);
        set => SetValue(IsEventAlertsDisabledProperty, value);
    }

    public static readonly DependencyProperty IsForceFrontWindowNonTopmostProperty =
        DependencyProperty.Register("IsForceFrontWindowNonTopmost", typeof(bool), typeof(ParametersViewModelJumpscare),
            new PropertyMetadata(false, OnPropertyChanged));

    public bool IsForceFrontWindowNonTopmost
    {
        get => (bool)GetValue(IsForceFrontWindowNonTopmostProperty);
        set => SetValue(IsForceFrontWindowNonTopmostProperty, value);
    }

    public static readonly DependencyProperty IsRunWithAdminRightsProperty =
        DependencyProperty.Register("IsRunWithAdminRights", typeof(bool), typeof(ParametersViewModelJumpscare),
            new PropertyMetadata(false, OnPropertyChanged));

    public bool IsRunWithAdminRights
    {
        get => (bool)GetValue(IsRunWithAdminRightsProperty);
        set => SetValue(IsRunWithAdminRightsProperty, value);
    }

    /// <summary>
    /// No default is given, so the property starts as false, the default for bool.
    /// </summary>
    public static readonly DependencyProperty ShowInTaskbarProperty =
        DependencyProperty.Register("ShowInTaskbar", typeof(bool), typeof(ParametersViewModelJumpscare),
            new PropertyMetadata(OnPropertyChanged));

    public bool ShowInTaskbar
    {
        get => (bool)GetValue(ShowInTaskbarProperty);
        set => SetValue(ShowInTaskbarProperty, value);
    }

    public static readonly DependencyProperty ShowWelcomeUIProperty =
        DependencyProperty.Register("ShowWelcomeUI", typeof(bool), typeof(ParametersViewModelJumpscare),
            new PropertyMetadata(OnPropertyChanged));

    public bool ShowWelcomeUI
    {
        get => (bool)GetValue(ShowWelcomeUIProperty);
        set => SetValue(ShowWelcomeUIProperty, value);
    }

    private string GetSettingPath()
    {
        return Path.Combine(GetLocalSettingsFolder(), GameName + "_parameters.json");
    }

    /// <summary>
    /// Takes the second space-separated token and turns it into a zero-based index, so a label
    /// ending in " 3" yields 2. A null input, a missing token or a non-number is logged and yields
    /// 0.
    /// </summary>
    public static int GetSelectedDisplayFromProperty(string display)
    {
        try
        {
            return int.Parse(display.Split(' ')[1]) - 1;
        }
        catch (Exception ex)
        {
            HelperLog.LogWithConsole($"Can't parse selected display {display}: {ex}");
            return 0;
        }
    }

    public static string GetSelectedDisplayFromParameter(int index)
    {
        // Spaces are stripped from the localized label so that the number always sits at token 1
        // for GetSelectedDisplayFromProperty. For example, index 0 becomes the label followed by "
        // 1".
        return $"{Lang.Instance.DisplayItemTextJumpscare.Trans.Replace(" ", "")} {index + 1}";
    }

    /// <summary>
    /// Each get and each set takes the lock on its own, because the countdown is touched both by
    /// the property callbacks and by the waiting task.
    /// </summary>
    private int UpdateParametersTaskTimer
    {
        get { lock (updateParametersTaskLocker) return updateParametersTaskTimer;  }
        set { lock (updateParametersTaskLocker) updateParametersTaskTimer = value; }
    }

    /// <summary>
    /// Debounces saves. The first caller finds the countdown at 0, sets it and waits; a caller that
    /// arrives while it runs only resets the countdown and returns. With 2000 the loop goes 2000 →
    /// 1000, waits 1 s, goes to 0, waits 1 s, then saves. A change after the first second resets
    /// the countdown to 2000 and adds two more seconds.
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
            UpdateParametersTaskTimer -= 1000;
            await Task.Delay(1000);
        }

        // The model is saved as it stands now, so values copied in by calls that only reset the
        // countdown are included.
        model.SaveParameters(GetSettingPath());

        // The update command is sent only while jumpscare is the current session game; otherwise
        // only the file changes.
        if (ServiceProvider.GetInstance().GetGameSessionService().CurrentSessionGame == GameNames.jumpscare)
        {
            model.SendCommandUpdateParametersInGame(gameInfo);
        }
    }

    private void OnChangeParameters()
    {
        // All seven values are copied on every change, not only the one that changed, and the
        // display label is turned back into an index.
        if (model.Parameters != null)
        {
            model.Parameters.Volume = Volume;
            model.Parameters.IsEventAlertsDisabled = IsEventAlertsDisabled;
            model.Parameters.IsForceFrontWindowNonTopmost = IsForceFrontWindowNonTopmost;
            model.Parameters.IsRunWithAdminRights = IsRunWithAdminRights;
            model.Parameters.ShowInTaskbar = ShowInTaskbar;
            model.Parameters.ShowWelcomeUI = ShowWelcomeUI;
            model.Parameters.SelectedDisplay = GetSelectedDisplayFromProperty(SelectedDisplay);
        }

        // Runs off the calling thread so that the countdown's one-second waits do not block the
        // property callback.
        Task.Run(async () =>
        {
            await UpdateParametersTask(2000);
        });
    }

    public static void UpdateDisplayList(ObservableCollection<string> listToUpdate)
    {
        try
        {
            // The list is rebuilt from scratch, and the display count is queried again on each
            // loop pass. On an error the list keeps whatever was added before it.
            listToUpdate.Clear();

            for (int i = 0; i < Win32.GetDisplaysCount(); i++)
            {
                listToUpdate.Add(GetSelectedDisplayFromParameter(i));
            }
        }
        catch (Exception ex)
        {
            HelperLog.LogWithConsole($"GetDisplayList error: {ex}");
        }
    }

    public override void OnMenuParametersSelected()
    {
        // Reset in finally so that a failed load does not leave the property callbacks disabled.
        isParametersLoading = true;

        try
        {
            model.LoadParameters(GetSettingPath());
            // The list is refreshed before the saved display index is checked against its count.
            UpdateDisplayList(DisplayList);

            if (model.Parameters != null)
            {
                IsRunWithAdminRights = model.Parameters.IsRunWithAdminRights;
                ShowInTaskbar = model.Parameters.ShowInTaskbar;
                ShowWelcomeUI = model.Parameters.ShowWelcomeUI;
                Volume = model.Parameters.Volume;
                // Because the callback returns early while loading, this value is not passed to
                // the game settings view model here.
                IsForceFrontWindowNonTopmost = model.Parameters.IsForceFrontWindowNonTopmost;
                bool isEventAlertsDisabled = model.Parameters.IsEventAlertsDisabled;
                IsEventAlertsDisabled = isEventAlertsDisabled;
                // Pushed to the sender by hand, since the callback skips it during loading.
                UpdateWebSocketAlertParameter(isEventAlertsDisabled);

                int selectedDisplay = model.Parameters.SelectedDisplay;
                // An index saved for a display that is no longer present falls back to 0; for
                // example, 2 with only two displays (0 and 1). The corrected model is written only
                // with the next saved change.
                if (selectedDisplay >= DisplayList.Count)
                {
                    selectedDisplay = 0;
                    model.Parameters.SelectedDisplay = 0;
                }
                SelectedDisplay = GetSelectedDisplayFromParameter(selectedDisplay);
            }
        }
        finally
        {
            isParametersLoading = false;
        }
    }
}
