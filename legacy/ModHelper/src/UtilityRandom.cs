using System;
using System.Collections.Generic;

namespace ModHelper
{
    /// <summary>
    /// Utility class for randomized logic
    /// </summary>
    public static class UtilityRandom
    {
        /// <summary>
        /// Seeded from the millisecond part of the clock, so there are only 1000 possible seeds.
        /// </summary>
        private static readonly Random rnd = new Random(DateTime.Now.Millisecond);
        
        /// <summary> Get random item from IList </summary>
        public static T GetRandomItemFromList<T>(IList<T> list)
        {
            // A null or empty list gives default(T) instead of throwing.
            return list == null || list.Count <= 0 ? default(T) : list[rnd.Next(list.Count)];
        }
    }
}
