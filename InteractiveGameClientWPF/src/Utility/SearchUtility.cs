/*
 * Fuzzy-searches a list of items against a query string, where each item is known by a main word
 * plus optional alias words. Each item is scored by the Levenshtein distance from the query to the
 * closest of its words, with every word cut to the query's length so that prefixes count as exact
 * matches. Items further than maxDistance are dropped. The survivors are ordered by custom
 * priority, shared prefix length, distance, which word matched and the main word, then mapped back
 * to their items. The result is lazy, so targets are enumerated again each time it is iterated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InteractiveGameClientWPF.Utility
{
    public static class SearchUtility
    {
        public struct SearchMultiWordsItem<T>
        {
            public string[] words;
            /// <summary>
            /// Index 0 always holds the original word stored by the constructor, and aliases follow
            /// from index 1.
            /// </summary>
            public readonly string FullWord { get { return words[0]; } }
            public T item;
            public int customPriority;

            public SearchMultiWordsItem(string originalWord, string[] words, T item, int customPriority)
            {
                this.item = item;
                this.customPriority = customPriority;
                // With no aliases the array holds only the original word; otherwise the aliases
                // are copied after it, so ('Rose', ['flower']) gives ['Rose', 'flower'].
                if (words == null || words.Length == 0)
                {
                    this.words = new string[] { originalWord };
                }
                else
                {
                    this.words = new string[words.Length + 1];
                    this.words[0] = originalWord;
                    for (int i = 0; i < words.Length; i++)
                    {
                        this.words[i + 1] = words[i];
                    }
                }
            }
        }

        private struct FindMultiWordsRecord
        {
            public string fullWord;
            public string word;
            public int wordIndex;
            public int bestDistance;
            public object objectItem;
            public int customPriority;
        }

        private struct SortedMultiWordsRecord
        {
            public string fullWord;
            public int bestDistance;
            public int equalCountFromStart;
            public int wordIndex;
            public object objectItem;
            public int customPriority;
        }

        public static IEnumerable<T> SearchByDistance_MultiWords<T>(string wordToFind, IEnumerable<SearchMultiWordsItem<T>> targets, int maxDistance = 4, bool ignoreCaseSensivity = true)
        {
            if (string.IsNullOrEmpty(wordToFind))
            {
                return new T[0];
            }
            var targetsLen = targets.Count();
            if (targetsLen == 0)
            {
                return new T[0];
            }
            else if (targetsLen == 1)
            {
                return new T[] { targets.First().item };
            }
            // Lower-casing both sides with ToLowerInvariant makes the comparison case-insensitive;
            // otherwise words compare exactly as given.
            Func<string, string> wordSelector = null;
            if (ignoreCaseSensivity)
            {
                wordSelector = (s) => { return s.ToLowerInvariant(); };
            }
            else
            {
                wordSelector = (s) => { return s; };
            }
            var recordsClose = FindCloseRecords_MultiWords(wordToFind, targets, maxDistance, wordSelector);
            var recordsSorted = SortRecords_MultiWords(wordSelector(wordToFind), recordsClose);
            return recordsSorted.Select((item) => { return (T)item.objectItem; });
        }

        private static IEnumerable<FindMultiWordsRecord> FindCloseRecords_MultiWords<T>(string wordToFind, IEnumerable<SearchMultiWordsItem<T>> targets, int maxDistance, Func<string, string> wordSelector)
        {
            string convertedWordToFind = wordSelector(wordToFind);
            return targets.Select((searchItem) =>
            {
                // Every word of the item is converted the same way as the query before the closest
                // one is picked.
                var bestRes = GetClosestWord(convertedWordToFind, searchItem.words.Select(wordSelector).ToArray());
                return new FindMultiWordsRecord
                {
                    fullWord = wordSelector(searchItem.FullWord),
                    word = bestRes.word,
                    wordIndex = bestRes.index,
                    objectItem = searchItem.item,
                    bestDistance = bestRes.distance,
                    customPriority = searchItem.customPriority
                };
            }).Where((record) => { return record.bestDistance <= maxDistance; });
        }

        private static (string word, int index, int distance) GetClosestWord(string wordToFind, string[] words)
        {
            // Cuts a candidate to the query's length so that only its prefix is compared: the
            // query 'gal' against 'galaxy' is compared with 'gal' and scores 0.
            string cutTargetWord(string toFind, string target)
            {
                if (target.Length <= toFind.Length)
                {
                    return target;
                }
                return target.Substring(0, toFind.Length);
            }
            var bestWord = words[0];
            int bestWordIndex = 0;
            var bestDistance = Distance(wordToFind, cutTargetWord(wordToFind, bestWord));
            for (int i = 1; i < words.Length; i++)
            {
                var compareWord = words[i];
                var compareDist = Distance(wordToFind, cutTargetWord(wordToFind, compareWord));
                // Only a strictly smaller distance wins, so on a tie the earlier word is kept,
                // which puts the original word ahead of its aliases.
                if (compareDist < bestDistance)
                {
                    bestDistance = compareDist;
                    bestWord = compareWord;
                    bestWordIndex = i;
                }
            }
            return (bestWord, bestWordIndex, bestDistance);
        }

        // https://en.wikipedia.org/wiki/Levenshtein_distance
        private static int Distance(string wordToFind, string wordToCompare)
        {
            // Edit-distance table: cell [i, j] holds the cost of turning the first i characters of
            // wordToFind into the first j characters of wordToCompare.
            var firstRows = wordToFind.Length + 1;
            var secondRows = wordToCompare.Length + 1;
            int[,] matrix = new int[firstRows, secondRows];

            // The first column and first row hold the cost of deleting or inserting every
            // character; for example, turning 'abc' into '' costs 3.
            for (int i = 0; i < firstRows; i++)
            {
                matrix[i, 0] = i;
            }

            for (int j = 0; j < secondRows; j++)
            {
                matrix[0, j] = j;
            }

            for (int i = 1; i < firstRows; i++)
            {
                for (int j = 1; j < secondRows; j++)
                {

                    char firstChar = wordToFind[i - 1];
                    char secondChar = wordToCompare[j - 1];
                    // Matching characters carry the diagonal cost over. Otherwise one edit is
                    // added to the cheapest of the diagonal, left and upper neighbours, so
                    // 'kitten' to 'sitting' gives 3.
                    if (firstChar == secondChar)
                    {
                        matrix[i, j] = matrix[i - 1, j - 1];
                    }
                    else
                    {
                        int deleteOp = matrix[i - 1, j - 1];
                        int insertOp = matrix[i, j - 1];
                        int removeOp = matrix[i - 1, j];
                        matrix[i, j] = 1 + Math.Min(deleteOp, Math.Min(insertOp, removeOp));
                    }
                }
            }

            return matrix[firstRows - 1, secondRows - 1];
        }

        private static IEnumerable<SortedMultiWordsRecord> SortRecords_MultiWords(string wordToFind, IEnumerable<FindMultiWordsRecord> records)
        {
            // Ordering: higher customPriority first, then a longer shared prefix with the query,
            // then a smaller distance. After that, a lower wordIndex puts the main word before
            // aliases, and the converted main word is the final tie-break.
            var recordsSorted = records.Select((record) =>
            {
                return new SortedMultiWordsRecord
                {
                    fullWord = record.fullWord,
                    objectItem = record.objectItem,
                    bestDistance = record.bestDistance,
                    equalCountFromStart = EqualCountFromStart(wordToFind, record.word),
                    customPriority = record.customPriority,
                    wordIndex = record.wordIndex
                };
            }).OrderByDescending((record) => { return record.customPriority; }).ThenByDescending((record) => { return record.equalCountFromStart; }).ThenBy((record) => { return record.bestDistance; }).ThenBy((record) => { return record.wordIndex; }).ThenBy((record) => { return record.fullWord; });
            return recordsSorted;
        }

        private static int EqualCountFromStart(string wordToFind, string wordToCompare)
        {
            int i = 0;
            // Counts matching leading characters and stops at the end of either string, so 'cart'
            // against 'car' gives 3 and 'cat' against 'car' gives 2.
            for (; i < wordToFind.Length; i++)
            {
                if (i >= wordToCompare.Length)
                {
                    break;
                }

                if (wordToFind[i] != wordToCompare[i])
                {
                    return i;
                }
            }
            return i;
        }
    }
}
