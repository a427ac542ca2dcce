using ModHelper.Interfaces;
using RoR2;

namespace ror2_interactive_mod.Commands
{
    /// <summary>
    /// spawn_as Body: respawns the target player where it stands as the named body (see HelperUnit.GetBodyName).
    /// </summary>
    public class CommandChangeBody : ICommandExecutor, ICommandTargets
    {
        public string Id => "spawn_as";
        public bool IsAllPlayers { get; set; } = true;

        public void Execute(ConCommandArgs args)
        {
            string bodyName = HelperUnit.GetBodyName(args[0]);
            if (bodyName == string.Empty)
            {
                Tools.Log("Command spawn_as, error: body not found " + args[0]);
                return;
            }
            var master = args.sender.master;
            // The body is read before bodyPrefab changes; its position and rotation are where the
            // new body appears. A player with no body makes body null, and the throw is caught and
            // logged by the caller.
            var body = master.GetBody();
            master.bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            master.Respawn(body.transform.position, body.transform.rotation);
            Tools.Log("Command spawn_as: player " + args.sender.masterController.GetDisplayName() + " is " + bodyName);
        }
    }
}
