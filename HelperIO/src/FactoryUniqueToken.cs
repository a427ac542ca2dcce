/*
 * Hands out a process-wide token made of a fresh GUID's 32 hex digits, each letter randomly upper-
 * or lower-cased, then an underscore and the current Unix time in seconds. GetUniqueToken creates
 * it once on first use and returns that same value afterwards, while CreateUniqueToken replaces
 * it; both write it under the same lock.
 */
using System;
using System.Globalization;
using System.Text;

namespace HelperIO
{
    public static class FactoryUniqueToken
    {
        private static string token;
        private static readonly object tokenCreatorLock = new object();

        private static string GenerateToken()
        {
            string base_;
            base_ = Guid.NewGuid().ToString("N");

            Random random = new Random(Guid.NewGuid().GetHashCode());

            StringBuilder builder = new StringBuilder();
            foreach (char c in base_)
            {
                // Each character has an even chance of being upper-cased, and digits come out the
                // same either way.
                builder.Append(random.NextDouble() < 0.5 ? c : char.ToUpper(c, CultureInfo.InvariantCulture));
            }

            builder.Append($"_{DateTimeOffset.Now.ToUnixTimeSeconds()}");
            return builder.ToString();
        }

        public static string GetUniqueToken()
        {
            if (token == null)
            {
                lock (tokenCreatorLock)
                {
                    // Checked again inside the lock, so two threads that both saw null create only
                    // one token.
                    if (token == null)
                    {
                        token = GenerateToken();
                        HelperLog.LogDebugWithConsole("GetUniqueToken create: " + token);
                    }
                }
            }

            return token;
        }

        public static string CreateUniqueToken()
        {
            lock (tokenCreatorLock)
            {
                token = GenerateToken();
            }

            HelperLog.LogDebugWithConsole("CreateUniqueToken: " + token);
            return token;
        }
    }
}
