/*
 * Turns one stored line back into an event object. It splits the line on the pair separator and
 * each piece on the key/value sign, decodes both halves, and copies the value into the property
 * whose name matches the key. Malformed pieces are logged through the optional callback and
 * skipped, and unknown keys are ignored, so absent fields stay null.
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


        public EventsDataParser(Action<string> log = null)
        {
            this.log = log;

            var enc = new EventsDataEncoder();
            this.encoder = enc;
            this.encoderParams = enc;
        }

        protected virtual void ParserLog(string s)
        {
            log?.Invoke(s);
        }

        public virtual IEventsData ParseEvent(string data)
        {
            var result = new EventsData();
            // RemoveEmptyEntries drops doubled separators, so "UserName=a&&Cost=5" yields two
            // tokens; a null data throws here.
            var tokens = data.Split(new char[] { encoderParams.ClientAppSepChar }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens == null)
            {
                ParserLog("get event info error. Wrong args.");
                return result;
            }

            foreach (var token in tokens)
            {
                var splitKeyValue = token.Split(new char[] { encoderParams.ClientAppEqualChar }, StringSplitOptions.RemoveEmptyEntries);
                // A piece like "Cost=" gives one part and "a=b=c" gives three, because empty
                // entries are removed, so both are logged and skipped.
                if (splitKeyValue.Length != 2)
                {
                    ParserLog("error, invalid item: " + token);
                    continue;
                }

                // Decoding runs only after splitting, so escaped delimiters inside values come
                // back as literal characters and do not act as structure.
                var key = encoder.Decode(splitKeyValue[0]);
                var val = encoder.Decode(splitKeyValue[1]);

                switch (key)
                {
                    case "UserName":
                        result.UserName = val;
                        break;
                    case "EventID":
                        result.EventID = val;
                        break;
                    case "Cost":
                        result.Cost = val;
                        break;
                    case "Lang":
                        result.Lang = val;
                        break;
                    default:
                        continue;
                }
            }

            return result;
        }
    }
}
