using System;
using System.IO;
using System.Linq;
using System.Reflection;
using REPO_standalone;
using REPO_standalone.Patchers;
using UnityEngine;
using Xunit;

namespace REPO.Tests
{
    /// <summary>Rules the jobs rest on, run in this process against the stand-ins.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Runs once, before the class is first used. SetValue gets null because the field is
        /// static; if the field were not found, GetField would return null and the call would
        /// throw.
        /// </summary>
        static RulesTests()
        {
            // The mod's folder is the one ModHelperUnity's preloader found; here a scratch folder.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scratch", "rules");
            Directory.CreateDirectory(folder);
            typeof(ModHelperUnity.Preloader).GetField("baseFolderFullPath", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, folder);
        }

        /// <summary>
        /// Links a new PlayerHealth to a new PlayerAvatar on one GameObject and writes the private
        /// health and maxHealth fields directly.
        /// </summary>
        private static PlayerAvatar Avatar(int health, int maxHealth)
        {
            var go = new GameObject("Player");
            var hp = go.AddComponent<PlayerHealth>();
            var avatar = go.AddComponent<PlayerAvatar>();
            avatar.playerHealth = hp;
            typeof(PlayerHealth).GetField("health", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hp, health);
            typeof(PlayerHealth).GetField("maxHealth", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hp, maxHealth);
            return avatar;
        }

        [Fact]
        public void HealthTargetsRoundUpKeepOneHealthPointWhenAskedAndIgnoreNegativeAmounts()
        {
            var p = Avatar(100, 150);
            // 33% of a maximum of 150 is 49.5, and the check expects 50, so the result is rounded
            // up.
            GameUtils.SetHealthPercentage(p, 33, false);
            Assert.Equal(50, GameUtils.GetPlayerHealth(p.playerHealth));
            // 0% with the keep flag set leaves 1 health, and the player still counts as alive.
            GameUtils.SetHealthPercentage(p, 0, true);
            Assert.Equal(1, GameUtils.GetPlayerHealth(p.playerHealth));
            Assert.True(GameUtils.IsPlayerAlive(p));
            // A negative amount leaves health at 1; an amount of 0 without the keep flag makes the
            // player dead.
            GameUtils.SetHealthAmount(p, -5, false);
            Assert.Equal(1, GameUtils.GetPlayerHealth(p.playerHealth));
            GameUtils.SetHealthAmount(p, 0, false);
            Assert.True(GameUtils.IsPlayerDead(p));
        }

        [Fact]
        public void AllSevenPatchesApplyAndInputOnesBlockBeforeHoldAndScaleEachMouseAxis()
        {
            MainPatcher.InitPatch();
            // GetAllPatchedMethods counts methods patched by any Harmony instance in the process,
            // so the test expects exactly seven.
            Assert.Equal(7, HarmonyLib.Harmony.GetAllPatchedMethods().Count());
            var input = new GameObject("Input").AddComponent<InputManager>();
            try
            {
                ChaosInputManager.HoldKey(InputKey.Jump);
                Assert.True(input.KeyHold(InputKey.Jump));
                // A key that is held and then blocked reads as not held.
                ChaosInputManager.BlockKey(InputKey.Jump);
                Assert.False(input.KeyHold(InputKey.Jump));
                input.held.Add(InputKey.Crouch);
                ChaosInputManager.BlockKey(InputKey.Crouch);
                Assert.False(input.KeyDown(InputKey.Crouch));

                ChaosInputManager.mouseSpeedCoeffX = 2.5f;
                ChaosInputManager.mouseSpeedCoeffY = -1f;
                // The axis values equal the coefficients, including the negative Y value.
                Assert.Equal(2.5f, input.GetMouseX());
                Assert.Equal(-1f, input.GetMouseY());
            }
            finally
            {
                // The input state is static, so it is restored here even when an assertion fails.
                ChaosInputManager.UnblockAll();
                ChaosInputManager.UnholdAll();
                ChaosInputManager.mouseSpeedCoeffX = ChaosInputManager.mouseSpeedCoeffY = 1f;
            }
        }
    }
}
