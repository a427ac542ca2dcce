/*
 * Turns newline-separated text into a case-insensitive string dictionary. Each line holds a key
 * and a value separated by the encoder's ClientAppSepChar, and both halves are decoded by
 * EventsDataEncoder and trimmed before being stored. Malformed lines are logged and skipped. An
 * exception stops parsing and returns the entries gathered so far.
 */
using System;
using System.Collections.Generic;
using EventsIO;
using EventsIO.Interfaces;
using ModHelper.Interfaces;

namespace ModHelper
{
    /// <summary>
    /// Dictionary key-value manager for eventClient=>data
    /// </summary>
    public class HelperDictManager : IDictManager
    {
        /// <summary>
        /// Dictionary key-value manager for eventClient=>data
        /// </summary>
        /// <param name="logger">logger for tracking</param>
        public HelperDictManager(ILogger logger = null)
        {
            this.logger = logger;
            // One encoder instance serves both roles: the separator comes from its params
            // interface, and decoding from its encoder interface.
            var encoder = new EventsDataEncoder();
            this.encoder = encoder;
            encoderParams = encoder;
        }

        private readonly ILogger logger;

        private readonly IEventsDataEncoder encoder;
        private readonly IEventsDataEncoderParams encoderParams;

        public Dictionary<string, string> ParseDict(string data)
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var items = data.Split(new [] {'\n'}, StringSplitOptions.RemoveEmptyEntries);

                if (items == null)
                {
                    logger?.Log("HelperDictManager error, wrong args. Source: " + data);
                    return dict;
                }

                foreach (string item in items)
                {
                    var arr = item.Split(new [] {encoderParams.ClientAppSepChar}, StringSplitOptions.RemoveEmptyEntries); // ClientAppSepChar

                    // Empty parts are removed first, so a line that lacks either half, or that
                    // holds a third part, has a count other than two and is skipped.
                    if (arr.Length != 2)
                    {
                        logger?.Log("HelperDictManager error, invalid item: " + item);
                        continue;
                    }

                    var xkey = arr[0];
                    var xval = arr[1];

                    if (xval == null || xkey == null)
                    {
                        logger?.Log("HelperDictManager error, invalid key/val: " + xkey + "/" + xval);
                        continue;
                    }

                    var key = encoder.Decode(xkey).Trim();
                    var val = encoder.Decode(xval).Trim();

                    // Add throws on a key already present, ignoring case. The catch below then
                    // ends the whole parse, keeping only the earlier lines.
                    dict.Add(key, val);
                }
            }
            catch (Exception e)
            {
                logger?.Log($"HelperDictManager error: {e}");
            }

            return dict;
        }
    }
}
