using RoR2;

namespace ror2_interactive_mod.Commands
{
    /// <summary>
    /// kill_all: kills every monster's body. It runs once, not for each player.
    /// </summary>
    public class CommandKillAll : ICommandExecutor
    {
        public string Id => "kill_all";

        public void Execute(ConCommandArgs args)
        {
            int count = 0;
            foreach (var master in CharacterMaster.readOnlyInstancesList)
            {
                var body = master.GetBody();
                if (master.teamIndex == TeamIndex.Monster && body?.healthComponent)
                {
                    body.healthComponent.Suicide();
                    count++;
                }
            }
            Tools.Log("Command kill_all: killed " + count);
        }
    }
}
