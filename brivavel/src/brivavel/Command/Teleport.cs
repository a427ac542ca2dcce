/*
 * Moves the player onto, under or away from the raft according to a mode argument. The raft modes
 * use the center of RaftBounds; the outside mode takes a random point from
 * UnityHelper.GetRandomOutOfRaft within the given range. Heights are found by casting a sphere of
 * radius 1 straight down from above the target, with a fallback when nothing is hit.
 */
using brivavel.Helper;
using static brivavel.Helper.UnityHelper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;


namespace brivavel.Command
{
    class Teleport : IConsoleCommand
    {
        public string Id	{ get { return "teleport"; } }

		public bool Execute(IEnumerable<string> args)
		{
			IEnumerator<string> argEnumerator = (args != null) ? args.GetEnumerator() : null;
			CommandArgsReader reader = CommandArgsReaderFactory.Reader;

			// Mode defaults to "raft" and range to 30; only "random" uses range, and an unknown
			// mode does nothing but still returns true.
			string mode = reader.ReadString(argEnumerator, "raft");
			int range = reader.ReadInt(argEnumerator, 30);

            switch (mode)
            {
                case "raft":
                    TeleportOnRaft();
                    break;

                case "under":
                    TeleportUnderRaft();
                    break;

                case "random":
                    TeleportRandomOutRaft(range);
                    break;
            }

			return true;
		}

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public bool PlayerOnRaft()
        {
            RaftBorder raftBorder = UnityHelper.GetRaftBorder();
            Vector3 playerPos = Game.Player.transform.position;
            LoggerFactory.Logger.Log($"Raft border {raftBorder}, player {playerPos}");
            return raftBorder.IsOnRaft(playerPos);
        }

        public void TeleportOnRaft()
		{
			Vector3 pos = ComponentManager<RaftBounds>.Value.Center;
            LoggerFactory.Logger.Log($"Raft center {pos}");
            Vector3 for_raycast = pos + Vector3.up * 50;
            RaycastHit hit;
            // The sphere starts 50 above the center and travels at most 60 down; origin y minus
            // hit.distance is the sphere center's height on contact, so center y 1 and hit
            // distance 49 give y 2. A miss falls back to the closest unstuck point.
            if (Physics.SphereCast(for_raycast, 1.0f, Vector3.down, out hit, 60.0f))
            {
                pos.y = for_raycast.y - hit.distance;
                LoggerFactory.Logger.Log($"hit {hit.distance}");
            }
            else
            {
                pos = Unstuck_PointManager.GetClosestUnstuckPoint(pos);
                LoggerFactory.Logger.Log($"unstuck pos: {pos}");
            }
            // The player's scale y is added so the player lands above the surface; the controller
            // is set to Normal before the move.
            pos.y += Game.Player.transform.localScale.y;
            if (Helper.Game.Player.PersonController.controllerType != ControllerType.Normal)
            {
                Helper.Game.Player.PersonController.SwitchControllerType(ControllerType.Normal);
            }
            Game.Player.transform.position = pos;
            LoggerFactory.Logger.Log("Teleport player on raft");
		}

        public void TeleportUnderRaft()
        {
            if (PlayerOnRaft())
            {
                Vector3 pos = ComponentManager<RaftBounds>.Value.Center;
                // No cast is made here: the target is always 2.5 below the raft center.
                pos.y -= 2.5f;
                Game.Player.transform.position = pos;
                LoggerFactory.Logger.Log("Teleport player under raft");
            }
            else
            {
                LoggerFactory.Logger.Log("Player not on raft");
            }
        }

        public void TeleportRandomOutRaft(int range)
        {
            if (PlayerOnRaft())
            {
                Vector3 rndPos = UnityHelper.GetRandomOutOfRaft(range, 0);
                LoggerFactory.Logger.Log($"Teleport rnd pos {rndPos}");

                Vector3 for_raycast = rndPos + Vector3.up * 150;
                RaycastHit hit;
                bool isHit = Physics.SphereCast(for_raycast, 1.0f, Vector3.down, out hit, 150.0f);
                // This raise of one above the random point is kept only when the cast from 150
                // above misses; a hit replaces it with the contact height plus 0.6 of the player's
                // scale y.
                rndPos.y++;
                if (isHit)
                {
                    rndPos.y = for_raycast.y - hit.distance + Game.Player.transform.localScale.y * 0.6f;
                    LoggerFactory.Logger.Log($"hit {hit.distance}");
                }
                else
                {
                    LoggerFactory.Logger.Log("use default");
                }
                Game.Player.transform.position = rndPos;
                LoggerFactory.Logger.Log("Teleport player out raft");
            }
            else
            {
                LoggerFactory.Logger.Log("Player not on raft");
            }
        }
    }
}
