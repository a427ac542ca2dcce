/*
 * Runs a console command picked by event ID and by the game's current tier, using a nested table
 * read once from tier_commands.data in the constructor. The outer key is the event ID, the inner
 * key a tier name, and the value the command text. Given event data, the command for the current
 * tier is looked up, trimmed and run through the mod console. An event or tier with no entry
 * yields an empty string, which is still passed on. IsValidPostCheck lets a caller vet every
 * stored command.
 */
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace valheim_mod.Commands
{
    public class TierCommand : IConsoleCommandWithData
    {
        /// <summary>
        /// Event ID to (tier to command). It is never null after construction, since the catch
        /// installs an empty table.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> hashGroups;

        public virtual string Id { get { return "tier_command"; } }

        public TierCommand()
        {
            try
            {
                IJsonUtil utilJson = ModHelper.UtilityJson.Generate(LoggerFactory.Logger);
                string path = Path.Combine(UtilitySettings.BaseFolder, "tier_commands.data");
                hashGroups = utilJson.FromFile<Dictionary<string, Dictionary<string, string>>>(path);

                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, Dictionary<string, string>> events in hashGroups)
                {
                    sb.Append($"\nevent={events.Key}");
                    foreach (KeyValuePair<string, string> tier in events.Value)
                    {
                        sb.Append($"\n\ttier={tier.Key}, commands={tier.Value}");
                    }
                }
                LoggerFactory.Logger.Log($"TierCommand read commands:{sb}");
            }
            catch (Exception e)
            {
                // Any failure while reading, parsing or logging leaves an empty table, so later
                // lookups return empty results instead of throwing.
                hashGroups = new Dictionary<string, Dictionary<string, string>>();
                LoggerFactory.Logger.Log($"TierCommand error: {e}");
            }
        }

        public Dictionary<string, string> GetTierCommands(string eventID)
        {
            // A null, blank or unknown ID gets a fresh empty dictionary. A known ID returns the
            // stored inner dictionary itself, so a caller's changes alter the table.
            if (string.IsNullOrWhiteSpace(eventID) || !hashGroups.ContainsKey(eventID))
            {
                return new Dictionary<string, string>();
            }
            return hashGroups[eventID];
        }

        public string GetTierCommand(string eventID)
        {
            Dictionary<string, string> tierCmds = GetTierCommands(eventID);

            // The tier is fetched and logged even when the event has no commands.
            string tier = GameProxy.GetCurrentTier();
            LoggerFactory.Logger.Log($"TierCommand tier {tier}");

            if (tierCmds.Count == 0)
            {
                LoggerFactory.Logger.Log($"TierCommand event {eventID} error: can't find tier commands");
                return string.Empty;
            }
            // Lookup uses the exact tier string. For example, a table holding "1" and "2" with
            // current tier "3" gives an empty string.
            if (!tierCmds.ContainsKey(tier))
            {
                LoggerFactory.Logger.Log($"TierCommand event {eventID} error: can't find the tier {tier}");
                return string.Empty;
            }
            return tierCmds[tier];
        }

        public virtual bool Execute(IEnumerable<string> args)
        {
            // Without event data there is no event ID to look up, so this overload reports
            // failure.
            return false;
        }

        public virtual bool Execute(IEnumerable<string> args, IEventsData data)
        {
            // Always reports success; the result of running the command is not returned.
            TriggerCommand(data);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            // Only an empty argument list is accepted, because everything comes from the event
            // data.
            return CommandsValidator.IsZeroArgs(args);
        }

        /// <summary>
        /// Every command across all events and tiers is checked, so each bad entry is logged. A
        /// null validator marks every entry invalid, and an empty table returns true.
        /// </summary>
        public bool IsValidPostCheck(Func<string, bool> validator)
        {
            bool validPostCheck = true;

            foreach (KeyValuePair<string, Dictionary<string, string>> events in hashGroups)
            {
                foreach (KeyValuePair<string, string> tier in events.Value)
                {
                    string logMsg = $"TierCommand check: event={events.Key}, tier={tier.Key}, cmd_value={tier.Value}";
                    LoggerFactory.Logger.Log(logMsg);

                    if (validator == null || !validator(tier.Value))
                    {
                        validPostCheck = false;
                        LoggerFactory.Logger.LogDebugError($"TierCommand invalid: event={events.Key}, tier={tier.Key}");
                    }
                }
            }
            return validPostCheck;
        }

        public void TriggerCommand(IEventsData data)
        {
            // Trim strips surrounding whitespace from the stored command; an unmatched event or
            // tier gives an empty command here.
            string command = GetTierCommand(data.EventID).Trim();
            LoggerFactory.Logger.Log($"TierCommand triggers: {command}");
            InteractiveMod.console.RunCommand(command, data, InteractiveMod.ProcessStandardCommand);
        }
    }
}
