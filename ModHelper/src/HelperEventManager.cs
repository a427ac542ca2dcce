/*
 * Builds a case-insensitive table of event objects keyed by Id. It either scans every loaded
 * assembly for concrete classes assignable to CustomEvent and creates one instance of each, or
 * keeps those events from another manager that are of type CustomEvent. Each constructor logs and
 * swallows exceptions, so a failure keeps whatever entries were added before it. GetEvent looks
 * entries up by trimmed id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ModHelper.Interfaces;

namespace ModHelper
{
	public class HelperEventManager<CustomEvent> : IEventManager<CustomEvent> where CustomEvent : class,IEvent
	{
		private readonly Dictionary<string, CustomEvent> eventsDict;
		private readonly IDebugLogger logger;

		public HelperEventManager(IDebugLogger logger) {
			
			this.logger = logger;
			eventsDict = new Dictionary<string, CustomEvent>(StringComparer.OrdinalIgnoreCase);

			try
			{
				var targetType = typeof(CustomEvent);
				// Assemblies whose GetTypes throws add no types. The query is lazy, so Count() and
				// the loop below each run the full scan.
				var eventTypes = AppDomain.CurrentDomain.GetAssemblies()
					.SelectMany(s => {
						try { 
							return s.GetTypes(); 
						} 
						catch(Exception) { 
							return new Type[] { }; } }
					)
					.Where(p => p.IsClass && !p.IsAbstract && !p.IsInterface && targetType.IsAssignableFrom(p));

				logger?.LogInfo($"HelperEventManager: found {eventTypes.Count()} events");

				foreach (var t in eventTypes)
				{
					// A type without a public parameterless constructor throws here, which ends
					// the loop through the outer catch.
					var o = Activator.CreateInstance(t) as CustomEvent;
					if (o != null)
					{
						// Ids are compared ignoring case, so a duplicate throws here and stops the
						// remaining registrations.
						eventsDict.Add(o.Id, o);
						logger?.LogDebugInfo($"init event '{o.Id}' complete");
					}
					else
						logger?.LogWarning($"init event '{o.Id}' failed");
				}
			}
			catch (Exception e)
			{
				logger?.LogError($"HelperEventManager error: {e}");
			}
		}

		// вторая версия через динамический пулл
		public HelperEventManager(IDebugLogger logger, IEventManager<IEvent> manager) {

			this.logger = logger;
			eventsDict = new Dictionary<string, CustomEvent>(StringComparer.OrdinalIgnoreCase);

			string typeName = typeof(CustomEvent).Name;

			try
			{
				foreach (var i in manager.GetEventsCollection())
				{
					var item = i as CustomEvent;
					if (item != null)
					{
						eventsDict.Add(item.Id, item);
						logger?.LogDebugInfo($"init event '{item.Id}' as '{typeName}' complete");
					}
				}
			}
			catch (Exception e)
			{
				logger?.LogError($"HelperEventManager: {e}");
			}
		}


		public IEnumerable<CustomEvent> GetEventsCollection()
		{
			return eventsDict == null
				? new List<CustomEvent>()
				: eventsDict.Values;
		}

		public CustomEvent GetEvent(string eventID, bool isLogError = false)
		{
			try
			{
				// A null id, a missing key or a stored null all end in the catch, which returns
				// null and logs only when isLogError is set.
				eventID = eventID.Trim();
				return eventsDict[eventID] ?? throw new NullReferenceException();
			}
			catch (Exception e)
			{
				if (isLogError)
					logger?.LogError($"HelperCommandManager key {eventID}: {e}");
				return default;
			}
		}
	}
}
