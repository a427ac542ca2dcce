// Common handler for groups dictionary with extra native methods
using System;
using System.Collections.Generic;
using System.IO;
using ModHelper.Interfaces;

namespace ModHelper
{
	/// <summary>
	/// Builds groups from JSON list files in UtilitySettings.BaseFolder: each file whose name
	/// without extension starts with a prefix becomes a group keyed by that name, minus the items
	/// that fail a validator.
	/// </summary>
	public static class HelperGroups
	{
		public static Dictionary<string, List<string>> GenerateNewEmptyGroupsDict()
		{
			// With case-insensitive search support getting name is less fragile
			return new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// No validator means every item passes; a validator that throws counts as a failure, so
		/// that item is dropped instead of stopping the load.
		/// </summary>
		private static bool SafeApplyValidator(Func<string, bool> groupItemValidator, string itemName, ILogger logger = null)
		{
			try
			{
				return groupItemValidator == null || groupItemValidator(itemName);
			}
			catch (Exception e)
			{
				logger?.Log($"RandomGroup.SafeApplyValidator unexpected error: {e}");
			}

			// to except unexpected situation
			return false;
		}

		/// <summary>
		/// Fills the given dictionary in place, replacing entries with the same name; validation
		/// then runs over every entry, including ones present before the call. Any exception is
		/// logged and ends the load, keeping the groups read so far.
		/// </summary>
		public static void InitGroupsFromFiles(Dictionary<string, List<string>> groups, string groupsPrefix, Func<string, bool> groupItemValidator = null, ILogger logger = null)
		{
			// Reading lists from file by prefix
			try
			{
				if (string.IsNullOrEmpty(groupsPrefix))
				{
					logger?.Log("RandomGroup error: wrong groupsPrefix " + groupsPrefix);
					return;
				}

				foreach (string filePath in Directory.GetFiles(UtilitySettings.BaseFolder))
				{
					string fileName = Path.GetFileNameWithoutExtension(filePath);
					// The prefix test is case-sensitive, so "group_" matches "group_a.json" but
					// not "Group_a.json", though later key lookups ignore case.
					if (fileName.StartsWith(groupsPrefix))
					{
						// Files that differ only in extension or letter case map to one key, so
						// the one listed later replaces the earlier.
						groups[fileName] = GetItemsFromFile(filePath, logger);
					}
				}

				foreach (KeyValuePair<string, List<string>> groupEntry in groups)
				{
                    logger?.Log("RandomGroup validate list " + groupEntry.Key + ":");

					// Invalid items are gathered first and removed after the loop, since removing
					// from a list while enumerating it throws.
					List<string> itemsToDelete = new List<string>();
					foreach (string item in groupEntry.Value)
					{
						// If we don't have a function for group validation - by default every group element is fine.
						// Otherwise use validation function that provided from a context:
						if(!SafeApplyValidator(groupItemValidator, item, logger))
						{
							logger?.Log("invalid name " + item);
							itemsToDelete.Add(item);
						}
					}

					// remove invalid elements
					if (itemsToDelete.Count > 0)
					{
						foreach (string item in itemsToDelete)
						{
							groupEntry.Value.Remove(item);
						}
                        logger?.Log("error: list " + groupEntry.Key + " is invalid");
					}
					else
					{
                        logger?.Log("list " + groupEntry.Key + " is valid");
                    }
				}
			}
			catch (Exception e)
			{
				logger?.Log($"RandomGroup.InitGroupsFromFiles unexpected error: {e}");
			}
		}

		public static Dictionary<string, List<string>> GenerateGroupsFromFiles(string groupsPrefix, Func<string, bool> groupItemValidator = null, ILogger logger = null)
		{
			// The case-insensitive dictionary lets a file named "group_a" be found as "Group_A".
			Dictionary<string, List<string>> result = HelperGroups.GenerateNewEmptyGroupsDict();

			InitGroupsFromFiles(result, groupsPrefix, groupItemValidator, logger: logger);

			return result;
		}

		/// <summary>
		/// A null result from HelperJson and any exception both yield an empty list, so this never
		/// returns null.
		/// </summary>
		public static List<string> GetItemsFromFile(string path, ILogger logger = null)
		{
			try
			{
				var helperJson = new HelperJson(logger, false);
				List<string> groupItems = helperJson.FromFile<List<string>>(path);
				if (groupItems == null)
				{
					groupItems = new List<string>();
				}
				logger?.Log($"Items from file {path}: found {groupItems.Count}");
				foreach (string name in groupItems)
				{
					logger?.Log("value " + name);
				}

				return groupItems;
			}
			catch (Exception e)
			{
				logger?.Log($"HelperGroups.GetItemsFromFile unexpected error: {e}");
			}

			return new List<string>();
		}

		public static bool IsValidGroupName(Dictionary<string, List<string>> dict, string name)
		{
			// A null dictionary gives false instead of throwing.
			return dict?.ContainsKey(name) ?? false;
		}

		public static void PrintGroups(Dictionary<string, List<string>> dict, Interfaces.ILogger logger, string groupsName = "default_name")
		{
			// With no logger there is nowhere to print, so the method returns at once.
			if (logger == null)
			{
				return;
			}
			
			if (dict == null || dict.Count == 0)
			{
				logger?.Log("No groups found for " + groupsName);
				return;
			}
			
			logger?.Log("---------------Groups " + groupsName + " list---------------");
			foreach (KeyValuePair<string, List<string>> entry in dict)
			{
				logger?.Log(entry.Key ?? "");
			}
			logger?.Log("---------------Groups " + groupsName + " list end---------------");
		}
	}
}
