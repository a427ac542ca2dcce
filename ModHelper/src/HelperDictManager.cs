/*
 * Parses line-based text into a case-insensitive string dictionary. Each non-empty line must split
 * on the encoder's ClientAppSepChar into exactly two non-empty parts. Both parts are decoded by
 * the EventsDataEncoder and trimmed before being stored as key and value.
 */
using System;
using System.Collections.Generic;
using ModHelper.Interfaces;

namespace ModHelper
{
    public class HelperDictManager : IDictManager
    {
        private readonly ILogger logger;

        private readonly EventsIO.Interfaces.IEventsDataEncoder encoder;
        private readonly EventsIO.Interfaces.IEventsDataEncoderParams encoderParams;

        public HelperDictManager(ILogger logger = null)
        {
            this.logger = logger;
            var encoder = new EventsIO.EventsDataEncoder();
            this.encoder = encoder;
            // The same encoder instance serves both as the decoder and as the source of the
            // separator character.
            this.encoderParams = encoder;
        }

        public Dictionary<string, string> ParseDict(string data)
        {
            var helperDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                // Splitting on '\n' with RemoveEmptyEntries skips blank lines. A null data
                // argument throws here, and the catch returns an empty dictionary.
                string[] items = data.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                if (items == null)
                {
                    logger?.LogError($"HelperDictManager error, wrong args. Source: {data}");
                    return helperDict;
                }

                foreach (var item in items)
                {
                    var subItems = item.Split(new[] { encoderParams.ClientAppSepChar }, StringSplitOptions.RemoveEmptyEntries);

                    // Lines that do not split into exactly two parts are skipped with a warning.
                    // That covers lines with no separator and lines with two separators between
                    // three values. Empty parts are dropped before counting.
                    if (subItems.Length != 2)
                    {
                        logger?.LogWarning($"HelperDictManager, invalid item: {item}");
                        continue;
                    }

                    string key = subItems[0];
                    string value = subItems[1];
                    if (value == null || key == null)
                    {
                        logger?.LogWarning($"HelperDictManager, invalid key/val: {key}/{value}");
                        continue;
                    }

                    string keyTrimmed = encoder.Decode(key).Trim();
                    string valueTrimmed = encoder.Decode(value).Trim();
                    // Add throws on a key already present, ignoring case. The catch then stops
                    // parsing, and only the entries added before that line are returned.
                    helperDict.Add(keyTrimmed, valueTrimmed);
                }
            }
            catch (Exception e)
            {
                logger?.LogError($"HelperDictManager error: {e}");
            }
            return helperDict;
        }
    }
}
