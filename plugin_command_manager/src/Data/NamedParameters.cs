/*
 * Holds named parameters parsed from one text, and returns them as bool, int, float or string,
 * falling back to a caller default. The constructor fills a dictionary from NamedParameterParser
 * and catches any parse exception, logging it through logWarning. Each getter looks up the name
 * through GetStoredParameter, which logs when the name is empty or missing. Conversion goes
 * through the shared CommandArgsConverter.
 */
using System;
using System.Collections.Generic;

namespace plugin_command_manager.Data
{
    public class NamedParameters
    {
        /// <summary>
        /// Later duplicates of a name overwrite earlier ones, since values are stored with the
        /// indexer.
        /// </summary>
        private readonly Dictionary<string, string> pairValues;
        private readonly CommandArgsConverter converter;
        private readonly Action<string> logWarning;

        public NamedParameters()
        {
        }

        public NamedParameters(CommandArgsConverter converter, string data, Action<string> logWarning = null)
        {
            this.converter = converter;
            this.logWarning = logWarning;
            this.pairValues = new Dictionary<string, string>();
            
            // Pairs copied before an exception stay stored, so a parse failure can leave a partial
            // set rather than an empty one.
            try
            {
                var parser = new NamedParameterParser(data);
                var templateParameters = parser.ParseParameters();
                foreach (var pair in templateParameters)
                {
                    pairValues[pair.Key] = pair.Value;
                }
            }
            catch (Exception e)
            {
                logWarning?.Invoke($"NamedParameters->ctor, parse error: {e}");
            }
        }

        /// <summary>
        /// Returns null for an empty or missing name and logs which getter asked; callers turn null
        /// into their default.
        /// </summary>
        private string GetStoredParameter(string id, string funcName)
        {
            if (string.IsNullOrEmpty(id))
            {
                logWarning?.Invoke($"NamedParameters->{funcName} null or empty id");
                return null;
            }

            if (pairValues.TryGetValue(id, out var result))
            {
                return result;
            }

            logWarning?.Invoke($"NamedParameters->{funcName} can't find {id}");
            return null;
        }
        
        public bool GetBool(string id, bool defaultValue = false)
        {
            var result = GetStoredParameter(id, nameof(GetBool));
            // With no converter the default is returned even when the name is stored.
            if (result == null || converter == null)
            {
                return defaultValue;
            }

            return converter.ConvertToBool(result, defaultValue);
        }

        public int GetInt(string id, int defaultValue = 0)
        {
            var result = GetStoredParameter(id, nameof(GetInt));
            if (result == null || converter == null)
            {
                return defaultValue;
            }
            
            return converter.ConvertToInt(result, defaultValue);
        }

        public float GetFloat(string id, float defaultValue = 0.0f)
        {
            // Example: GetFloat("y", 5) when "y" is absent logs "can't find y" and returns 5.
            var result = GetStoredParameter(id, nameof(GetFloat));
            if (result == null || converter == null)
            {
                return defaultValue;
            }

            return converter.ConvertToFloat(result, defaultValue);
        }

        public string GetString(string id, string defaultValue = "")
        {
            // Needs no converter; a stored value is returned as written.
            var result = GetStoredParameter(id, nameof(GetString));
            return result ?? defaultValue;
        }
    }
}
