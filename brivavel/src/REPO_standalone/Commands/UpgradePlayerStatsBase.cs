using HarmonyLib;
using REPO_standalone.Commands.Interfaces;
using System;
using System.Collections.Generic;

namespace REPO_standalone.Commands
{
    /// <summary>
    /// Upgrades one of the local player's stats through the game's upgrader, which takes the
    /// player's Steam ID; Stats is read to log the level before and after.
    /// </summary>
    abstract class UpgradePlayerStatsBase : IRepoStandaloneCommand
    {
        public abstract string Id { get; }

        public abstract Dictionary<string, int> Stats { get; }

        public abstract Func<string, int> UpgraderFunc { get; }

        public bool Execute(IEnumerable<string> args)
        {
            string steamID = Traverse.Create(GameUtils.LocalPlayer).Field<string>("steamID").Value;
            Stats.TryGetValue(steamID, out int level);
            int newLevel = UpgraderFunc(steamID);
            Utils.logger.LogInfo($"{Id} for {steamID}: {level} -> {newLevel}");
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
    }
}
