/*
 * Escapes and restores the two characters that delimit an event line, the pair separator and the
 * key/value sign, by swapping each for a fixed placeholder token so that field text cannot break
 * the line structure. One instance serves as both the escaper and the source of the delimiter
 * strings and chars for the generator and the parser.
 */
using System;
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


        string IEventsDataEncoderParams.ClientAppSep => clientAppSep;
        char IEventsDataEncoderParams.ClientAppSepChar => clientAppSepChar;

        string IEventsDataEncoderParams.ClientAppEqual => clientAppEqual;
        char IEventsDataEncoderParams.ClientAppEqualChar => clientAppEqualChar;

        protected static readonly Dictionary<string, string> symbolCodes = new Dictionary<string, string>()
        {
            {clientAppSep, "%encode_amp%"},                 // '&'
            {clientAppEqual, "%encode_equal%"},             // '='
        };


        /// <summary>
        /// A null input stays null through the null-conditional Replace. For example, "a=b&amp;c"
        /// becomes "a%encode_equal%b%encode_amp%c".
        /// </summary>
        public virtual string Encode(string s)
        {
            foreach (var symbolCodesItem in symbolCodes)
                s = s?.Replace(symbolCodesItem.Key, symbolCodesItem.Value);

            return s;
        }

        public virtual string Decode(string s)
        {
            foreach (var symbolCodesItem in symbolCodes)
                s = s?.Replace(symbolCodesItem.Value, symbolCodesItem.Key);

            return s;
        }
    }
}
