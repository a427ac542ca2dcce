/*
 * Checks three groups of game rules through xunit facts: how creature spawn lists are parsed and
 * scaled into spawn templates, how damage ranges are read from command arguments, and how a tier
 * is derived from the local player's equipped armor. A static constructor sets
 * UtilitySettings.BaseFolder to a scratch folder before any fact runs. The tier fact also sets the
 * global Player.m_localPlayer.
 */
using System;
using System.IO;
using System.Linq;
using ModHelper;
using UnityEngine;
using valheim_mod;
using Xunit;

namespace Valheim.Tests
{
    /// <summary>The rules the commands rest on, run in this process against the stand-ins.</summary>
    public class RulesTests
    {
        static RulesTests()
        {
            // Runs once, before the first fact in this class, so the folder is set and exists
            // before any test uses it.
            UtilitySettings.BaseFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scratch", "rules");
            Directory.CreateDirectory(UtilitySettings.BaseFolder);
        }

        [Fact]
        public void SpawnListParsesNamesWithTheirNumbersAndRejectsBadOnes()
        {
            // Numbers after a name fill min count, max count, min hits and max hits in that order;
            // Boar has no numbers and falls back to a count of 1 to 1.
            Assert.True(DifficultyAdjustment.TryParseEntries("Skeleton 2 3 4 6 Boar".Split(' '), out var entries, out _));
            Assert.Equal(new[] { "Skeleton", "Boar" }, entries.Select(e => e.Name));
            Assert.Equal(new[] { 2, 3 }, new[] { entries[0].MinCount, entries[0].MaxCount });
            Assert.Equal(new[] { 4f, 6f }, new[] { entries[0].MinHits, entries[0].MaxHits });
            Assert.Equal(new[] { 1, 1 }, new[] { entries[1].MinCount, entries[1].MaxCount });

            // A number with no name before it fails, and the error text names that number.
            Assert.False(DifficultyAdjustment.TryParseEntries("2 Skeleton".Split(' '), out _, out var error));
            Assert.Equal("number 2 before a creature name", error);
            // A maximum count below the minimum (3 then 2) is refused.
            Assert.False(DifficultyAdjustment.TryParseEntries("Skeleton 3 2".Split(' '), out _, out error));
            Assert.Equal("wrong number 2 for Skeleton", error);
            // A count of 21 is refused, and so are seven numbers after a single name.
            Assert.False(DifficultyAdjustment.TryParseEntries("Skeleton 21".Split(' '), out _, out _));
            Assert.False(DifficultyAdjustment.TryParseEntries("Skeleton 1 1 1 1 1 1 1".Split(' '), out _, out _));

            // One more creature for each armor point passed, up to the entry's maximum; passive animals keep their own health.
            entries[0].BaseHealth = 100f;
            entries[1].IsPassive = true;
            var units = DifficultyAdjustment.GetSpawnTemplates(entries, 60f, 30f, true);
            // The list stops at three skeletons, the entry's maximum count.
            Assert.Equal(new[] { "Skeleton", "Skeleton", "Skeleton", "Boar" }, units.Select(u => u.Name));
            // Health comes from the hit range times 30 (120 to 180), not from the base health of
            // 100.
            Assert.All(units.Take(3), u => Assert.InRange(u.Health, 4f * 30f, 6f * 30f));
            Assert.False(units[3].IsScaled);
        }

        [Fact]
        public void DamageArgumentsAreReadInOrderAndMustAllBeGivenUnlessSkippable()
        {
            var damage = new DamageRanges();
            // From 5, 2 and 1, the physical range comes out as 2 to 5 and the elemental range as 0
            // to 1.
            damage.ReadFromArgs(new[] { "5", "2", "1" }.AsEnumerable().GetEnumerator());
            Assert.Equal(new[] { 2f, 5f, 0f, 1f }, new[] { damage.MinPhysicalDamage, damage.MaxPhysicalDamage, damage.MinElementalDamage, damage.MaxElementalDamage });

            // Two values are too few unless the second argument allows a short list, and even then
            // 201 is refused.
            Assert.False(DamageRanges.IsValidDamage(new[] { "1", "2" }.AsEnumerable().GetEnumerator()));
            Assert.True(DamageRanges.IsValidDamage(new[] { "1", "2" }.AsEnumerable().GetEnumerator(), true));
            Assert.False(DamageRanges.IsValidDamage(new[] { "1", "201" }.AsEnumerable().GetEnumerator(), true));
        }

        [Fact]
        public void TierFollowsThePlayersArmorAndPicksItsValueFromTheList()
        {
            var player = new GameObject("player").AddComponent<Player>();
            var chest = UnityEngine.StandIn.Player.AddPrefab("prefabs/chest").AddComponent<ItemDrop>();
            chest.m_itemData.m_shared.m_armor = 25f;
            Player.m_localPlayer = player;
            try
            {
                // With no armor equipped, the tier is 0 and the first list entry is picked. A
                // single value is returned unchanged, and null gives an empty string.
                Assert.Equal("0", GameProxy.GetCurrentTier());
                Assert.Equal("a", GameProxy.SelectByTier("a|b|c|d", player));
                Assert.Equal("x", GameProxy.SelectByTier("x", player));
                Assert.Equal("", GameProxy.SelectByTier(null, player));

                player.GetInventory().AddItem(chest.gameObject, 1);
                player.GetInventory().GetAllItems()[0].m_equipped = true;
                // With the 25-armor chest equipped the tier is 2, yet the second entry, b, is
                // picked.
                Assert.Equal("2", GameProxy.GetCurrentTier());
                Assert.Equal("b", GameProxy.SelectByTier("a|b|c|d", player));
            }
            finally
            {
                // Removes the player even when an assertion fails.
                UnityEngine.Object.DestroyImmediate(player.gameObject);
            }
        }
    }
}
