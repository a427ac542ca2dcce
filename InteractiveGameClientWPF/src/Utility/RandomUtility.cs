/*
 * Shares one Random seeded from a new GUID's hash code instead of the clock.
 */
using System;

namespace InteractiveGameClientWPF.Utility
{
    public static class RandomUtility
    {
        public static Random rndInstance = new Random(GenerateSeed());

        public static int GenerateSeed()
        {
            return Guid.NewGuid().GetHashCode();
        }
    }
}
