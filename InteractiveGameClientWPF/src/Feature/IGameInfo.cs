/*
 * Per-game contract that gathers what callers need about one game: its event sender and events
 * generator, common settings, alert parameters, name enum and GameID, the selected preset and
 * mode, and per-event commands and notify text looked up by event id.
 */
using System.Collections.Generic;
using System.Windows;
using StreamerConfigUtility.Interfaces;
using EventsIO.Interfaces;
using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
	public interface IGameInfo
	{
		IEventSender GetEventSender();
		Settings GetCommonGameSettings();

		AlertParametersModel AlertParametersModel { get; }

		IEventsGenerator GetEventsGenerator();
		GameNames NameEnum { get; }
		string GameID { get; }

		IGameConfig GetSelectedPreset();
		/// <summary>
		/// isIgnoredEvent defaults to null, so callers may omit it; each result pairs a string with
		/// an int for the given category, and useDisabledEvents is passed on every call.
		/// </summary>
		KeyValuePair<string, int>[] GetBitsEventItems(string eventCategory, bool useDisabledEvents, System.Func<KeyValuePair<string, int>, bool> isIgnoredEvent = null);
		bool UseConstructEvents();
		bool SupportsModes();
		string GetSelectedModeId();

		string[] GetEventCommands(string eventId);
		string GetEventNotifyText(string eventId);
	}
}
