/*
 * Looks events up by id and lists the events it holds.
 */
using System.Collections.Generic;

namespace ModHelper.Interfaces
{
	public interface IEventManager<CustomEvent>
	{
		CustomEvent GetEvent(string eventID, bool isLogError = false);

		IEnumerable<CustomEvent> GetEventsCollection();
	}
}
