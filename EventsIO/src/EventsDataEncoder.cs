/*
 * Replaces the two delimiters of the event line format with placeholder tokens, and Decode swaps
 * the tokens back. '&' separates pairs and '=' separates key from value. The same class hands
 * these delimiters to the parser and generator through IEventsDataEncoderParams, so escaping and
 * splitting share one definition.
 */
using System.Collections.Generic;
using EventsIO.Interfaces;

namespace EventsIO
{
    public class EventsDataEncoder : IEventsDataEncoder, IEventsDataEncoderParams
    {
        internal static readonly string clientAppSep = "&";
        internal static readonly char clientAppSepChar = '&';
        internal static readonly string clientAppEqual = "=";
        internal static readonly char clientAppEqualChar = '=';

        protected static readonly Dictionary<string, string> symbolCodes = 
            new Dictionary<string, string> { { clientAppSep, "%encode_amp%" }, { clientAppEqual, "%encode_equal%" } };

        /// <summary>
        /// These are explicit implementations, so the delimiters are reachable only after casting
        /// to IEventsDataEncoderParams, as the parser and generator do.
        /// </summary>
        string IEventsDataEncoderParams.ClientAppSep { get { return clientAppSep; } }
        char IEventsDataEncoderParams.ClientAppSepChar { get { return clientAppSepChar; } }
        string IEventsDataEncoderParams.ClientAppEqual { get { return clientAppEqual; } }
        char IEventsDataEncoderParams.ClientAppEqualChar { get { return clientAppEqualChar; } }

        public virtual string Encode(string s)
        {
            foreach (var key in symbolCodes)
            {
                // Null input stays null; for example "a=b&c" becomes
                // "a%encode_equal%b%encode_amp%c".
                s = s?.Replace(key.Key ,key.Value);
            }

            return s;
        }

        public virtual string Decode(string s)
        {
            foreach (var key in symbolCodes)
            {
                s = s?.Replace(key.Value, key.Key);
            }

            return s;
        }
    }
}
