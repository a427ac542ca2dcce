/*
 * Two message-only exception types; ServerAuthException derives from ConfigException, so a handler
 * for ConfigException also catches it.
 */
using System;

namespace StreamerConfigUtility.Data
{
    public class ConfigException : Exception
    {
        public ConfigException(string message) : base(message) { }
    }

    public class ServerAuthException : ConfigException
    {
        public ServerAuthException(string message) : base(message) { }
    }
}
