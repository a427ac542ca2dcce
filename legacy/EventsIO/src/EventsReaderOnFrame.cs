/*
 * Drives event handling from a per-frame update that passes elapsed seconds as dt. While idle, it
 * reads and clears the file every checkPeriod seconds, wraps the lines in a lazy parsing
 * enumerator and hands each event to the callback. The first batch is paced: one event after
 * initDelay, then one every delay seconds. Once that batch runs out, isFirstRun turns off, and
 * each later batch is delivered whole in a single update. A null enumerator means idle, and
 * nulling it ends a batch.
 */
using EventsIO.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EventsIO
{
    public class EventsReaderOnFrame : EventsReader, IEventsReaderOnFrame
    {
        protected readonly float delay;
        protected float delayCounter = 0.0f;

        protected float initDelay;
        protected float initCounter = 0.0f;

        protected readonly float checkPeriod;
        protected float periodCounter = 0.0f;

        protected readonly Action<IEventsData> processEvent;
        protected readonly IEventsDataParser parser;
        /// <summary>
        /// Parsing happens lazily inside MoveNext, so each line is parsed on the update that
        /// delivers it.
        /// </summary>
        protected IEnumerator<IEventsData> eventsData;

        protected readonly string path;

        /// <summary>
        /// Delivers every remaining event in one call. An exception from the callback is logged,
        /// and the loop goes on to the next event.
        /// </summary>
        protected virtual void StartProcessOnFrame()
        {
            while (eventsData.MoveNext())
            {
                try
                {
                    ReaderLog($"StartProcessOnFrame {eventsData.Current}");
                    processEvent?.Invoke(eventsData.Current);
                }
                catch (Exception e)
                {
                    ReaderLog($"StartProcessOnFrame error: {e}");
                }
            }
            
            eventsData = null;
        }

        protected bool isFirstRun = true;

        /// <summary>
        /// Delivers at most one event per call. The call that finds the enumerator exhausted ends
        /// the batch and turns paced mode off permanently.
        /// </summary>
        protected virtual void StartProcessWithDelayOnFrame()
        {
            if (eventsData.MoveNext())
            {
                try
                {
                    ReaderLog($"StartProcessWithDelayOnFrame {eventsData.Current}");
                    processEvent?.Invoke(eventsData.Current);
                }
                catch (Exception e)
                {
                    ReaderLog($"StartProcessWithDelayOnFrame error: {e}");
                }
            }
            else
            {
                isFirstRun = false;                
                eventsData = null;

                ReaderLog("StartProcessWithDelayOnFrame end");
            }
        }

        public EventsReaderOnFrame(string path, Action<IEventsData> processEvent, IEventsDataParser parser, Action<string> log = null,
            float checkPeriod = 2.0f, float delay = 1.0f, float initDelay = 0.5f) : base(log)
        {
            this.processEvent = processEvent;
            this.parser = parser;
            
            this.delay = delay;
            this.initDelay = initDelay;

            this.path = path;
            this.checkPeriod = checkPeriod;
        }

        public virtual void SetEventsToProcess(string[] events)
        {
            try
            {
                if (events == null || events.Length == 0)
                {
                    eventsData = null;
                    return;
                }

                ReaderLog($"SetEventsToProcess read {events.Length} events");

                // Select is deferred, so no line is parsed here. A null parser yields a null event
                // for every line.
                eventsData = events.Select(item => parser?.ParseEvent(item))
                    ?.GetEnumerator();
            }
            catch (Exception e)
            {
                ReaderLog($"SetEventsToProcess error: {e}");
            }
        }

        public virtual bool IsProcessEnd()
        {
            return eventsData == null;
        }

        public virtual void ProcessAllWithDelayOnFrame(float dt)
        {
            if (IsProcessEnd())
                return;

            try
            {
                // With initDelay 0.5, delay 1.0 and dt 0.25, the first event goes out on the
                // second call, then one on every fourth call.
                if (isFirstRun)
                {
                    if (initDelay != 0.0f)
                    {   // initial delay
                        initCounter += dt;
                        if (initCounter >= initDelay)
                        {
                            initCounter = 0.0f;
                            // Zeroing initDelay makes the initial wait happen only once. It is not
                            // restored for later batches.
                            initDelay = 0.0f;

                            StartProcessWithDelayOnFrame();
                        }
                    }
                    else
                    {   // run with delay lag
                        delayCounter += dt;
                        if (delayCounter >= delay)
                        {
                            delayCounter = 0.0f;

                            StartProcessWithDelayOnFrame();
                        }
                    }
                }
                else
                {   // process all
                    StartProcessOnFrame();
                }
            }
            catch (Exception e)
            {
                ReaderLog($"ProcessAllWithDelay error: {e}");
            }
        }

        public virtual void ReadAndProcessAllWithDelayOnFrame(float dt)
        {
            // New reads happen only while idle, so an unfinished batch is never replaced. For
            // example, with checkPeriod 2 and dt 0.5, the file is read on the fourth idle call.
            if (IsProcessEnd())
            {
                periodCounter += dt;
                if (periodCounter >= checkPeriod)
                {
                    periodCounter = 0.0f;

                    var events = ReadAll(path, true);
                    SetEventsToProcess(events);
                }
            }

            // This runs on the same update as a fresh read, so delivery or its timers can start
            // immediately; it returns at once when nothing was loaded.
            ProcessAllWithDelayOnFrame(dt);
        }
    }
}
