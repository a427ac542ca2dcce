/*
 * Exposes one shared CommandArgsValidator, constructed with the shared logger the first time
 * Validator is read and reused after that.
 */
using System;
using ModHelper;

namespace brivavel.Helper {
    public static class CommandArgsValidatorFactory {
        private static readonly Lazy<CommandArgsValidator> instance = new Lazy<CommandArgsValidator>(() => {
            return new CommandArgsValidator(LoggerFactory.Logger);
        });
        public static CommandArgsValidator Validator => instance.Value;
    }
}
