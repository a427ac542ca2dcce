/*
 * Reads newline-separated event lines from a file and passes each parsed event to a callback.
 * EventsReader opens the file exclusively, splits it into lines and by default truncates it, so
 * each line is consumed once; ReadAll turns failures into a null result. EventsReaderOnKey parses
 * and dispatches a whole batch in one call. EventsReaderOnFrame is driven by repeated calls that
 * supply elapsed time: while idle it polls the file every checkPeriod, and once a batch is loaded
 * it dispatches the events either all in one call or one per delay interval, after a one-time
 * initial wait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EventsIO.Interfaces;

namespace EventsIO
{
    public class EventsReaderOnKey : EventsReader, IEventsReaderOnKey
    {
        protected readonly Action<IEventsData> processEvent;
        protected readonly IEventsDataParser parser;

        public EventsReaderOnKey(Action<IEventsData> processEvent, IEventsDataParser parser,
            Action<string> log = null, Action<string> logError = null) : base(log, logError)
        {
            this.processEvent = processEvent;
            this.parser = parser;
        }

        protected virtual void ProcessOnKey(string[] events)
        {
            if (events == null || events.Length == 0) return;

            // The query is lazy, so each line is parsed only when the loop reaches it. A parser
            // exception is therefore thrown outside the per-event try, ends the batch and lands in
            // ProcessAllOnKey's catch. With no parser, every item is null and the callback
            // receives null.
            var eventsData = from item in events select parser?.ParseEvent(item);

            foreach (var anEvent in eventsData)
            {
                try
                {
                    ReaderLog($"StartProcessOnKey {anEvent}");
                    // A failing callback is logged, and the loop carries on with the next event.
                    processEvent?.Invoke(anEvent);
                }
                catch (Exception e)
                {
                    ReaderLogError($"StartProcessOnKey error: {e}");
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
                ReaderLogError($"ProcessAllOnKey error: {e}");
            }
        }

        public virtual void ReadAndProcessAllOnKey(string path, bool isClearFile = true)
        {
            // With the default isClearFile the file is emptied after reading, so the same lines
            // are not processed twice; a null result from ReadAll is ignored by ProcessOnKey.
            ProcessAllOnKey(ReadAll(path, isClearFile));
        }
    }

    public class EventsReaderOnFrame : EventsReader, IEventsReaderOnFrame
    {
        /// <summary>
        /// Spacing between dispatched events in paced mode, in the same units as dt.
        /// </summary>
        protected readonly float delay; // одна секунда в секунду
        protected float delayCounter;

        /// <summary>
        /// Not readonly: it is set to zero after the first wait, so the initial wait happens once
        /// per reader instance.
        /// </summary>
        protected float initDelay; // стартовая задержка в секунду
        protected float initCounter;

        protected readonly float checkPeriod; // период проверки изменения файла, в секунду
        protected float periodCounter;

        protected readonly Action<IEventsData> processEvent;
        protected readonly IEventsDataParser parser;
        /// <summary>
        /// The pending batch. Null means idle, which is what IsProcessEnd reports and what allows
        /// ReadAndProcessAllWithDelayOnFrame to poll the file again.
        /// </summary>
        protected IEnumerator<IEventsData> eventsData;
        protected readonly string path;

        private bool isDelayEveryProcessing;

        /// <summary>
        /// Drains every remaining event in one call, then marks the reader idle. A parse exception
        /// raised inside MoveNext is not caught here and reaches the catch in
        /// ProcessAllWithDelayOnFrame.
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
                    ReaderLogError($"StartProcessOnFrame error: {e}");
                }
            }

            eventsData = null;
        }

        /// <summary>
        /// Dispatches at most one event per call. The call that finds the batch exhausted clears
        /// isFirstRun and goes idle, so it fires one full wait after the last event.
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
                    ReaderLogError($"StartProcessWithDelayOnFrame error: {e}");
                }
            }
            else
            {
                isFirstRun = false;
                eventsData = null;
                ReaderLog("StartProcessWithDelayOnFrame end");
            }
        }

        public bool IsDelayEveryProcessing
        {
            get { return isDelayEveryProcessing; }
            set { isDelayEveryProcessing = value; }
        }

        /// <summary>
        /// Stays true until the first paced batch finishes, so the first batch is always paced even
        /// when IsDelayEveryProcessing is false.
        /// </summary>
        protected bool isFirstRun = true;

        public EventsReaderOnFrame(string path, Action<IEventsData> processEvent, IEventsDataParser parser,
            Action<string> log = null, Action<string> errorLog = null, float checkPeriod = 2, float delay = 1, float initDelay = 0.5f)
            : base(log, errorLog)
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

                // Parsing is deferred to each MoveNext, so a line is parsed only just before it is
                // dispatched.
                eventsData = (from item in events select parser?.ParseEvent(item))?.GetEnumerator();
            }
            catch (Exception e)
            {
                ReaderLogError($"SetEventsToProcess error: {e}");
            }
        }

        public virtual bool IsProcessEnd()
        {
            return eventsData == null;
        }

        public virtual void ProcessAllWithDelayOnFrame(float dt)
        {
            if (IsProcessEnd()) return;

            try
            {
                // Paced mode. With initDelay 0.5 and delay 1, a three-event first batch fires at
                // 0.5, 1.5 and 2.5 seconds of accumulated dt and ends at 3.5. The counters are set
                // to zero on firing, so any dt past the threshold is dropped.
                if (isDelayEveryProcessing || isFirstRun)
                {
                    if (initDelay != 0)
                    {
                        initCounter += dt;
                        if (initCounter >= initDelay)
                        {
                            initCounter = 0;
                            initDelay = 0;
                            StartProcessWithDelayOnFrame();
                        }
                    }
                    else
                    {
                        delayCounter += dt;
                        if (delayCounter >= delay)
                        {
                            delayCounter = 0;
                            StartProcessWithDelayOnFrame();
                        }
                    }
                }
                else
                {
                    // Unpaced mode drains the whole batch in this call.
                    StartProcessOnFrame();
                }

            }
            catch (Exception e)
            {
                ReaderLogError($"ProcessAllWithDelay error: {e}");
            }
        }

        public virtual void ReadAndProcessAllWithDelayOnFrame(float dt)
        {
            // Polls only while idle, so the file is not read again until the current batch is
            // fully dispatched. With checkPeriod 2 and dt 0.5, the file is read on every fourth
            // idle call.
            if (IsProcessEnd())
            {
                periodCounter += dt;
                if (periodCounter >= checkPeriod)
                {
                    periodCounter = 0;

                    // get events
                    var events = ReadAll(path);

                    SetEventsToProcess(events);
                }
            }

            // Runs even right after a read, so a fresh batch starts accumulating its wait in this
            // same call.
            ProcessAllWithDelayOnFrame(dt);
        }
    }


    public class EventsReader : IEventsReader
    {
        protected readonly Action<string> log;
        protected readonly Action<string> logError;

        public EventsReader(Action<string> log = null, Action<string> logError = null)
        {
            this.log = log;
            this.logError = logError;
        }

        protected virtual void ReaderLog(string s)
        {
            log?.Invoke(s);
        }

        protected virtual void ReaderLogError(string s)
        {
            logError?.Invoke(s);
        }

        public virtual string[] ReadAllUnsafe(string path, bool isClearFile = true)
        {
            // FileShare.None keeps the file exclusive from read through truncation, so nothing can
            // be appended in between and lost. If the open fails because another handle holds the
            // file, ReadAll logs the exception and returns null. OpenOrCreate creates an empty
            // file when the file is missing but its directory exists.
            using (var fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                using (var reader = new StreamReader(fs, Encoding.UTF8))
                {
                    // Splitting on both characters with empty entries removed handles CRLF and LF
                    // alike; for example "a\r\nb\n\n" gives "a" and "b".
                    var separator = new[] { '\r', '\n' };
                    var events =
                        reader.ReadToEnd().Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    if (isClearFile  && events != null && events.Length >= 1)
                    {
                        // Truncation happens only when a line was read, so a file holding only
                        // line breaks is left as it is.
                        fs.SetLength(0);
                    }

                    return events;
                }
            }
        }

        /// <summary>
        /// A missing file or directory returns null without a log; any other failure is logged and
        /// also returns null, which both readers treat as nothing to process.
        /// </summary>
        public virtual string[] ReadAll(string path, bool isClearFile = true)
        {
            try
            {
                return ReadAllUnsafe(path, isClearFile);
            }
            catch (FileNotFoundException)
            {

            }
            catch (DirectoryNotFoundException)
            {

            }
            catch (Exception e)
            {
                ReaderLogError($"read event error: {e}");
            }
            return null;
        }
    }
}
