/*
 * Processes events on demand rather than per frame. The caller passes lines, or a path whose lines
 * are read and cleared by default, and all lines are parsed and handed to the callback in one
 * pass. An exception from the callback is logged for that event, and the rest still run. An
 * exception raised while parsing is logged once and stops the remaining events.
 */
using EventsIO.Interfaces;
using System;
using System.Linq;

namespace EventsIO
{
    public class EventsReaderOnKey : EventsReader, IEventsReaderOnKey
    {
        protected readonly Action<IEventsData> processEvent;
        protected readonly IEventsDataParser parser;

        public EventsReaderOnKey(Action<IEventsData> processEvent, IEventsDataParser parser, Action<string> log = null) : base(log)
        {
            this.processEvent = processEvent;
            this.parser = parser;
        }


        protected virtual void ProcessOnKey(string[] events)
        {
            if (events == null || events.Length == 0)
                return;

            // The query is lazy, so each line is parsed as the loop reaches it. A null parser
            // yields a null event for every line.
            var eventsData = events.Select(item => parser?.ParseEvent(item));
            foreach (var data in eventsData)
            {
                try
                {
                    ReaderLog($"StartProcessOnKey {data}");
                    processEvent?.Invoke(data);
                }
                catch (Exception e)
                {
                    ReaderLog($"StartProcessOnKey error: {e}");
                }
            }
        }

        public virtual void ProcessAllOnKey(string[] events)
        {
            try
            {
                ProcessOnKey(events);
            }
            catch (Exception e)
            {
                ReaderLog($"ProcessAllOnKey error: {e}");
            }
        }

        public virtual void ReadAndProcessAllOnKey(string path, bool isClearFile = true)
        {
            var events = ReadAll(path, isClearFile);
            ProcessAllOnKey(events);
        }
    }
}
