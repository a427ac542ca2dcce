/*
 * Gives other code reflective access to TraitManager's private lists of active trait objects and
 * trait types. It also exposes the private InstantiateTrait method, using Harmony's AccessTools
 * and Traverse.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace brivavel.Patch
{
    [HarmonyPatch(typeof(TraitManager))]
    public class TraitManagerPatch
    {
        public static readonly AccessTools.FieldRef<TraitManager, List<BaseTrait>> activeTraits =
            AccessTools.FieldRefAccess<TraitManager, List<BaseTrait>>("m_activeTraitsList");

        public static readonly AccessTools.FieldRef<TraitManager, List<TraitType>> activeTraitTypes =
            AccessTools.FieldRefAccess<TraitManager, List<TraitType>>("m_activeTraitTypeList");

        public static void CallInstantiateTrait(TraitType traitType, bool isFirstTrait)
        {
            // isFirstTrait is passed through unchanged, and TraitService always passes true.
            Traverse.Create(TraitManager.Instance).Method("InstantiateTrait", new object[] { traitType, isFirstTrait }).GetValue();
        }
    }
}
