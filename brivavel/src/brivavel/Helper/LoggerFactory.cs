/*
 * Provides one shared buffered file logger, created on first use by Lazy, which is thread-safe by
 * default.
 */
using ModHelper;
using ModHelper.Interfaces;
using System;

namespace brivavel.Helper
{
    public static class LoggerFactory
    {
        public static IDebugLogger Logger => instance.Value;

        private readonly static Lazy<IDebugLogger> instance = new(() =>
        {
            return new BufferedLogger(50, "interactive_mod_log.txt");
        });
    }
}
