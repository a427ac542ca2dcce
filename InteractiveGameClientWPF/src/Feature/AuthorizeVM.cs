/*
 * Drives one platform's authorize/cancel button. A single async command either requests
 * authorization from the platform or, when already authorized, asks whether to stop a running game
 * session, stops that game's integration and then cancels authorization. The status text and
 * button caption are dependency properties, rebuilt by InitTranslations whenever IsAuthorized is
 * set through its property or the language changes. While a request is pending, a countdown or dot
 * loop runs on the dispatcher and rewrites the caption. StopAuthTimerAnimation shares the
 * isAnimationOn and forceAnimationOff flags with those loops, which lets callers end a loop and
 * wait for it. Platform is expected to be set before the command, CheckAuth or CancelAuthorize is
 * used.
 */
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.Popup.GetResult;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.EventEmitter;
using InteractiveGameClientWPF.Service.EventEmitter.EventData;
using InteractiveGameClientWPF.Service.SMM;
using InteractiveGameClientWPF.Utility;
using System;
using System.Threading.Tasks;
using System.Windows;


namespace InteractiveGameClientWPF.Feature
{
    public class AuthorizeVM : DependencyObject
    {
        public static readonly DependencyProperty ShowInSettingsProperty =
            DependencyProperty.Register("ShowInSettings", typeof(bool), typeof(AuthorizeVM), new PropertyMetadata(false));


        /// <summary>
        /// Bindings write through SetValue and bypass the CLR wrapper below, so only assignments
        /// made through the IsAuthorized property refresh the texts.
        /// </summary>
        public static readonly DependencyProperty IsAuthorizedProperty =
            DependencyProperty.Register("IsAuthorized", typeof(bool), typeof(AuthorizeVM), new PropertyMetadata(false));


        /// <summary>
        /// Caption of the auth button; InitTranslations and both animation loops write it, so
        /// whichever runs last wins.
        /// </summary>
        public static readonly DependencyProperty AuthorizeStatusBtnProperty =
            DependencyProperty.Register("AuthorizeStatusBtn", typeof(string), typeof(AuthorizeVM));


        public static readonly DependencyProperty AuthorizeStatusProperty =
            DependencyProperty.Register("AuthorizeStatus", typeof(string), typeof(AuthorizeVM));


        /// <summary>
        /// Defaults to an empty string, so no account is shown until a successful check or request
        /// fetches one.
        /// </summary>
        public static readonly DependencyProperty AuthorizeHiddenAccountProperty =
            DependencyProperty.Register("AuthorizeHiddenAccount", typeof(string), typeof(AuthorizeVM), new PropertyMetadata(""));
        /// <summary>
        /// True from the moment an animation is started until its dispatcher loop exits; the
        /// command's CanExecute reads it and StopAuthTimerAnimation polls it.
        /// </summary>
        private bool isAnimationOn = false;
        /// <summary>
        /// Stop request for the running loop; the loop clears it when it exits, and
        /// StopAuthTimerAnimation clears it again afterwards.
        /// </summary>
        private bool forceAnimationOff = false;



        public AuthorizeVM()
        {
            HelperLog.LogConsole($"AuthorizeVM init");
            // IsAuthorized is still false here, so the unauthorized caption and status are shown
            // first.
            InitTranslations();
            CmdAuthorize = GenerateAuthCommand();
            // A DependencyObject's values may only be set on its owning thread, so the handler
            // posts InitTranslations to this object's Dispatcher.
            ServiceProvider.GetInstance().GetEventEmitterService().AddHandler_OnLangChanged(OnLangChange);
            return;
            void OnLangChange(Lang s, LangChangedData langData)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    InitTranslations();
                });
            }
        }


        public AuthorizablePlatform Platform { get; set; }
        /// <summary>
        /// Optional callback, run after the command authorizes successfully and passed the current
        /// Platform.
        /// </summary>
        public Func<AuthorizablePlatform, Task> OnAuthRequestFinished { get; set; }
        public bool ShowInSettings
        {
            get
            {
                return (bool)GetValue(ShowInSettingsProperty);
            }
            set
            {
                SetValue(ShowInSettingsProperty, value);
            }
        }
        public IAsyncRelayCommand CmdAuthorize { get; }
        public bool IsAuthorized
        {
            get
            {
                return (bool)GetValue(IsAuthorizedProperty);
            }
            set
            {
                SetValue(IsAuthorizedProperty, value);
                // Rebuilding the texts here also replaces any caption an animation loop last
                // wrote.
                InitTranslations();
            }
        }
        public string AuthorizeStatusBtn
        {
            get
            {
                return (string)GetValue(AuthorizeStatusBtnProperty);
            }
            set
            {
                SetValue(AuthorizeStatusBtnProperty, value);
            }
        }
        public string AuthorizeStatus
        {
            get
            {
                return (string)GetValue(AuthorizeStatusProperty);
            }
            set
            {
                SetValue(AuthorizeStatusProperty, value);
            }
        }


        public string AuthorizeHiddenAccount
        {
            get
            {
                return (string)GetValue(AuthorizeHiddenAccountProperty);
            }
            set
            {
                SetValue(AuthorizeHiddenAccountProperty, value);
            }
        }


        public string AuthorizeStatusDescription
        {
            get
            {
                return $"{Lang.Instance.AuthorizeStatusDescription.Trans}: ";
            }
        }


        public string PlatformName
        {
            get
            {
                return Platform.Name.ToUpperInvariant();
            }
        }


        public System.Windows.Media.SolidColorBrush PlatformColorBrush { get; set; }


        /// <summary>
        /// Shows a modal stop/cancel dialog and returns true only when the left ("yes") button was
        /// chosen. Closing the dialog without a choice returns false, which keeps the
        /// authorization.
        /// </summary>
        private bool NeedStopSession()
        {
            GetResultVM vmGetResult = new(
                buttonLeft: Lang.Instance.CommonStopBtn,
                buttonRight: Lang.Instance.CommonCancelBtn,
                question: Lang.Instance.SessionQuestionOnCancelAuth,
                title: Lang.Instance.SessionTitleOnCancelAuth,

                 // assume first button is "stop session, cancel auth"
                 // and second button is something like "cancel everything, don't stop session"
                leftResult: "yes",
                rightResult: "no")
            { UseRedLeftButton = true };
            GetResultWindow errorWindow = new(vmGetResult, true);
            // ShowDialog blocks until the window closes, so the caller waits for the answer.
            errorWindow.ShowDialog();

            if (!vmGetResult.Result.HasValue)
            {
                HelperLog.LogWithConsole("auth need stop session request: ended without choice");
                return false;
            }

            // first button chosen
            bool value = vmGetResult.Result.GetResult() == "yes";
            HelperLog.LogWithConsole($"auth need stop session request: chosen answer {value}");
            return value;
        }
        /// <summary>
        /// Builds the one command behind the button: when authorized it cancels, otherwise it
        /// requests authorization and, on success, hands off to OnAuthRequestFinished.
        /// </summary>
        private AsyncRelayCommand GenerateAuthCommand()
        {
            return new AsyncRelayCommand(
                async () =>
                {
                    // cancel auth
                    if (IsAuthorized)
                    {
                        HelperLog.LogWithConsole($"CmdAuthorize cancel");
                        await CancelAuthTask();
                    }
                    // do auth
                    else
                    {
                        HelperLog.LogWithConsole($"CmdAuthorize");
                        await RequestAuthorize();
                        // RequestAuthorize sets IsAuthorized itself, so reading it again here
                        // tells whether the request succeeded.
                        if (IsAuthorized)
                        {
                            // The callback is started without awaiting it, so the command finishes
                            // at once; failures are passed to HelperLog.LogWithConsole.
                            DispatcherUtilityUI.RunAsyncDispatchedTask(async () =>
                            {
                                if (OnAuthRequestFinished is not null)
                                    await OnAuthRequestFinished(Platform);
                            }).RunTaskFireAndForgetSafe(HelperLog.LogWithConsole);
                        }
                    }
                    HelperLog.LogWithConsole($"CmdAuthorize ends");
                }, () =>
                {
                    // The button is disabled while a countdown or dot animation is running.
                    return !isAnimationOn;
                });
        }

        private async Task CancelAuthTask()
        {
            var complexVM = AppSettingsProvider.GetInstance().ComplexVM;
            var eventsVM = complexVM.EventsVM;
            IGameSession session = ServiceProvider.GetInstance().GetGameSessionService();
            if (session.IsSessionStarted)
            {
                // The user is asked only while a session is running; a refusal returns before
                // anything has changed.
                if (NeedStopSession() == false)
                {
                    HelperLog.LogWithConsole($"CancelAuthTask: user refused to stop session and cancel auth");
                    return;
                }
            }
            GameNames sessionGame = session.CurrentSessionGame;
            // Even with no current game, the code still goes on to cancel authorization below.
            if (sessionGame != GameNames.is_empty)
            {
                // stop game session
                GameSettingsVM gameVM = GameInfoProvider.GetInstance().GetGameVM(session.CurrentSessionGame);
                if (gameVM != null)
                {
                    await StopIntegration(gameVM, Platform.ID);
                }
                else
                {
                    HelperLog.LogWithConsole($"{nameof(CancelAuthTask)} unexpected error: null vm for {sessionGame}");
                }
            }
            else
            {
                HelperLog.LogWithConsole($"{nameof(CancelAuthTask)} warning: unexpected empty game session");
            }
            // The order is: stop the game integration, cancel authorization, stop the dashboard
            // timer, then send the ServiceSMM cancel notice.
            await CancelAuthorize();
            complexVM.DashboardVM.Model.StopTimer();
            ServiceSMM.SendAuthCanceled(Platform.ID);
        }

        private async Task StopIntegration(GameSettingsVM vm, string id)
        {
            // Exceptions from stopping are logged and swallowed, so CancelAuthTask still goes on
            // to cancel authorization.
            try
            {
                // The platform id picks which session to stop ("tw" or "tt"); any other id stops
                // nothing.
                if (id == "tw")
                {
                    await vm.ExternalCmd_MenuStopTwitchSession($"AuthorizeVM->{nameof(StopIntegration)} ");
                }
                else
                if (id == "tt")
                {
                    await vm.ExternalCmd_MenuStopTikTokSession($"AuthorizeVM->{nameof(StopIntegration)} ");
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(CancelAuthTask)} {vm.Name} stop session error: {ex}");
            }
        }

        /// <summary>
        /// Does nothing when Platform is null. A platform with both capability flags raises both
        /// the login event and the sub event.
        /// </summary>
        private void TriggerAuthPlatformChanged(bool isAuthCompleted)
        {
            var p = Platform;
            if (p is null)
                return;
            EventEmitterService eventEmitter = ServiceProvider.GetInstance().GetEventEmitterService();
            if (p.CanGiveAccessToUserLogin)
                eventEmitter.TriggerEvent_OnAuthChanged(p, isAuthCompleted);

            if (p.CanGiveAccessToSub)
                eventEmitter.TriggerEvent_SubPlatformAuthChanged(p, isAuthCompleted);
        }
        private async Task RequestAuthorize()
        {
            try
            {
                // The start notice is sent before the server check, so it is also sent when the
                // server turns out to be offline.
                ServiceSMM.SendAuthStarted(Platform.ID);
                bool online = await HerokuHelper.IsServerOnline();
                ErrorVM errVM = AppSettingsProvider.GetInstance().ComplexVM.ErrorVM;
                if (online)
                {
                    var settings = AppSettingsProvider.GetInstance().CommonSettings;
                    // reset GUID
                    // because previous authorization can be cancelled 
                    // but GUID remains the same
                    if (AppSettingsProvider.GetInstance().ComplexVM.ComplexAuthorizeVM.IsAuthorized == false)
                    {
                        HelperLog.LogWithConsole($"{nameof(RequestAuthorize)} {Platform.ID} triggers reset GUID");
                        settings.ResetGUID();
                    }
                    // Any earlier loop is ended and awaited first. Otherwise its exit would clear
                    // isAnimationOn and forceAnimationOff while the new countdown runs.
                    await StopAuthTimerAnimation();
                    StartAuthTimerAnimation(Platform.GetAuthWaitingTimeInMs());
                    // The countdown keeps running on the dispatcher while this await waits for the
                    // platform's answer.
                    bool authorized = await Platform.RequestAuth(settings.GUID, true);
                    if (authorized)
                    {
                        this.AuthorizeHiddenAccount = await Platform.GetUserPlatformAccDisplayedId(settings.GUID);
                    }
                    // The countdown is stopped before IsAuthorized is set. Its setter rebuilds the
                    // caption, and a still-running loop would overwrite that on its next tick.
                    await StopAuthTimerAnimation();
                    this.IsAuthorized = authorized;
                    TriggerAuthPlatformChanged(authorized);
                    if (authorized)
                    {
                        // The finish ping is not awaited; its result is discarded.
                        _ = HerokuHelper.SafePingFinishAuth(settings.GUID).FireAndForgetSafeAsync();
                        AppSettingsProvider.GetInstance().CommonSettings.SendChatSettings();
                        ServiceSMM.SendAuthCompleted(Platform.ID);
                    }
                    else
                    {
                        errVM.GenerateError(Lang.Instance.ApproveAuthorizeError.Trans);
                        ServiceSMM.SendAuthFailed(Platform.ID);
                    }
                }
                else
                {
                    // When the server is offline, only an error is shown; IsAuthorized stays
                    // unchanged and no failure notice is sent.
                    errVM.GenerateError(Lang.Instance.ServerOfflineErr.Trans);
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"CmdAuthorize {ex}");
                await StopAuthTimerAnimation();
                InitTranslations();
            }
        }

        private void StartAuthTimerAnimation(int durationInMs)
        {
            // The flag is set synchronously, before the loop is posted, so a
            // StopAuthTimerAnimation call made right after this still waits.
            isAnimationOn = true;
            this.Dispatcher.InvokeAsync(async () =>
            {
                CmdAuthorize.RaiseCanExecuteChanged();
                // Shows whole seconds left, once per second. For example, 2500 ms shows 2, then 1,
                // then 0, and exits at -500. A stop request is seen only at the next tick, up to
                // one second later.
                while (durationInMs > 0 && !forceAnimationOff)
                {
                    string secSymbol = Lang.Instance.LangSymbolSec.Trans;
                    string authBtnText = Lang.Instance.AuthorizeStatusBtn.Trans.ToUpperInvariant();
                    AuthorizeStatusBtn = $"{authBtnText} ({durationInMs / 1000} {secSymbol})";
                    await Task.Delay(1000);
                    durationInMs -= 1000;
                }
                // The last countdown caption stays until something calls InitTranslations.
                isAnimationOn = false;
                forceAnimationOff = false;
            });
        }
        /// <summary>
        /// Each cycle shows ".", ".." and "..." at 300 ms steps, then pauses 1000 ms, for 1900 ms
        /// per cycle. For 40000 ms that is 21 full cycles (39900 ms), then one more dot takes the
        /// count below zero.
        /// </summary>
        private void StartAuthFirstCheckAnimation(int durationInMs)
        {
            isAnimationOn = true;
            this.Dispatcher.InvokeAsync(async () =>
            {
                while (durationInMs > 0 && !forceAnimationOff)
                {
                    string dots = "";
                    for (int i = 0; i < 3; i++)
                    {
                        dots += ".";
                        AuthorizeStatusBtn = dots;
                        await Task.Delay(300);
                        durationInMs -= 300;
                        // These checks let a stop request or an expired duration end the loop
                        // mid-cycle, without waiting for the 1000 ms pause.
                        if (durationInMs < 0 || forceAnimationOff)
                            break;
                    }
                    if (durationInMs < 0 || forceAnimationOff)
                        break;
                    await Task.Delay(1000);
                    durationInMs -= 1000;
                }
                isAnimationOn = false;
                forceAnimationOff = false;
            });
        }
        /// <summary>
        /// Asks the running loop to stop, then polls every 200 ms until it has exited, and finally
        /// re-evaluates the command's CanExecute.
        /// </summary>
        private async Task StopAuthTimerAnimation()
        {
            if (isAnimationOn)
            {
                forceAnimationOff = true;
                while (isAnimationOn)
                {
                    await Task.Delay(200);
                }
            }
            // дополнительный flag сброс
            // после завершения работы анимации, 
            // потому что эта функция то и смысл имеет чтобы гарантировать конец анимации
            forceAnimationOff = false;
            CmdAuthorize.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The local state and events switch to unauthorized before the server call, so the UI
        /// shows the cancelled state even when the server is offline or the call throws.
        /// </summary>
        public async Task CancelAuthorize()
        {
            try
            {
                IsAuthorized = false;
                TriggerAuthPlatformChanged(false);
                ErrorVM errVM = AppSettingsProvider.GetInstance().ComplexVM.ErrorVM;
                if (await HerokuHelper.IsServerOnline())
                {
                    var settings = AppSettingsProvider.GetInstance().CommonSettings;
                    await Platform.CancelAuth(settings.GUID);
                }
                else
                {
                    errVM.GenerateError(Lang.Instance.ServerOfflineErr.Trans);
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"CmdAuthorize {ex}");
            }
        }
        /// <summary>
        /// Covers a following CheckAuth with a 40-second dot animation and disables the command;
        /// CheckAuth stops the animation.
        /// </summary>
        public async Task PrepareCheckAuthorize()
        {
            await StopAuthTimerAnimation();
            StartAuthFirstCheckAnimation(40 * 1000);
            CmdAuthorize.RaiseCanExecuteChanged();
        }
        public async Task<bool> CheckAuth()
        {
            string guid = AppSettingsProvider.GetInstance().CommonSettings.GUID;
            // An empty id string means not authorized; any other returned value counts as
            // authorized.
            bool authorized = (await Platform.GetUserPlatformId(guid)) != "";
            await StopAuthTimerAnimation();
            this.IsAuthorized = authorized;
            if (authorized)
            {
                this.AuthorizeHiddenAccount = await Platform.GetUserPlatformAccDisplayedId(guid);
            }
            TriggerAuthPlatformChanged(authorized);
            return authorized;
        }
        public void InitTranslations()
        {
            // Two fixed states: authorized shows the reset caption and the valid status, otherwise
            // the authorize caption and the invalid status.
            if (IsAuthorized)
            {
                string btnText = Lang.Instance.ResetAuthorizeStatusBtn.Trans.ToUpperInvariant();
                AuthorizeStatusBtn = $"{btnText}";
                AuthorizeStatus = $"{Lang.Instance.AuthorizeStatusValid.Trans}";
            }
            else
            {
                AuthorizeStatusBtn = Lang.Instance.AuthorizeStatusBtn.Trans.ToUpperInvariant();
                AuthorizeStatus = $"{Lang.Instance.AuthorizeStatusInvalid.Trans}";
            }
        }
    }
}
