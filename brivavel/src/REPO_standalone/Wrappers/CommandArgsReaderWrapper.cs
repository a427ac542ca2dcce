/*
 * Reads command arguments in order: one enumerator is created from the list and shared by all Read
 * calls, so each call takes the next argument, with parsing and defaults left to
 * CommandArgsReader.
 */
using ModHelper;
using System.Collections.Generic;

namespace REPO_standalone.Wrappers
{
    public class CommandArgsReaderWrapper
    {
        private readonly IEnumerator<string> args;
        private readonly CommandArgsReader reader;

        public CommandArgsReaderWrapper(IEnumerable<string> args)
        {
            this.args = args?.GetEnumerator();
            this.reader = new CommandArgsReader(Utils.logger);
        }

        public int ReadInt(int defaultValue = 0)
        {
            return reader.ReadInt(args, defaultValue);
        }

        public float ReadFloat(float defaultValue = 0f)
        {
            return reader.ReadFloat(args, defaultValue);
        }

        public string ReadString(string defaultValue = "")
        {
            return reader.ReadString(args, defaultValue);
        }

        public string ReadSpacedString(string defaultValue = "")
        {
            return ParseItemPath(reader.ReadString(args, defaultValue));
        }

        /// <summary>
        /// Turns underscores into spaces, so "a_b" becomes "a b"; null stays null. ReadSpacedString
        /// applies this to the default value as well.
        /// </summary>
        public static string ParseItemPath(string path)
        {
            return path?.Replace("_", " ");
        }

        public bool ReadBool(bool defaultValue = false)
        {
            return reader.ReadBool(args, defaultValue);
        }
    }
}
