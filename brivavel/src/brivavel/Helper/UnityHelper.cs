/*
 * Answers world queries about the raft and reads mod data files. GetRaftBorder measures the x/z
 * extent of placed foundation and floor blocks, GetRandomOutOfRaft picks a point relative to that
 * box, and GetCustomSize looks up a per-object scale from custom_sizes.data in the mod folder. The
 * size table and the debug flag are cached in static fields, and in debug mode the table is
 * reloaded on every lookup.
 */
using System.Collections.Generic;
using System.IO;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using Steamworks;
using UnityEngine;


namespace brivavel.Helper {
    public static class UnityHelper {
        private static Dictionary<string, float> storedNames;

        private static bool isDebugInited;
        private static bool isDebug;

        private static bool IsValidBlock(Block block) {
            if(block == null) {
                return false;
            }
            // чтобы не захватить все линии электропередач или элекрические провода / кабеля (мы хотим взять блоки рафта)
            int blockIndex = block.buildableItem.UniqueIndex;
            return Block.IsBlockIndexFoundation(blockIndex) || Block.IsBlockIndexFloor(blockIndex);
        }

        public static RaftBorder GetRaftBorder() {
            // If GetPlacedBlocks returns null, valueBlocks is null too, and the zero-size border
            // below is returned.
            List<Block> valueBlocks = BlockCreator.GetPlacedBlocks()?.FindAll(IsValidBlock);
            if(valueBlocks == null || valueBlocks.Count == 0) {
                LoggerFactory.Logger.Log($"Blocks not found");
                return new RaftBorder();
            }

            // The first block seeds all four edges, so else-if is enough: one x can't be both
            // below left and above right. For example, x values 2, -1, 5 give left -1 and right 5.
            Vector3 pos = valueBlocks[0].transform.position;
            RaftBorder border = new RaftBorder {
                left = pos.x,
                right = pos.x,
                top = pos.z,
                bottom = pos.z,
            };

            for(int i = 1; i < valueBlocks.Count; i++) {
                Vector3 posCount = valueBlocks[i].transform.position;
                if(posCount.x < border.left) {
                    border.left = posCount.x;
                }
                else if(posCount.x > border.right) {
                    border.right = posCount.x;
                }
                if(posCount.z > border.top) {
                    border.top = posCount.z;
                }
                else if(posCount.z < border.bottom) {
                    border.bottom = posCount.z;
                }
            }
            return border;
        }

        /// <summary>
        /// спавн вне рафта
        /// </summary>
        public static Vector3 GetRandomOutOfRaft(int maxRange, int height) {
            // y is fixed to height. A coin flip picks either a point beyond the top or bottom
            // edge, with x over the widened span, or a point beyond the left or right edge. For
            // example, left 0, right 10 and maxRange 5 give x in -5..15 in the first branch.
            Vector3 posRand = new Vector3(0, height, 0);
            RaftBorder border = GetRaftBorder();
            if(MathUtility.RandomBool()) {
                posRand.x = UnityEngine.Random.Range(border.left - maxRange, border.right + maxRange);
                posRand.z = MathUtility.RandomBool() 
                    ? UnityEngine.Random.Range(border.top, border.top + maxRange) 
                    : UnityEngine.Random.Range(border.bottom, border.bottom - maxRange);
            }
            else {
                posRand.z = UnityEngine.Random.Range(border.top + maxRange, border.bottom - maxRange);
                posRand.x = MathUtility.RandomBool() 
                    ? UnityEngine.Random.Range(border.left, border.left - maxRange) 
                    : UnityEngine.Random.Range(border.right, border.right + maxRange);
            }
            return posRand;
        }

        /// <summary>
        /// top holds the largest z and bottom the smallest; left and right hold the smallest and
        /// largest x.
        /// </summary>
        public class RaftBorder {
            public float left, right, top, bottom;
            public override string ToString() {
                return $"left {left}, right {right}, top {top}, bottom {bottom}";
            }
            /// <summary>
            /// предварительные границы
            /// </summary>
            public bool IsOnRaft(Vector3 pos) {
                // Inclusive on all four edges and ignores y; the all-zero border returned for an
                // empty raft only contains points at x 0, z 0.
                return pos.x >= left && pos.x <= right 
                    && pos.z >= bottom && pos.z <= top;
            }
        }

        public static float GetCustomSize(string objectName) {
            if(objectName == null) {
                LoggerFactory.Logger.Log($"GetCustomSize warning: invalid value");
                return 1;
            }
            // The file is read when nothing is cached yet, or on every call in debug mode. If
            // reading throws, the previous table is kept, or an empty one is made if none exists.
            if(storedNames == null || IsDebugMode()) {
                try {
                    string filePath = Path.Combine(UtilitySettings.BaseFolder, "custom_sizes.data");
                    storedNames = UtilityJson.Generate(LoggerFactory.Logger).FromFile<Dictionary<string, float>>(filePath);
                }
                catch(System.Exception ex) {
                    LoggerFactory.Logger.Log($"GetCustomSize error: {ex}");
                }
                if(storedNames == null) {
                    storedNames = new Dictionary<string, float>();
                }
            }
            if(storedNames.ContainsKey(objectName)) {
                return storedNames[objectName];
            }
            LoggerFactory.Logger.Log($"GetCustomSize warning: missed value {objectName}");
            return 1;
        }

        /// <summary>
        /// The .debug file is checked once; creating or removing it afterwards is not seen.
        /// </summary>
        public static bool IsDebugMode() {
            if(isDebugInited) {
                return isDebug;
            }
            isDebugInited = true;
            string keyPath = Path.Combine(UtilitySettings.BaseFolder, ".debug");
            isDebug = File.Exists(keyPath);
            return isDebug;
        }
    }
}
