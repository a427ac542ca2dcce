/*
 * Backs a game's preview menu. It exposes localized button and description texts and visibility
 * flags that are computed on every read from shared singletons. Auth state comes from
 * AppSettingsProvider, session state from the game session service and the integration event
 * source, and command progress from the game view model in GameInfoProvider. Because nothing is
 * cached, the view refreshes only when PropertyChanged is raised. The constructor does this for
 * all properties on auth changes, and OnMenuSelected subscribes once more to any-auth changes,
 * raising three names on the UI dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Feature.Popup.Notify;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using System.ComponentModel;
using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
	public class PreviewMenuVM: INotifyPropertyChanged
    {
		/// <summary>
		/// The game name picks text variants, decides TikTok support and restricts session checks
		/// to sessions of this game.
		/// </summary>
		protected GameNames gameName;
		/// <summary>
		/// Ensures that OnMenuSelected subscribes its handler only once per instance.
		/// </summary>
		private bool isSelected;

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
		
		/// <summary>
		/// A null property name tells WPF bindings that every property may have changed, so all
		/// bound values are read again.
		/// </summary>
		protected void RaiseNotifyAllPropertiesChanged()
		{
			 PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
		}

		public void ForceOnPropertyChanged(string name = null)
		{
			OnPropertyChanged(name);
		}

		public PreviewMenuVM(GameNames gameName)
		{
			this.gameName = gameName;
			// This handler raises the all-properties notification on whatever thread fires the
			// event. Unlike the OnMenuSelected handler, it does not go through the dispatcher.
			ServiceProvider.GetInstance().GetEventEmitterService().AddHandler_OnAuthChanged((s, _) =>
			{
				RaiseNotifyAllPropertiesChanged();
			});
		}

		public string PreviewBtnInstall { get { return Lang.Instance.PreviewBtnInstall.Trans; } }
		public string PreviewInstallingDescription { get { return Lang.Instance.PreviewInstallingDescription.Trans; } }
		public string PreviewInstallingBottomDescription => Lang.Instance.PreviewInstallingBottomDescription.Trans;

		public string PreviewBtnGuide { get { return Lang.Instance.PreviewBtnGuide.Trans; } }
		public string PreviewGuideDescription { get { return Lang.Instance.PreviewGuideDescription.Trans; } }
		public string PreviewGuideBottomDescription => Lang.Instance.PreviewGuideBottomDescription.Trans;

		public string PreviewChangeCostBtn { get { return Lang.Instance.PreviewChangeCostBtn.Trans; } }
		public string PreviewChangeCostDescription
		{ 
			get
			{
				// The ugc game gets its own cost description, and every other game shares the
				// common text.
				if (gameName == GameNames.ugc)
				{
					return Lang.Instance.ChaosCraftPreviewChangeCostDescription.Trans;
				}
				return Lang.Instance.PreviewChangeCostDescription.Trans;
			}
		}
		
		public string PreviewEventsConfigBtn { get { return Lang.Instance.PreviewEventsConfigBtn.Trans; } }
		public string PreviewEventsConfigDescription { get { return Lang.Instance.PreviewEventsConfigDescription.Trans; } }
		
		public string PreviewSetAlertsBtn { get { return Lang.Instance.PreviewSetAlertsBtn.Trans; } }
		public string PreviewSetAlertsDescription { get { return Lang.Instance.PreviewSetAlertsDescription.Trans; } }
		
		
		public string PreviewTestBtn { get { return Lang.Instance.PreviewTestBtn.Trans; } }
		public string PreviewTestDescription { get { return Lang.Instance.PreviewTestDescription.Trans; } }
		
		public string PreviewPlayBtn { get { return Lang.Instance.PreviewPlayBtn.Trans; } }
		public string PreviewPlayDescription { get { return Lang.Instance.PreviewPlayDescription.Trans; } }
		
		public string PreviewOpenSteamModBtn { get { return Lang.Instance.PreviewOpenSteamModBtn.Trans; } }
		public string PreviewOpenSteamModDescription { get { return Lang.Instance.PreviewOpenSteamModDescription.Trans; } }
		
		/// <summary>
		/// Picks one of four texts from two flags: whether the stop button is shown and whether
		/// DonationAlerts is authorized. For example, stop shown with DonationAlerts authorized
		/// gives the generic stop-session text, not the Twitch one.
		/// </summary>
		public string PreviewTwitchSessionBtn 
		{
			get
			{
				if (ShowStopTwitchSessionButton)
				{
					if (DonAuthActive)
					{
						return Lang.Instance.PreviewStopSessionBtn.Trans;
					}
					else
					{
						return Lang.Instance.PreviewStopTwitchSessionBtn.Trans;
					}
				}
				else
				{
					if (DonAuthActive)
					{
						return Lang.Instance.PreviewStartSessionBtn.Trans;
					}
					else
					{
						return Lang.Instance.PreviewStartTwitchSessionBtn.Trans;
					}
				}
			}
		}
		public string PreviewTikTokSessionBtn
		{
			get
			{
				if (ShowStopTikTokSessionButton)
				{
						return Lang.Instance.PreviewStopTikTokSessionBtn.Trans;
				}
				else
				{
					return Lang.Instance.PreviewStartTikTokSessionBtn.Trans;
				}
			}
		}

		public string TikTokSessionDescription
		{
			get
			{
				// Integration mode 1 selects the browser disclaimer, and any other value selects
				// the web server disclaimer.
				if (UseBrowserMode())
				{
					return Lang.Instance.TikTokWebBrowserDisclaimer.Trans;
				}
				else
				{
					return Lang.Instance.TikTokWebServerDisclaimer.Trans;
				}
			}
		}

		public string PreviewTwitchSessionDescription
		{
			get
			{
				if (ShowStopTwitchSessionButton)
				{
					if (DonAuthActive)
					{
						return Lang.Instance.PreviewStopMixSessionDescription.Trans;
					}
					else
					{
						return Lang.Instance.PreviewStopTwitchSessionDescription.Trans;
					}
				}
				else
				{
					if (DonAuthActive)
					{
						return Lang.Instance.PreviewStartMixSessionDescription.Trans;
					}
					else
					{
						return Lang.Instance.PreviewStartTwitchSessionDescription.Trans;
					}
				}
			}
		}

		public string PreviewTikTokSessionDescription
		{
			get
			{
				if (ShowStopTikTokSessionButton)
				{
					return Lang.Instance.PreviewStopTikTokSessionDescription.Trans;
				}
				else
				{
					return Lang.Instance.PreviewStartTikTokSessionDescription.Trans;
				}
			}
		}

		public bool ShowTwitchSessionBlock
		{
			// The Twitch block also appears when only DonationAlerts is authorized, which is why
			// the texts above switch to their mixed-session variants.
			get { return IsTwitchAuthCompleted || DonAuthActive; }
		}

		public bool ShowTikTokSessionBlock
		{
			// Requires TikTok auth and game support. The description block below checks auth only,
			// so for dota2 the description can show without the session block.
			get { return IsAnyTypeTikTokAuthCompleted && GameSupportsTikTok(); }
		}
		
		public bool ShowTikTokDescriptionBlock
		{
			get { return IsAnyTypeTikTokAuthCompleted; }
		}
		

		/// <summary>
		/// dota2 is the only game reported as lacking TikTok support.
		/// </summary>
		private bool GameSupportsTikTok()
		{
			if (gameName == GameNames.dota2)
			{
				return false;
			}
			return true;
		}

		private bool UseBrowserMode()
		{
			return AppSettingsProvider.GetInstance().CommonSettings.SettingsModel.SettingsData.TikTokIntegrationMode == 1;
		}

		private bool DonAuthActive
		{
			get
			{
				return AppSettingsProvider.GetInstance().ComplexVM.ComplexAuthorizeVM.DonationAlertsAuthorizeVM.IsAuthorized;
			}
		}

		/// <summary>
		/// All three conditions must hold: a session is started, it belongs to this game, and
		/// Twitch is connected.
		/// </summary>
		private bool IsTwitchSessionStarted
		{
			get
			{
				var sessionService = ServiceProvider.GetInstance().GetGameSessionService();
				return sessionService.CurrentSessionState == SessionState.started
					&& sessionService.CurrentSessionGame == gameName && ServiceProvider.GetInstance().GetIntegrationEventSource().IsTwitchConnected;
			}
		}
		
		private bool IsTikTokSessionStarted
		{
			get
			{
				var sessionService = ServiceProvider.GetInstance().GetGameSessionService();
				return sessionService.CurrentSessionState == SessionState.started
				       && sessionService.CurrentSessionGame == gameName && ServiceProvider.GetInstance().GetIntegrationEventSource().IsTikTokConnected;
			}
		}


		/// <summary>
		/// The &amp;&amp; binds before the ||. The start button shows when no Twitch session runs
		/// here and the stop command has finished, or while a start command is still pending. For
		/// example, a pending start keeps the start button visible.
		/// </summary>
		public bool ShowStartTwitchSessionButton
		{
			get
			{
				var gameInfo = GameInfoProvider.GetInstance().GetGameVM(gameName);
				return !IsTwitchSessionStarted && gameInfo.IsStopTwitchSessionCommandFinished() ||
					   !gameInfo.IsStartTwitchSessionCommandFinished();
			}
		}
		
		public bool ShowStartTikTokSessionButton
		{
			get
			{
				var gameInfo = GameInfoProvider.GetInstance().GetGameVM(gameName);
				return !IsTikTokSessionStarted && gameInfo.IsStopTikTokSessionCommandFinished() ||
				       !gameInfo.IsStartTikTokSessionCommandFinished();
			}
		}
		
		/// <summary>
		/// This mirrors the start rule. The stop button shows during a started session once the
		/// start command has finished, or while a stop command is still pending.
		/// </summary>
		public bool ShowStopTwitchSessionButton
		{
			get
			{
				var gameInfo = GameInfoProvider.GetInstance().GetGameVM(gameName);
				return IsTwitchSessionStarted && gameInfo.IsStartTwitchSessionCommandFinished() ||
					   !gameInfo.IsStopTwitchSessionCommandFinished();
			}
		}
		
		public bool ShowStopTikTokSessionButton
		{
			get
			{
				var gameInfo = GameInfoProvider.GetInstance().GetGameVM(gameName);
				return IsTikTokSessionStarted && gameInfo.IsStartTikTokSessionCommandFinished() ||
				       !gameInfo.IsStopTikTokSessionCommandFinished();
			}
		}
		

		/// <summary>
		/// Each null-conditional step falls back to false, so a missing view model anywhere in the
		/// chain reads as not authorized.
		/// </summary>
		public bool IsAuthCompleted => (AppSettingsProvider.GetInstance().ComplexVM?.ComplexAuthorizeVM?.IsAuthorized ?? false);
		public bool IsSteamAuthCompleted => (AppSettingsProvider.GetInstance().ComplexVM?.ComplexAuthorizeVM?.SteamAuthorizeVM?.IsAuthorized ?? false);
		public bool IsTwitchAuthCompleted => (AppSettingsProvider.GetInstance().ComplexVM?.ComplexAuthorizeVM?.TwitchAuthorizeVM?.IsAuthorized ?? false);
		/// <summary>
		/// TikTok auth of any type is read from the Gmail authorization view model.
		/// </summary>
		public bool IsAnyTypeTikTokAuthCompleted => (AppSettingsProvider.GetInstance().ComplexVM?.ComplexAuthorizeVM?.GmailAuthorizeVM?.IsAuthorized ?? false);

		public string PreviewNeedAuthText { get { return Lang.Instance.PreviewNeedAuthText.Trans; } }
		public string PreviewNeedTwitchAuthText { get { return Lang.Instance.PreviewNeedTwitchAuthText.Trans; } }
		public string PreviewNeedTikTokAuthText { get { return Lang.Instance.PreviewNeedTikTokAuthText.Trans; } }
		public string PreviewBtnCopy { get { return Lang.Instance.CopyButtonText.Trans; } }

		public string PreviewTikTokObsUrlDescription => Lang.Instance.PreviewTikTokObsUrlDescription.Trans;
		public string PreviewTikTokObsUrlBottomDescription => Lang.Instance.PreviewTikTokObsUrlBottomDescription.Trans;

		/// <summary>
		/// Each read builds a new command. The confirmation popup appears only when copying the
		/// overlay URL to the clipboard succeeds.
		/// </summary>
		public virtual RelayCommand CmdMenuCopyObsURL => new RelayCommand((o) =>
		{
			var obsUrl = ServiceProvider.GetInstance().GetLocalServer().GetTikTokOverlayURL();
			HelperLog.LogWithConsole("CmdMenuCopyObsURL " + obsUrl);
			if (Tools.CopyToClipboard(obsUrl))
			{
				NotifyWindow.CreateAndShow_CopyToClipboardPopup(Lang.Instance.CopyObsUrlPopupText.Trans, 5000);
			}
		});

		/// <summary>
		/// Only the first call subscribes. The handler moves to the UI thread with InvokeAsync and
		/// raises just these three names, so other properties are not refreshed by this event.
		/// </summary>
		public virtual void OnMenuSelected()
		{
			if (isSelected) return;
			isSelected = true;
			
			ServiceProvider.GetInstance().GetEventEmitterService().AddHandler_OnAnyAuthChanged((s, isAuthCompleted) =>
			{
				Application.Current.Dispatcher.InvokeAsync(() =>
				{
					OnPropertyChanged("IsAuthCompleted");
					OnPropertyChanged("IsTwitchAuthCompleted");
					OnPropertyChanged("IsAnyTypeTikTokAuthCompleted");
				});
			});
		}
	}
}
