/*
 * Destroys the floor or foundation block nearest the player, but only while the player stands on
 * the raft. Placed blocks come from BlockCreator and are filtered by IsValidBlock, and a linear
 * scan finds the closest one. The player is moved to that block's position before its health is
 * set to zero.
 */
using brivavel.Helper;
using static brivavel.Helper.UnityHelper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace brivavel.Command
{
    class DestroyRaft : IConsoleCommand
    {
        public string Id	{ get { return "destroy_raft"; } }

		public bool Execute(IEnumerable<string> args)
		{
			DestroyRaftPart();

            return true;
		}

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        /// <summary>
        /// Accepts only foundation and floor blocks, judged by the buildable item's unique index;
        /// null entries are rejected.
        /// </summary>
        private bool IsValidBlock(Block block)
        {
            if (block == null)
            {
                return false;
            }
            int index = block.buildableItem.UniqueIndex;
            return Block.IsBlockIndexFoundation(index) || Block.IsBlockIndexFloor(index);
        }

        /// <summary>
        /// Returns the straight-line Vector3.Distance between the two points.
        /// </summary>
        private float GetDistanceXZ(Vector3 from, Vector3 to)
        {
            return Vector3.Distance(from, to);
        }

        public void DestroyRaftPart()
        {
            RaftBorder raftBorder = UnityHelper.GetRaftBorder();
            Vector3 playerPos = Game.Player.transform.position;
            if (raftBorder.IsOnRaft(playerPos))
            {
                // A null result from GetPlacedBlocks passes through ?. as null and is reported
                // like an empty list.
                List<Block> blockArr = BlockCreator.GetPlacedBlocks()?.FindAll(IsValidBlock);
                if (blockArr == null || blockArr.Count == 0)
                {
                    LoggerFactory.Logger.Log("Blocks not found");
                    return;
                }
                Block targetBlock = blockArr[0];
                float minDist = GetDistanceXZ(playerPos, targetBlock.transform.position);
                // Strict less-than keeps the earlier block on a tie; for example, distances 3, 2,
                // 2 pick the second block.
                for (int i = 1; i < blockArr.Count; i++)
                {
                    Block currentBlock = blockArr[i];
                    float dist = GetDistanceXZ(playerPos, currentBlock.transform.position);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        targetBlock = currentBlock;
                    }
                }

                var blockPos = targetBlock.transform.position;
                LoggerFactory.Logger.Log($"Block pos {blockPos}, player pos {playerPos}");
                Game.Player.transform.position = blockPos;
                targetBlock.SetHealth(0);
            }
            else
            {
                LoggerFactory.Logger.Log("Player not on raft");
            }
        }
    }
}
