/*
 * Builds one event line from field values. Each setter escapes its value and stores it in a
 * pending EventsData. Generate writes the five fields as key=value pairs joined by '&', using the
 * enum member names as keys, and then discards the pending data. For example, after
 * SetUsername("a&b") and SetCost("5") the output contains "UserName=a%encode_amp%b" and "Cost=5".
 */
using EventsIO.Interfaces;
using System;
using System.Collections.Generic;
using System.Text;

namespace EventsIO
{
    public class EventsGenerator : IEventsGenerator
    {
        protected EventsData data;
        protected readonly IEventsDataEncoder encoder;
        protected readonly IEventsDataEncoderParams encoderParams;

        /// <summary>
        /// Member names are written as keys exactly as spelled, and the parser lowercases keys
        /// before matching, so renaming a member changes the wire format.
        /// </summary>
        protected internal enum FieldNames
        {
            UserName,
            EventID,
            Cost,
            Lang,
            ExtraInfo
        }
        
        public EventsGenerator()
        {
            data = new EventsData();
            encoder = new EventsDataEncoder();
            encoderParams = (IEventsDataEncoderParams)encoder;
        }

        /// <summary>
        /// Setters store text that is already escaped, so Generate adds no further encoding.
        /// </summary>
        public virtual void SetCost(string s)
        {
            data.Cost = encoder.Encode(s);
        }

        public virtual void SetEventID(string s)
        {
            data.EventID = encoder.Encode(s);
        }

        public virtual void SetLang(string s)
        {
            data.Lang = encoder.Encode(s);
        }

        public virtual void SetUsername(string s)
        {
            data.Username = encoder.Encode(s);
        }

        public virtual void SetExtraInfo(string s)
        {
            data.ExtraInfo = encoder.Encode(s);
        }

        public virtual string Generate()
        {
            var args = new Dictionary<FieldNames, string>()
            {
                { FieldNames.UserName, data.Username },
                { FieldNames.Cost, data.Cost },
                { FieldNames.EventID, data.EventID },
                { FieldNames.Lang, data.Lang },
                { FieldNames.ExtraInfo, data.ExtraInfo },
            };

            var sb = new StringBuilder(args.Count);
            var separator = encoderParams.ClientAppSep;
            var eq = encoderParams.ClientAppEqual;
            bool isFirst = true;

            foreach (var arg in args)
            {
                if (isFirst)
                {
                    // An unset field prints as "Lang=" with nothing after it; the parser skips
                    // such pairs, so the field reads back as null.
                    sb.Append($"{arg.Key}{eq}{arg.Value}");
                    isFirst = false;
                }
                else
                {
                    sb.Append($"{separator}{arg.Key}{eq}{arg.Value}");
                }
            }

            // Resets the pending event so that fields set for one line do not carry into the next
            // Generate call.
            data = new EventsData();

            return sb.ToString();
        }
    }
}
