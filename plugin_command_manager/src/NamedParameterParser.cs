/*
 * Splits a string of the form key=value;key=value into key/value pairs. A single cursor, index,
 * only moves forward through data across all calls, so each parser works once. ParseParameters
 * returns only the pairs that ParseNextParameter has not already consumed.
 */
using System.Collections.Generic;
using System.Text;

namespace plugin_command_manager
{
    public class NamedParameterParser
    {
        const char KEY_VAL_SEPARATOR = '=';
        const char PAIR_SEPARATOR = ';';
        readonly string data;

        int index;

        //arg example: varName=value;varName2=value

        public NamedParameterParser(string data)
        {
            this.data = data;
        }

        public bool ParseNextParameter(out KeyValuePair<string, string> pair)
        {
            if (data is null)
            {
                pair = default;
                return false;
            }

            string key = ParseNextWord(KEY_VAL_SEPARATOR);
            if (key is null)
            {
                pair = default;
                return false;
            }

            // The value ends only at ';', so "a=x=y" yields value "x=y". A trailing key with no
            // '=', such as "b" in "a=1;b", uses up the rest of the string and leaves no value, so
            // it is dropped and parsing ends.
            string val = ParseNextWord(PAIR_SEPARATOR);
            if (val is null)
            {
                pair = default;
                return false;
            }

            // Only the key is trimmed: " a = 1" gives key "a" and value " 1".
            pair = new KeyValuePair<string, string>(key.Trim(), val);
            return true;
        }

        public IEnumerable<KeyValuePair<string, string>> ParseParameters()
        {
            var res = new List<KeyValuePair<string, string>>();
            while(ParseNextParameter(out var pair))
            {
                res.Add(pair);
            }

            return res;
        }

        /// <summary>
        /// Returns the text up to stopChar, excluding it, and moves past it, or returns the rest of
        /// data if stopChar is absent. It returns null only when the cursor is already at the end,
        /// as after a trailing ';'.
        /// </summary>
        private string ParseNextWord(char stopChar)
        {
            int dataLength = data.Length;
            if (index >= dataLength)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            while(index < dataLength)
            {
                char c = data[index++];
                if(c == stopChar)
                {
                    return sb.ToString();
                }

                sb.Append(c);
            }

            return sb.ToString();
        }
    }
}
