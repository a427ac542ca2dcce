/*
 * Turns one line such as "username=bob&cost=5" into an EventsData. The line is split on the shared
 * '&' delimiter and each piece on '=', and both halves are decoded before the key picks a field.
 * Malformed pieces are skipped, unknown keys are ignored and absent fields stay null; a null line
 * throws at the first Split.
 */
using System;
using EventsIO.Interfaces;

namespace EventsIO
{
    public class EventsDataParser : IEventsDataParser
    {
        protected readonly Action<string> log;
        protected readonly IEventsDataEncoder encoder;
        protected readonly IEventsDataEncoderParams encoderParams;
        /// <summary>
        /// Off by default, so malformed pieces are dropped without a log line unless a caller sets
        /// this.
        /// </summary>
        public bool isLogSkipEmpty;
        public bool isLogInfoError = true;

        public EventsDataParser(Action<string> log = null)
        {
            this.log = log;
            encoder = new EventsDataEncoder();
            // The cast succeeds because EventsDataEncoder implements both interfaces, so splitting
            // uses the delimiters that the decoder's escaping protects.
            encoderParams = (IEventsDataEncoderParams)encoder;
        }

        protected virtual void ParserLog(string s)
        {
            log?.Invoke(s);
        }

        public virtual IEventsData ParseEvent(string data)
        {
            var evt = new EventsData();
            // Empty entries are removed, so "a=1&&b=2" or a trailing '&' still yields just the two
            // real pairs.
            var numDataArgs = data.Split(new[] { encoderParams.ClientAppSepChar }, StringSplitOptions.RemoveEmptyEntries);

            if (numDataArgs == null)
            {
                if (isLogInfoError)
                {
                    ParserLog("get event info error. Wrong args.");
                }
                return evt;
            }

            foreach (var str in numDataArgs)
            {
                var arguments = str.Split(new[] { encoderParams.ClientAppEqualChar }, StringSplitOptions.RemoveEmptyEntries);
                // Empty parts are removed here too, so "cost=" gives one part and "a=b=c" gives
                // three; both are skipped and that field stays null.
                if (arguments.Length != 2)
                {
                    if (isLogSkipEmpty)
                    {
                        ParserLog("skip empty item: " + str);
                    }
                    continue;
                }

                // key
                var key = encoder.Decode(arguments[0]);
                // val
                var val = encoder.Decode(arguments[1]);

                // Keys match without regard to case, so the generator's "UserName" hits
                // "username". A key that appears twice keeps its last value.
                switch (key.ToLowerInvariant())
                {
                    case "username":
                        evt.Username = val;
                        break;

                    case "eventid":
                        evt.EventID = val;
                        break;

                    case "cost":
                        evt.Cost = val;
                        break;

                    case "lang":
                        evt.Lang = val;
                        break;

                    case "extrainfo":
                        evt.ExtraInfo = val;
                        break;
                }
            }

            return evt;
        }
    }
}
