using ModHelper;
using RoR2;

namespace ror2_interactive_mod.Commands
{
    /// <summary>
    /// spawn_ai Master [count] [eliteIndex] [teamIndex] [braindead]: spawns count (1 by default) units of the
    /// named master (see HelperUnit.GetMasterName) beside the target player, as HelperUnit.SpawnUnit takes them:
    /// no elite, the monster team and with AI by default. It runs once, not for each player.
    /// </summary>
    public class CommandSpawnAI : ICommandExecutor
    {
        public string Id => "spawn_ai";

        public void Execute(ConCommandArgs args)
        {
            string masterName = HelperUnit.GetMasterName(args[0]);
            if (masterName == string.Empty)
            {
                Tools.Log("Command spawn_ai, error: master not found " + args[0]);
                return;
            }
            var reader = new CommandArgsReader(args.userArgs, Tools.Logger);
            reader.ReadString();
            int count = reader.ReadInt(1);
            var elite = (EliteIndex)reader.ReadInt((int)EliteIndex.None);
            var team = (TeamIndex)reader.ReadInt((int)TeamIndex.Monster);
            bool braindead = reader.ReadBool(false);

            var prefab = MasterCatalog.FindMasterPrefab(masterName);
            var pos = args.sender.master.GetBody().transform.position;
            for (int i = 0; i < count; i++)
            {
                HelperUnit.SpawnUnit(pos, prefab, elite, team, braindead);
            }
            Tools.Log("Command spawn_ai: spawned " + masterName + " x" + count);
        }
    }
}
