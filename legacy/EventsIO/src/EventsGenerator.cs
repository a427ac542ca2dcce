/*
 * Builds one stored event line. Each Set method escapes its value into a pending event. Generate
 * then joins the four fields as key=value pairs separated by the pair sign and starts a fresh
 * pending event. Keys are the enum names, which match the strings the parser switches on. A field
 * that was never set is written with an empty value, such as "Cost=", which the parser skips, so
 * that field stays null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EventsIO.Interfaces;

namespace EventsIO
{
    public class EventsGenerator : IEventsGenerator
    {
        protected internal enum FieldNames
        {
            UserName,
            EventID,
            Cost,
            Lang
        }

        protected EventsData data;
        protected readonly IEventsDataEncoder encoder;
        protected readonly IEventsDataEncoderParams encoderParams;

        public EventsGenerator()
        {
            data = new EventsData();

            var enc = new EventsDataEncoder();
            this.encoder = enc;
            this.encoderParams = enc;
        }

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

        public virtual void SetUserName(string s)
        {
            data.UserName = encoder.Encode(s);
        }

        public virtual string Generate()
        {
            var args = new Dictionary<FieldNames, string>()
            {
                {FieldNames.UserName, data.UserName},
                {FieldNames.Cost, data.Cost},
                {FieldNames.EventID, data.EventID},
                {FieldNames.Lang, data.Lang}
            };

            var sb = new StringBuilder(args.Count);
            var sep = encoderParams.ClientAppSep;
            var equal = encoderParams.ClientAppEqual;

            // Only the first pair has no leading separator and every later pair is prefixed with
            // one, so the line never starts or ends with a separator.
            bool needSep = false; 
            foreach (var item in args)
            {
                if (!needSep)
                {
                    sb.Append($"{item.Key}{equal}{item.Value}");
                    needSep = true;
                }
                else
                {
                    sb.Append($"{sep}{item.Key}{equal}{item.Value}");
                }
            }

            // The pending event is reset after building, so each Generate call uses only the
            // values set since the previous call.
            data = new EventsData();
            return sb.ToString();
        }
    }
}
