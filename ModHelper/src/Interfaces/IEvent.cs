/*
 * Events with an Id that execute, optionally with event data.
 */
using EventsIO.Interfaces;

namespace ModHelper.Interfaces
{
	public interface IEvent
	{
		string Id { get; }

		bool Execute();
	}

	public interface IEventWithData : IEvent
	{
		bool Execute(IEventsData data);
	}
}
