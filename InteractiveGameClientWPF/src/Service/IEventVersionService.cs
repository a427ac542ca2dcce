/*
 * Filters an IGameConfig to the enabled events for a game and version string, and checks a single
 * event id for the same pair.
 */
using StreamerConfigUtility.Interfaces;

namespace InteractiveGameClientWPF.Service
{
    public interface IEventVersionService
    {
		IGameConfig GetEnabledEvents(string game, string version, IGameConfig gameConfig);
        bool IsEnabledEvent(string game, string version, string eventId);
    }
}
