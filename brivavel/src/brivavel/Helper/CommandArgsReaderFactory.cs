/*
 * Exposes one shared CommandArgsReader, built with the shared logger only when Reader is first
 * read.
 */
using System;
using ModHelper;

namespace brivavel.Helper {
    public static class CommandArgsReaderFactory {
        private static readonly Lazy<CommandArgsReader> instance = new Lazy<CommandArgsReader>(() => {
            return new CommandArgsReader(LoggerFactory.Logger);
        });
        public static CommandArgsReader Reader => instance.Value;
    }
}
