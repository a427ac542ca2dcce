/*
 * Builds named groups of strings from JSON files. Each file directly in a folder whose name
 * without extension starts with a prefix is read as a string list and stored under that name. Each
 * item is then checked with an optional validator, and rejected items are removed. Errors are
 * caught and logged rather than thrown, so callers get empty or partial groups instead of
 * exceptions. Dictionaries made by GenerateNewEmptyGroupsDict compare keys ignoring case, so
 * IsValidGroupName finds Group_A under group_a.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ModHelper.Interfaces;

namespace ModHelper
{
    public static class HelperGroups
    {
        /// <summary>
        /// Its name appears only as a prefix in log messages.
        /// </summary>
        private const string RandomGroup = nameof(RandomGroup);

        public static Dictionary<string, List<string>> GenerateNewEmptyGroupsDict()
        {
            return new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
        }

        static bool SafeApplyValidator(Func<string, bool> groupItemValidator, string itemName, ILogger logger = null)
        {
            try {
                // A null validator accepts every item. A validator that throws marks the item
                // invalid, so the item is removed rather than aborting the load.
                return groupItemValidator?.Invoke(itemName) ?? true;
            } catch (Exception ex) {
                logger?.LogError($"{nameof(RandomGroup)}.{nameof(SafeApplyValidator)} unexpected error: {ex}");
            }

            return false;
        }

        public static void InitGroupsFromFiles(string dataDir, Dictionary<string, List<string>> groups,
            string groupsPrefix, Func<string, bool> groupItemValidator = null, IDebugLogger logger = null)
        {
            try {
                if (String.IsNullOrEmpty(groupsPrefix)) {
                    logger?.LogError(nameof(RandomGroup) + " error: wrong groupsPrefix " + groupsPrefix);
                    return;
                }

                // Only the top level of dataDir is searched, and the prefix match is
                // case-sensitive. With prefix group_, group_a.json becomes key group_a, while
                // Group_b.json and other.json are ignored. A file replaces any group already
                // stored under its name.
                foreach (string logFile in Directory.GetFiles(dataDir)) {
                    string logFileName = Path.GetFileNameWithoutExtension(logFile);
                    if (logFileName.StartsWith(groupsPrefix)) {
                        groups[logFileName] = GetItemsFromFile(logFile, logger);
                    }
                }

                // Validation covers every group in the dictionary, including groups present before
                // this call.
                foreach (var group in groups) {
                    logger?.LogDebugInfo(nameof(RandomGroup) + " validate list " + group.Key + ":");
                    var invalidItems = new List<string>();
                    foreach (var item in group.Value) {
                        if (!SafeApplyValidator(groupItemValidator, item, logger)) {
                            logger?.LogWarning("invalid name " + item);
                            invalidItems.Add(item);
                        }
                    }

                    // Removal happens after the scan because changing a list while enumerating it
                    // throws. An invalid item listed twice is collected twice, so both copies are
                    // removed.
                    if (invalidItems.Count > 0) {
                        foreach (var invalidItem in invalidItems) {
                            group.Value.Remove(invalidItem);
                        }
                        logger?.LogWarning("list " + group.Key + " is invalid");
                    } else {
                        logger?.LogDebugInfo("list " + group.Key + " is valid");
                    }
                }
            } catch (Exception ex) {
                // A missing directory or any other failure ends processing here, and groups read
                // before it stay in the dictionary.
                logger?.LogError($"{nameof(RandomGroup)}.{nameof(InitGroupsFromFiles)} unexpected error: {ex}");
            }
        }

        public static Dictionary<string, List<string>> GenerateGroupsFromFiles(string dataDir, string groupsPrefix,
            Func<string, bool> groupItemValidator = null, IDebugLogger logger = null)
        {
            var groups = GenerateNewEmptyGroupsDict();
            InitGroupsFromFiles(dataDir, groups, groupsPrefix, groupItemValidator, logger);
            return groups;
        }

        public static Dictionary<string, List<string>> GenerateGroupsFromFiles(string groupsPrefix,
            Func<string, bool> groupItemValidator = null, IDebugLogger logger = null)
        {
            return GenerateGroupsFromFiles(UtilitySettings.BaseFolder, groupsPrefix, groupItemValidator, logger);
        }

        public static List<string> GetItemsFromFile(string path, IDebugLogger logger = null)
        {
            try {
                var jsonUtils = new HelperJson(logger);
                List<string> loadedItems = jsonUtils.FromFile<List<string>>(path);
                // A file whose content does not parse into a list yields an empty list instead of
                // null.
                if (loadedItems == null) {
                    loadedItems = new List<string>();
                }

                logger?.LogInfo($"Items from file {path}: found {loadedItems.Count}");
                foreach (string t in loadedItems) {
                    logger?.LogDebugInfo("value " + t);
                }
                return loadedItems;
            } catch (Exception ex) {
                // A missing or unreadable file also yields an empty list.
                logger?.LogError($"{nameof(HelperGroups)}.{nameof(GetItemsFromFile)} unexpected error: {ex}");
            }

            return new List<string>();
        }

        public static bool IsValidGroupName(Dictionary<string, List<string>> dict, string name)
        {
            // A null dictionary gives false, and a null name makes ContainsKey throw.
            return dict?.ContainsKey(name) ?? false;
        }

        public static void PrintGroups(Dictionary<string, List<string>> dict,
            ILogger logger, string groupsName = "default_name")
        {
            if (logger == null) {
                return;
            }

            if (dict == null || dict.Count == 0) {
                logger?.LogWarning("No groups found for " + groupsName);
                return;
            }

            logger?.LogInfo("---------------Groups " + groupsName + " list---------------");
            foreach (var itemsArray in dict) {
                // Only group names are printed, not their items.
                logger?.LogInfo(itemsArray.Key ?? "");
            }
            logger?.LogInfo("---------------Groups " + groupsName + " list end---------------");
        }
    }
}
