using ModHelper;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Services;
using REPO_standalone.Wrappers;
using System.Collections.Generic;

namespace REPO_standalone.Commands
{
    class SpawnEnemy : IRepoStandaloneCommand, IConsoleCommand, INetworkCommand
    {
        public string Id => "spawn_enemy";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            return Execute(args, GameUtils.LocalPlayer);
        }

        /// <summary>
        /// The enemy appears at the spawn point closest to the target player and is sent to
        /// investigate that same point.
        /// </summary>
        public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer)
        {
            CommandArgsReaderWrapper a = new(args);
            string name = a.ReadSpacedString();

            var pos = GameUtils.GetClosestSpawnPointTo(targetPlayer.transform.position);
            Enemy newEnemy = ServiceProvider.inst.enemySpawner.SpawnEnemy(name, pos);
            var invetigate = newEnemy.GetComponent<EnemyStateInvestigate>();

            // An enemy without an investigate state still spawns and counts as success.
            if (invetigate == null)
                return true;

            // Set runs one frame after the spawn, not in the same call. The coroutine is started
            // on the new enemy.
            CoroutineUtils.StartCoroutineInFrames(newEnemy, 1, () =>
            {
                invetigate.Set(pos, false);
            });

            return true;
        }
    }
}
