/*
 * Holds shared helpers for the mod: a random source, the mod folder path, the buffered log file
 * and its size-based clearing, and two list shuffles.
 */
using ModHelper;
using ModHelperUnity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace REPO_standalone
{
    public static class Utils
    {
        /// <summary>
        /// Seeded from a new GUID's hash, so each run gets a different sequence.
        /// </summary>
        public static readonly System.Random rnd = new System.Random(Guid.NewGuid().GetHashCode());
        public static readonly string modFolder = Preloader.GetAssemblyModFolderFullPath();
        private const string LOG_FNAME = "latest_log.txt";


        private static readonly string logPath = Path.Combine(modFolder, LOG_FNAME);

        public static readonly BufferedLogger logger = new BufferedLogger(modFolder, LOG_FNAME, false, 50);

        public static void LogClearBySize()
        {
            FileInfo fi = new FileInfo(logPath);
            // Clears the log once the file is larger than 200,000 bytes; a missing file is left
            // alone.
            if (fi.Exists && fi.Length > 200 * 1000)
                logger.LogClear();
        }

        public static string GetRelativeModFilePath(string fname)
        {
            return Path.Combine(modFolder, fname);
        }

        /// <summary>
        /// Returns a shuffled copy and leaves the input as it is. Each position is swapped with a
        /// random index anywhere in the list, so an element can stay where it was. Null input gives
        /// an empty list.
        /// </summary>
        public static List<T> Shuffle<T>(IEnumerable<T> list)
        {
            if (list == null)
                return new List<T>();

            int count = list.Count();
            if (count <= 1)
                return new List<T>(list);

            List<T> resultList = new List<T>(list);
            for (int i = 0; i < count; i++)
            {
                T temp = resultList[i];
                int randomIndex = rnd.Next(count);
                resultList[i] = resultList[randomIndex];
                resultList[randomIndex] = temp;
            }

            return resultList;
        }

        /// <summary>
        /// Returns a copy in which every element moves away from its original index. Each position
        /// takes a random unused source index other than its own. Only the last position can be
        /// left without a candidate; in that case it is fixed afterwards.
        /// </summary>
        public static List<T> ShuffleForceRandom<T>(IEnumerable<T> list)
        {
            if (list == null)
                return new List<T>();

            int count = list.Count();
            if (count <= 1)
                return new List<T>(list);

            T[] result = new T[count];
            T[] items = list.ToArray();
            List<int> remainingIndices = new List<int>(Enumerable.Range(0, count));

            for (int i = 0; i < count; i++)
            {
                // Exclude the original index for this element
                List<int> candidates = new List<int>(remainingIndices);
                candidates.Remove(i);

                // This can only happen at the last position, when its own index is the only one
                // left.
                if (candidates.Count == 0)
                    break;

                int randomCandidateIndex = candidates[rnd.Next(candidates.Count)];
                result[i] = items[randomCandidateIndex];
                remainingIndices.Remove(randomCandidateIndex);
            }

            // Handle leftover conflict
            if (remainingIndices.Count == 1)
            {
                int leftoverIndex = count - 1;
                int otherIndex = rnd.Next(leftoverIndex);
                result[leftoverIndex] = result[otherIndex];
                result[otherIndex] = items[leftoverIndex];
            }

            return result.ToList();
        }

        /// <summary>
        /// Uniform value in [min, max), computed in double. For min 2, max 5 and a NextDouble of
        /// 0.5, the result is 3.5.
        /// </summary>
        public static float GetRandomBetween(float min, float max)
        {
            double range = max - min;
            double value = rnd.NextDouble() * range + min;
            return (float)value;
        }
    }
}
