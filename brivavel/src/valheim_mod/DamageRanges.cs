/*
 * Holds a physical and an elemental damage range, read from up to four consecutive command
 * arguments in that order. The static validators check the same four positions as floats in
 * 0..200. Reading orders each pair so that the min is never above the max.
 */
using System;
using System.Collections.Generic;

namespace valheim_mod
{
    public class DamageRanges
    {
        public float MinPhysicalDamage { get; set; }
        public float MaxPhysicalDamage { get; set; }
        public float MinElementalDamage { get; set; }
        public float MaxElementalDamage { get; set; }

        public void ReadFromArgs(IEnumerator<string> argsEnumerator)
        {
            ReadPhysicalDamageFromArgs(argsEnumerator);
            ReadElementalDamageFromArgs(argsEnumerator);
        }

        public void ReadPhysicalDamageFromArgs(IEnumerator<string> argsEnumerator)
        {
            // physical damage min/max
            float margMinPhysicalDamage = CommandsArgsReader.ReadFloat(argsEnumerator, 1f);
            float margMaxPhysicalDamage = CommandsArgsReader.ReadFloat(argsEnumerator, 1f);
            // Ordering the pair means "5 2" gives 2..5; a missing second value defaults to 1, so
            // "5" alone gives 1..5.
            MinPhysicalDamage = Math.Min(margMinPhysicalDamage, margMaxPhysicalDamage);
            MaxPhysicalDamage = Math.Max(margMinPhysicalDamage, margMaxPhysicalDamage);
        }

        public void ReadElementalDamageFromArgs(IEnumerator<string> argsEnumerator)
        {
            // elemental damage min/max
            float margMinElementalDamage = CommandsArgsReader.ReadFloat(argsEnumerator, 0f);
            float margMaxElementalDamage = CommandsArgsReader.ReadFloat(argsEnumerator, 0f);
            // Elemental values default to 0, so omitting both leaves a 0..0 range, and "3" alone
            // gives 0..3.
            MinElementalDamage = Math.Min(margMinElementalDamage, margMaxElementalDamage);
            MaxElementalDamage = Math.Max(margMinElementalDamage, margMaxElementalDamage);
        }

        private static bool IsValidPair(IEnumerator<string> argsEnumerator, bool isSkippable)
        {
            // The check stops at the first failing value, so the second is not consumed; both
            // bounds are inclusive, and a non-numeric token fails.
            return CommandsValidator.IsValidFloat(argsEnumerator, minValue: 0f, maxValue: 200f, isSkippable) &&
                CommandsValidator.IsValidFloat(argsEnumerator, minValue: 0f, maxValue: 200f, isSkippable);
        }

        public static bool IsValidPhysicalDamage(IEnumerator<string> argsEnumerator, bool isSkippable)
        {
            return IsValidPair(argsEnumerator, isSkippable);
        }

        public static bool IsValidElementalDamage(IEnumerator<string> argsEnumerator, bool isSkippable)
        {
            return IsValidPair(argsEnumerator, isSkippable);
        }

        public static bool IsValidDamage(IEnumerator<string> argsEnumerator, bool isSkippable = false)
        {
            // The physical pair is checked before the elemental pair on the same enumerator, which
            // is the order ReadFromArgs consumes them in.
            return IsValidPhysicalDamage(argsEnumerator, isSkippable) && IsValidElementalDamage(argsEnumerator, isSkippable);
        }
    }
}
