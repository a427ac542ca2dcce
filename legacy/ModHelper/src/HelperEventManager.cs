/*
 * Keeps a case-insensitive registry of event objects keyed by their Id, filled once at
 * construction and read through GetEvent and GetEventsCollection. One constructor scans every
 * assembly loaded in the current AppDomain and creates an instance of each concrete class
 * assignable to CustomEvent. The other constructor copies those items of another manager that are
 * CustomEvent. Errors inside each method are caught and logged when a logger is given, instead of
 * reaching the caller.
 */
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ModHelper
{
    /// <summary> Менеджер зарегистрированных для использований событий (встроенных и своих) </summary>
    /// <typeparam name="CustomEvent">Собственные события, производные от базовых IEvent</typeparam>
    public class HelperEventManager<CustomEvent> : IEventManager<CustomEvent> where CustomEvent : class, IEvent
    {
        /// <summary>
        /// Lookup by Id ignores case, so "Boom" and "boom" count as the same key.
        /// </summary>
        private readonly Dictionary<string, CustomEvent> eventsDict;

        private readonly ILogger logger;

        public HelperEventManager(ILogger logger)
        {
            this.logger = logger;
            eventsDict = new Dictionary<string, CustomEvent>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var DelegatesType = typeof(CustomEvent);

                // The query is lazy, so Count() and the foreach below each run the assembly scan
                // again.
                var types = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(s =>
                    {
                        // An assembly whose types can't be loaded contributes nothing instead of
                        // ending the scan.
                        try { return s.GetTypes(); } catch (Exception) { return new Type[0]; }
                    })
                    .Where(p => p.IsClass && !p.IsAbstract && !p.IsInterface && DelegatesType.IsAssignableFrom(p));

                if (logger != null) logger.Log(string.Format("HelperEventManager: found {0} events", types.Count()));

                foreach (var type in types)
                {
                    // This needs a public parameterless constructor; if a type lacks one, the
                    // throw lands in the outer catch and the types after it are not registered.
                    var instance = Activator.CreateInstance(type) as CustomEvent;
                    // Add throws on an Id already present (case ignored), which likewise ends
                    // registration of the remaining types.
                    if (instance != null) { eventsDict.Add(instance.Id, instance); if (logger != null) logger.Log("init event '" + instance.Id + "' complete"); }
                    else if (logger != null) logger.Log("init event '" + instance.Id + "' failed");
                }
            }
            catch (Exception ex) { if (logger != null) logger.Log(string.Format("HelperEventManager error: {0}", ex)); }
        }

        /// <summary>
        /// Копирует события из другого менеджера событий
        /// </summary>
        /// <param name="logger">Экземпляр объекта логгера. Может быть null</param>
        /// <param name="manager">Экземпляр объекта менеджера событий</param>
        public HelperEventManager(ILogger logger, IEventManager<IEvent> manager)
        {
            this.logger = logger;
            eventsDict = new Dictionary<string, CustomEvent>(StringComparer.OrdinalIgnoreCase);
            var SearchedType = typeof(CustomEvent).Name;
            try
            {
                foreach (var item in manager.GetEventsCollection())
                {
                    // Items of other runtime types are skipped without logging.
                    var instance = (item as CustomEvent);
                    if (instance != null) { eventsDict.Add(instance.Id, instance); if (logger != null) logger.Log("init event '" + instance.Id + "' as '" + SearchedType + "' complete"); }
                }
            }
            catch (Exception ex) { if (logger != null) logger.Log(string.Format("HelperEventManager error: {0}", ex)); }
        }

        /// <summary>
        /// Возвращает список всех событий
        /// </summary>
        public IEnumerable<CustomEvent> GetEventsCollection() { return eventsDict != null ? eventsDict.Values : new List<CustomEvent>(); }

        /// <summary>
        /// Возвращает ивент по ключу
        /// </summary>
        /// <param name="eventID">Имя ивента</param>
        public CustomEvent GetEvent(string eventID, bool isLogError = false)
        {
            try
            {
                eventID = eventID.Trim();
                // A missing key throws KeyNotFoundException, and a null eventID already throws at
                // Trim above; both end in the catch.
                var value = eventsDict[eventID];
                if (value == null) throw new NullReferenceException();
                return value;
            }
            catch (Exception ex)
            {
                if (isLogError) logger?.Log(string.Format("HelperCommandManager key {0}, error: {1}", eventID, ex));
                // Returns null for any failure, since CustomEvent is a class.
                return default(CustomEvent);
            }
        }
    }
}
