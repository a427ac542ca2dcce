/*
 * Reads two JSON data files from the mod folder into maps from group name to drop choices, and
 * picks random entries from them. A full group holds several drop variants, each a list of item
 * strings; a simple group is a plain string list. The path methods pass picked strings through
 * CommandArgsReaderWrapper.ParseItemPath. LoadCommandsList must run first; until then lookups
 * return null, an empty array or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModHelper;
using Newtonsoft.Json;
using REPO_standalone.Wrappers;

namespace REPO_standalone.Services
{
	public class CommandListArgManager
	{
		public class Group
		{
			[JsonProperty("drop_variants")]
			public DropVariant[] dropVariants;
		}

		public class DropVariant
		{
			public string[] items;
		}

		private Dictionary<string, Group> groups;
		private Dictionary<string, string[]> simpleGroups;

		public CommandListArgManager()
		{
		}

		public void LoadCommandsList()
		{
			// Each file is loaded in its own try block, so a failure in one leaves only that map
			// null and the other still usable.
			try {
				var path = Utils.GetRelativeModFilePath("drop_groups.data");
				groups = UtilityJson.Generate(Utils.logger).FromFile<Dictionary<string, Group>>(path);
			} catch (Exception e) {
				Utils.logger.LogError($"CommandListArgManager groups init error: {e}");
			}

			try {
				var path = Utils.GetRelativeModFilePath("drop_simple_groups.data");
				simpleGroups = UtilityJson.Generate(Utils.logger).FromFile<Dictionary<string, string[]>>(path);
			} catch (Exception e) {
				Utils.logger.LogError($"CommandListArgManager simple groups init error: {e}");
			}
		}

		public DropVariant GetRandomDropVariant(string groupName)
		{
			if (groups == null) {
				Utils.logger.LogWarning("CommandListArgManager groups null");
				return null;
			}

			if (!groups.TryGetValue(groupName, out var group)) {
				Utils.logger.LogWarning($"CommandListArgManager can't find group {groupName}");
				return null;
			}

			// A null group, a null variants array or an empty array all give null rather than
			// throwing.
			if (group == null || group.dropVariants == null || group.dropVariants.Length == 0) {
				Utils.logger.LogWarning($"CommandListArgManager drop variants empty for {groupName}");
				return null;
			}

			var itemVariant = UtilityRandom.GetRandomItemFromList(group.dropVariants);
			return itemVariant;
		}

		public string[] GetRandomDropVariantPaths(string groupName)
		{
			var itemVariant = GetRandomDropVariant(groupName);
			if (itemVariant == null || itemVariant.items == null)
				return [];

			var paths = itemVariant.items.Select(s => CommandArgsReaderWrapper.ParseItemPath(s)).ToArray();
			return paths;
		}

		public string GetRandomDropFromSimpleGroup(string groupName)
		{
			if (simpleGroups == null) {
				Utils.logger.LogWarning("CommandListArgManager simpleGroups null");
				return null;
			}

			if (!simpleGroups.TryGetValue(groupName, out var group)) {
				Utils.logger.LogWarning($"CommandListArgManager can't find simple group {groupName}");
				return null;
			}

			var path = CommandArgsReaderWrapper.ParseItemPath(UtilityRandom.GetRandomItemFromList(group));
			return path;
		}

		public bool IsSimpeGroup(string name)
		{
			// Returns false when the simple groups file failed to load.
			return simpleGroups != null && simpleGroups.ContainsKey(name);
		}
	}
}
