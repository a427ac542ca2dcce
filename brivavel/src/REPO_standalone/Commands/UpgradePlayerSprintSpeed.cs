/*
 * Supplies the sprint-speed upgrade to the shared base: the stats dictionary it uses and a
 * function that upgrades a given Steam id by 1.
 */
using ModHelper;
using System;
using System.Collections.Generic;

namespace REPO_standalone.Commands
{

    class UpgradePlayerSprintSpeed : UpgradePlayerStatsBase
    {
        public override string Id => "upgrade_player_sprint_speed";

        public override Dictionary<string, int> Stats => StatsManager.instance.playerUpgradeSpeed;

        public override Func<string, int> UpgraderFunc => (steamid) => PunManager.instance.UpgradePlayerSprintSpeed(steamid, 1);
    }
}
