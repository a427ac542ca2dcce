using System;
using System.Collections.Generic;
using System.Linq;

namespace ModHelper
{
    public static class RandomUtils
    {
        /// <summary>
        /// Seeded from a new GUID so that instances created in quick succession are not given the
        /// same time-based seed.
        /// </summary>
        private static readonly Random rnd = new Random(Guid.NewGuid().GetHashCode());

        /// <summary>
        /// Returns random element from list
        /// </summary>
        /// <param name="list">source list</param>
        public static T GetRandomItemFromList<T>(this IList<T> list)
        {
            if (list == null || list.Count <= 0)
            {
                return default;
            }
            return list[rnd.Next(list.Count)];
        }

        /// <summary>
        /// Shuffles a list of objects. Random algorithm Fisher-Yates shuffle algorithm.
        /// </summary>
        /// <param name="list">Source list</param>
        public static List<T> Shuffle<T>(IEnumerable<T> list)
        {
            if (list == null)
            {
                return new List<T>();
            }

            int count = list.Count();
            if (count <= 1)
            {
                return new List<T>(list);
            }

            var shuffList = new List<T>(list);

            for (int i = 0; i < count; i++)
            {
                //exchange each element for random element
                T oldValue = shuffList[i];
                // The range includes i, so an element may stay in place; this is what keeps every
                // permutation equally likely.
                int newIndex = rnd.Next(i, count);

                //exchange two elements using stored value
                shuffList[i] = shuffList[newIndex];
                shuffList[newIndex] = oldValue;
            }
            return shuffList;
        }

        /// <summary>
        /// Shuffles guaranteed a list of objects (no element stays at its own index).
        /// </summary>
        /// <param name="list">Source list</param>
        public static List<T> ShuffleForceRandom<T>(IEnumerable<T> list)
        {
            if (list == null)
            {
                return new List<T>();
            }

            int count = list.Count();
            if (count <= 1)
            {
                return new List<T>(list);
            }

            var shuffList = new T[count];
            var dataArray = list.ToArray();
            // Source indices not yet placed; slot i draws from them, excluding i itself, so no
            // element stays at its own index.
            var freeIndices = new List<int>(Enumerable.Range(0, count));

            //main loop (random items not the same)
            for (int i = 0; i < count; i++)
            {
                var exceptItems = new List<int>(freeIndices);
                exceptItems.Remove(i);

                if (exceptItems.Count == 0)
                {
                    // This happens only at the last slot when the one free index equals that slot.
                    break;
                }

                int randomIndex = exceptItems[rnd.Next(exceptItems.Count)];
                shuffList[i] = dataArray[randomIndex];
                freeIndices.Remove(randomIndex);
            }

            //link free indices
            if (freeIndices.Count == 1)
            {
                int toExchange = count - 1;
                int newIndex = rnd.Next(toExchange);
                shuffList[toExchange] = shuffList[newIndex];
                shuffList[newIndex] = dataArray[toExchange];
            }

            return shuffList.ToList();
        }
    }
}
