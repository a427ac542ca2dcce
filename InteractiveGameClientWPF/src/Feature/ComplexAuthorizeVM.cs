/*
 * Builds one authorization view model per platform and keeps the platforms shown in settings in
 * AuthorizeVMList. It combines their states into IsAuthorized and IsOnlyTikTokAuthorized. The
 * constructor hooks CheckOther to OnAuthRequestFinished on three of the view models, so when an
 * auth request finishes on one of them, the other listed platforms are re-checked. Auth-changed
 * events from the shared emitter are passed to this object's dispatcher. There the combined flags
 * are recomputed, sent out again as an any-auth-changed event, and used to start or stop the
 * subscription check. A cancel event from any platform cancels authorization on every listed
 * platform.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.EventSource;
using InteractiveGameClientWPF.Utility;
using InteractiveGameClientWPF.Extension;

namespace InteractiveGameClientWPF.Feature
{
    public class ComplexAuthorizeVM : DependencyObject
    {
        /// <summary>
        /// Holds only the platforms shown in settings, in this order: DonationAlertsAuthorizeVM
        /// when enabled, then Twitch, then Gmail. SteamAuthorizeVM is never added, so the loops
        /// over the list never touch it.
        /// </summary>
        public List<AuthorizeVM> AuthorizeVMList { get; private set; }
        
        public AuthorizeVM SteamAuthorizeVM { get; private set; }

        public AuthorizeVM TwitchAuthorizeVM { get; private set; }
        
        public AuthorizeVM DonationAlertsAuthorizeVM { get; private set; }
        
        public AuthorizeVM GmailAuthorizeVM { get; private set; }
        
        public ComplexAuthorizeVM()
        {
            // The Steam view model has no OnAuthRequestFinished and no brush, so finishing its
            // auth never triggers CheckOther.
            SteamAuthorizeVM = new AuthorizeVM
            {
                Platform = ServiceProvider.GetInstance().GetSteamAuthService(),
                ShowInSettings = false
            };

            TwitchAuthorizeVM = new AuthorizeVM
            {
                Platform = new TwitchService(),
                ShowInSettings = true,
                PlatformColorBrush = Tools.CreateBrush("#7D3DCE"),
                OnAuthRequestFinished = CheckOther
            };
            
            // Both the debug override and the content setting must allow it. The same flag decides
            // list membership below. A hidden instance still exists and is still read by
            // IsAuthorized, but it is never prepared, checked or cancelled through the list.
            bool showDonationAlertsAuthorize =
                !DebugSettingsFactory.GetSettings().HideDonationAlertsAuthorize && AppContentSettings.ShowDonationAlertsAuthorize;
            DonationAlertsAuthorizeVM = new AuthorizeVM
            {
                Platform = new DonationAlertsService(),
                ShowInSettings = showDonationAlertsAuthorize,
                PlatformColorBrush = Tools.CreateBrush("#F57A07"),
                OnAuthRequestFinished = CheckOther
            };
            
            GmailAuthorizeVM = new AuthorizeVM
            {
                Platform = ServiceProvider.GetInstance().GetGmailService(),
                ShowInSettings = true,
                PlatformColorBrush = Tools.CreateBrush("#4088f5"),
                OnAuthRequestFinished = CheckOther
            };
            
            AuthorizeVMList = new List<AuthorizeVM>();
            if (showDonationAlertsAuthorize)
            {
                AuthorizeVMList.Add(DonationAlertsAuthorizeVM);
            }
            AuthorizeVMList.Add(TwitchAuthorizeVM);
            AuthorizeVMList.Add(GmailAuthorizeVM);

            var emitter = ServiceProvider.GetInstance().GetEventEmitterService();
            emitter.AddHandler_OnAuthChanged((s, isAuthCompleted) =>
            {
                // InvokeAsync queues the recomputation on this object's dispatcher, so the flags
                // are written and the subscription calls are made on the dispatcher's thread,
                // whatever thread raised the event.
                Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        // Steam's state is not part of this result. The isAuthCompleted argument
                        // is ignored, and every platform is re-read instead.
                        IsAuthorized = TwitchAuthorizeVM.IsAuthorized || DonationAlertsAuthorizeVM.IsAuthorized  || GmailAuthorizeVM.IsAuthorized;
                        
                        // True when every settings-visible platform except Gmail is unauthorized.
                        // For example, Twitch false, DonationAlerts false and Gmail true gives
                        // IsOnlyTikTokAuthorized true, but a single Twitch login makes it false.
                        bool onlyTikTokManuallyAuthorized = AuthorizeVMList
                            .Where(p => p != GmailAuthorizeVM && p.ShowInSettings)
                            .All(p => !p.IsAuthorized);
                        IsOnlyTikTokAuthorized = onlyTikTokManuallyAuthorized && GmailAuthorizeVM.IsAuthorized;
                        
                        // The rebroadcast carries the combined flag, not the value of the single
                        // platform that arrived.
                        emitter.TriggerEvent_OnAnyAuthChanged(s, IsAuthorized);

                        // If any platform is authorized, the subscription check starts with
                        // argument 1. If none is, the subscription status is forced to none.
                        if (IsAuthorized)
                        {
                            ServiceProvider.GetInstance().GetSubscriptionService()
                                .StartCheckingSubStatusTask(1);
                        }
                        else
                        {
                            ServiceProvider.GetInstance().GetSubscriptionService().ForceNoSubStatus();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // The error is logged, not rethrown. Any flags assigned before the failure
                        // keep their new values.
                        HelperLog.LogWithConsole($"{nameof(ComplexAuthorizeVM)}->AuthEvent error: {ex}");
                    }
                });
            });
            
            emitter.AddHandler_OnPlatformCanceledAuth((s, platform) =>
            {
                // Cancellation runs off the emitter's thread, platform by platform in list order.
                // The list is not filtered by the platform that raised the event, so that platform
                // is cancelled too.
                _ = Task.Run(async () =>
                {
                    foreach (AuthorizeVM vm in AuthorizeVMList)
                    {
                        string infoLine = $"OnPlatformCanceledAuth {vm.PlatformName}, event from {platform} ";
                        await vm.CancelAuthorize().FireAndForgetSafeAsync(HelperLog.LogWithConsole, infoLine);
                    }
                });
            });
        }
        
        public bool IsAuthorized { get; private set; }

        public bool IsOnlyTikTokAuthorized { get; private set; }
        
        /// <summary>
        /// Reads only GmailAuthorizeVM.
        /// </summary>
        public bool IsAnyTikTokPlatformAuthorized => GmailAuthorizeVM.IsAuthorized;
        
        /// <summary>
        /// Every prepare call finishes, one after another, before any check starts. The checks then
        /// run together, and each platform's failure is logged on its own so it cannot stop the
        /// others.
        /// </summary>
        public async Task CheckAuth()
        {
            foreach (AuthorizeVM vm in AuthorizeVMList)
            {
                try
                {
                    await vm.PrepareCheckAuthorize();
                }
                catch (System.Exception ex)
                {
                    HelperLog.LogWithConsole($"{vm.PlatformName}->{nameof(CheckAuth)} prepare stage error: {ex}");
                }
            }
            
            var tasks = new List<Task>();
            foreach (AuthorizeVM vm in AuthorizeVMList)
            {
                // StartNew with an async lambda returns Task<Task>, so it is unwrapped to let
                // WhenAll wait until each check completes.
                // FromCurrentSynchronizationContext requires a caller with a synchronization
                // context, such as the UI thread.
                tasks.Add(Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        await vm.CheckAuth();
                    }
                    catch (System.Exception ex)
                    {
                        HelperLog.LogWithConsole($"{vm.PlatformName}->{nameof(CheckAuth)} auth stage error: {ex}");
                    }
                }, System.Threading.CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap());
            }
            
            await Task.WhenAll(tasks);
            
            // IsAuthorized is updated through a dispatched handler and may still hold the value
            // from before these checks, so the platforms are read directly here.
            if (TwitchAuthorizeVM.IsAuthorized || DonationAlertsAuthorizeVM.IsAuthorized || GmailAuthorizeVM.IsAuthorized)
            {
                // Chat settings are sent once, after all the checks, and only when at least one of
                // the three platforms is authorized.
                AppSettingsProvider.GetInstance().CommonSettings.SendChatSettings();
            }
        }

        /// <summary>
        /// Receives the platform whose auth request just finished. Like CheckAuth, it prepares
        /// every other listed platform before checking any of them, but here both passes run one
        /// platform at a time.
        /// </summary>
        public async Task CheckOther(AuthorizablePlatform authPlatform)
        {
            IEnumerable<AuthorizeVM> CreateIgnoreEnumerable()
            {
                return AuthorizeVMList.Where(t => t.Platform != authPlatform);
            }

            // Snapshots the lazy Where into an array, so both passes go over the same set. If
            // authPlatform is not in the list, as with the Steam platform, every listed platform
            // is re-checked.
            AuthorizeVM[] authList = CreateIgnoreEnumerable().ToArray();
            foreach (AuthorizeVM vm in authList)
            {
                try
                {
                    await vm.PrepareCheckAuthorize();
                }
                catch (System.Exception ex)
                {
                    HelperLog.LogWithConsole($"{vm.PlatformName}->{nameof(CheckOther)} prepare stage error: {ex}");
                }
            }

            foreach (AuthorizeVM vm in authList)
            {
                try
                {
                    await vm.CheckAuth();
                }
                catch (System.Exception ex)
                {
                    HelperLog.LogWithConsole($"{vm.PlatformName}->{nameof(CheckOther)} auth stage error: {ex}");
                }
            }
        }
    }
}
