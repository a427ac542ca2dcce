using System;
using System.Collections.Generic;
using System.Globalization;
using ModHelper.Interfaces;

namespace ModHelper
{
    /// <summary>
    /// Utilty command arguments reader.
    /// </summary>
    public class CommandArgsReader
    {
        public CommandArgsReader(ILogger logger)
        {
            this.logger = logger;
        }

        private readonly ILogger logger;
        
        /// <summary>
        /// Parse next console input argument. Skip if was used.
        /// </summary>
        /// <param name="args">Command arguments iterator</param>
        /// <param name="defaultValue">Return if parse was failed</param>
        public int ReadInt(IEnumerator<string> args, int defaultValue = default(int))
        {
            if (args == null || args.MoveNext() == false)
            {
                return defaultValue;
            }

            try
            {
                // int.Parse uses the current culture, unlike ReadFloat, which uses the invariant
                // culture.
                return int.Parse(args.Current);
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(CommandArgsReader)}: {e}");
                return defaultValue;
            }
        }

        /// <summary>
        /// Parse next console input argument. Skip if was used.
        /// </summary>
        /// <param name="args">Command arguments iterator</param>
        /// <param name="defaultValue">Return if parse was failed</param>
        public float ReadFloat(IEnumerator<string> args, float defaultValue = default(float))
        {
            if (args == null || args.MoveNext() == false)
            {
                return defaultValue;
            }
            
            try
            {
                return float.Parse(args.Current, CultureInfo.InvariantCulture.NumberFormat);
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(CommandArgsReader)}: {e}");
                return defaultValue;
            }
        }

        /// <summary>
        /// Parse next console input argument. Skip if was used.
        /// </summary>
        /// <param name="args">Command arguments iterator</param>
        /// <param name="defaultValue">Return if parse was failed</param>
        public string ReadString(IEnumerator<string> args, string defaultValue = "")
        {
            if (args == null || args.MoveNext() == false)
            {
                return defaultValue;
            }
            
            return args.Current;
        }

        /// <summary>
        /// Parse next console input argument. Skip if was used.
        /// </summary>
        /// <param name="args">Command arguments iterator</param>
        /// <param name="defaultValue">Return if parse was failed</param>
        public bool ReadBool(IEnumerator<string> args, bool defaultValue = default(bool))
        {
            if (args == null || args.MoveNext() == false)
            {
                return defaultValue;
            }
            
            try
            {
                // Lower-casing lets inputs like "TRUE" parse; only "true" or "false" are accepted,
                // not 1 or 0.
                return bool.Parse(args.Current.ToLower());
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(CommandArgsReader)}: {e}");
                return defaultValue;
            }
        }
    }
}
