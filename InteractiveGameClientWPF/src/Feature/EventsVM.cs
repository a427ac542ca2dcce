/*
 * Keeps the visible event history and feeds dashboard totals from incoming events. The model is
 * built with AddNextEventsBlock as its callback; each call pulls the next block of events from it.
 * It then inserts them newest-first on the dispatcher thread, trimming the list to a fixed size.
 * Commands let the user repeat an event through the model or open a Twitch clip looked up by
 * transaction id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using HelperIO;
using static HelperIO.HelperLog;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Service;
using static InteractiveGameClientWPF.Service.AppSettingsProvider;
using InteractiveGameClientWPF.HelperUI;

namespace InteractiveGameClientWPF.Feature
{
	public class EventsVM : DependencyObject
	{
		public EventsModel Model => model;
		public ObservableCollection<IndexedEventData> Events { get; } = new ObservableCollection<IndexedEventData>();

		private const int MAX_COUNT = 1000;
		private const int BLOCK_SIZE = 1;

		private readonly EventsModel model;

		private readonly Action<string> errUI;

		public EventsVM(Action<string> errUI)
		{
			LogConsole("EventsViewModel");
			this.errUI = errUI;

			model = new EventsModel(errUI, AddNextEventsBlock);
		}

		public EventData LatestEventData => model.LatestEventData;

		private async Task AddNextEventsBlock()
		{
			List<IndexedEventData> events = await model.GetNextEventsBlock(BLOCK_SIZE);
			if (events == null)
			{
				return;
			}

			// The scroll position is read before inserting, so the list is re-pinned to the top
			// only if the user was already there.
			await Dispatcher.InvokeAsync(() =>
			{
				SelectingPageVM spVM = GetInstance()?.ComplexVM?.SelectingPageVM;
				bool isShowEvents = spVM != null && spVM.IsHistoryScrollAtTop();

				foreach (var nextEventData in events)
				{
					// A failing event is logged and reported, and the rest of the block is still
					// processed.
					try
					{
						ProcessAddingNextEvent(nextEventData);
					}
					catch (Exception exc)
					{
						LogWithConsole($"EventsVM->AddNextEventsBlock error: {exc}");
						errUI?.Invoke(exc.ToString());
					}
				}
				if (isShowEvents)
				{
					spVM.ScrollHistoryListBoxToTop();
				}
			}, DispatcherPriority.Normal);
		}

		private void ProcessAddingNextEvent(IndexedEventData data)
		{
			ProcessCustomGameEvent(data.EventData);
			Events.Insert(0, data);
			// With the cap of 1000, the 1001st insertion removes index 1000, the oldest entry at
			// the end.
			if (Events.Count > MAX_COUNT)
			{
				Events.RemoveAt(MAX_COUNT);
			}
			LogConsole($"EventsVM->ProcessAddingNextEvent {data.EventData}");

			//repeat events are not counted
			if (data.EventData.IsRepeatEvent || data.EventData.IsTestEvent) return;

			DashboardModel dashBoardModel = GetInstance().ComplexVM.DashboardVM.Model;
			// Channel-point events are never added to totals; other events add 1 to the event
			// count and their cost to either TikTok coins or bits.
			if (data.EventData.EventCurrency != nameof(Currency.channel_points))
			{
				dashBoardModel.AddEventsAmount(1);
				if (data.EventData.IsTikTokCoinsEvent)
				{
					dashBoardModel.AddTikTokCoinsAmount(data.EventData.Cost);
				}
				else
				{
					dashBoardModel.AddBitsAmount(data.EventData.Cost);
				}
			}
		}

		private void ProcessCustomGameEvent(EventData data)
		{
			if (data.GameName == nameof(GameNames.is_empty))
			{
				data.HideRepeatButton = true;
			}
			if (data.PlatformEmitter == nameof(PlatformType.tt))
			{
				//TikTok clips are not supported
				data.HideClipButton = true;
			}
		}

		public ITriggerEvent GetTrigger()
		{
			LogConsole("EventsVM GetTrigger");
			return model;
		}

		public AsyncRelayCommand<EventData> CmdRepeatEvent
		{
			get
			{
				return new AsyncRelayCommand<EventData>(async data =>
				{
					LogWithConsole("CmdRepeatEvent");
					LogConsole(data?.ToString());

					// A copy is flagged, so the list entry stays unchanged; the flag makes
					// ProcessAddingNextEvent skip dashboard totals.
					EventData copy = data.ShallowCopy();
					copy.IsRepeatEvent = true;
					await model.RepeatEvent(copy);
				});
			}
		}

		public IAsyncRelayCommand<EventData> CmdOpenEventClip
		{
			get
			{
				return new AsyncRelayCommand<EventData>(async data =>
				{
					LogWithConsole("CmdOpenEventClip");
					LogConsole(data?.ToString());

					string URL = await HerokuHelper.SafeGetTransactionURL(GetInstance().CommonSettings.GUID, data.TransactionId);
					if (String.IsNullOrWhiteSpace(URL))
					{
						GetInstance().ComplexVM.ErrorVM.GenerateError(Lang.Instance.GetVideoUrlError.Trans);
					}
					else
					{
						HelperUI.Tools.SafeOpenUrl(URL, true);
					}
				}, 
				data => data != null && data.PlatformEmitter == nameof(PlatformType.tw));
			}
		}
	}
}
