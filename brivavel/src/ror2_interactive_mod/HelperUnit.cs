/*
 * Spawns AI characters and resolves user-supplied names to body or master prefab names. SpawnUnit
 * instantiates a master prefab and spawns it on the network, then creates its body. It can make
 * the unit elite with extra health and damage items, and sets death rewards scaled by run
 * difficulty. It can also remove the AI and change the team. GetBodyName and GetMasterName share
 * one matching rule: a number picks the catalog entry at that position, otherwise a name matches
 * with or without its type suffix. Both return an empty string when nothing matches.
 */
using ModHelper;
using RoR2;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace ror2_interactive_mod
{
    internal class HelperUnit
    {
        /// <summary>
        /// spawn new enemy
        /// </summary>
        /// <param name="pos">position on map</param>
        /// <param name="unitPrefab">unit type, CharacterMaster.prefab</param>
        /// <param name="eliteIndex">elite benefits</param>
        public static void SpawnUnit(Vector3 pos, GameObject unitPrefab, EliteIndex eliteIndex, TeamIndex teamIndex = TeamIndex.Monster, bool braindead = false)
        {
            try
            {
                // Order of steps: the master is spawned on the network before SpawnBody creates
                // its body. The body exists before the reward and team steps below read it.
                var unit = GameObject.Instantiate(unitPrefab, pos, Quaternion.identity);
                var unitBody = unit.GetComponent<CharacterMaster>();
                NetworkServer.Spawn(unit);
                unitBody.SpawnBody(pos, Quaternion.identity);
                if (eliteIndex != EliteIndex.None) { 
                    // Elite status is applied by putting the elite's equipment in the unit's slot.
                    unitBody.inventory.SetEquipmentIndex(EliteCatalog.GetEliteDef(eliteIndex).eliteEquipmentDef.equipmentIndex);

                    var tierDef = Tools.GetTierDef(eliteIndex);
                    // Only the tier's first elite type is read. Each coefficient is multiplied by
                    // 10, rounded and used as a stack count. Example: a healthBoostCoefficient of
                    // 4 gives 40 BoostHp; a null elite entry falls back to 1, giving 10.
                    if (tierDef?.eliteTypes?.Length > 0)
                    {
                        var eliteData = tierDef.eliteTypes[0];
                        float val = (eliteData?.healthBoostCoefficient ?? 1f) * 10f;
                        Tools.Logger.LogDebugInfo(string.Format("healthBoostCoefficient {0}", eliteData?.healthBoostCoefficient));
                        unitBody.inventory.GiveItem(RoR2Content.Items.BoostHp, Mathf.RoundToInt(val));

                        val = (eliteData?.damageBoostCoefficient ?? 1f) * 10f;
                        Tools.Logger.LogDebugInfo(string.Format("damageBoostCoefficient {0}", eliteData?.damageBoostCoefficient));
                        unitBody.inventory.GiveItem(RoR2Content.Items.BoostDamage, Mathf.RoundToInt(val));
                    }
                }

                var unitObject = unitBody.GetBodyObject();
                var unitRewards = unitObject.GetComponent<DeathRewards>();
                if (unitRewards == null)
                {
                    Tools.Log("add rewards");
                    unitRewards = unitObject.AddComponent<DeathRewards>();
                }
                // Rewards scale with difficulty, the uint cast truncates, and each reward is
                // floored at 3. Example: a coefficient of 5 gives exp 0.4*5 = 2, which is raised
                // to 3, and gold 0.8*5 = 4.
                unitRewards.expReward = (uint)(0.4f * Run.instance.compensatedDifficultyCoefficient);
                if (unitRewards.expReward < 3)
                {
                    unitRewards.expReward = 3;
                }

                unitRewards.goldReward = (uint)(0.8f * Run.instance.compensatedDifficultyCoefficient);
                if (unitRewards.goldReward < 3)
                {
                    unitRewards.goldReward = 3;
                }
                if (braindead)
                {
                    // Destroys the master's BaseAI component so no AI logic drives the unit.
                    UnityEngine.Object.Destroy(unitBody.GetComponent<RoR2.CharacterAI.BaseAI>());
                }

                // Only values from None up to, but not including, Count are applied. They are set
                // on both the master and its body's team component.
                if (teamIndex >= TeamIndex.None && teamIndex < TeamIndex.Count)
                {
                    unitBody.teamIndex = teamIndex;
                    unitBody.GetBody().teamComponent.teamIndex = teamIndex;
                }
                
            }
            catch (Exception ex)
            {
                Tools.Log(string.Format("SpawnUnit error: {0}", ex));
            }
        }

        /// <summary>
        /// get name of CharacterBody.prefab
        /// </summary>
        public static string GetBodyName(string name)
        {
            if (name == null)
            {
                Tools.Log("GetBodyName error: incorrect name " + name);
                return string.Empty;
            }

            try
            {
                // numPos also counts skipped null entries, so a numeric lookup uses the raw
                // catalog position, not the count of valid entries.
                int numPos = 0;
                foreach (var res in BodyCatalog.allBodyPrefabBodyBodyComponents)
                {
                    if (res == null || res.name == null)
                    {
                        numPos++;
                        continue;
                    }

                    //by num
                    if ((int.TryParse(name, out int parsedNum) && parsedNum == numPos) ||
                        //by prefab name
                        res.name.Equals(name, StringComparison.InvariantCultureIgnoreCase) ||
                        //by prefab name without 'Body'
                        res.name.ToLower().Replace("body", string.Empty).Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return res.name;
                    }
                    numPos++;
                }
            }
            catch (Exception ex)
            {
                Tools.Log(string.Format("GetBodyName error: {0}", ex));
            }

            return string.Empty;
        }

        /// <summary>
        /// get name of CharacterMaster.prefab
        /// </summary>
        public static string GetMasterName(string name)
        {
            if (name == null)
            {
                Tools.Log("GetMasterName error: incorrect name");
                return string.Empty;
            }

            try
            {
                int numPos = 0;
                // A null catalog list is logged and reported as no match.
                var list = MasterCatalog.allAiMasters;
                if (list == null)
                {
                    Tools.Log("GetMasterName error: MasterCatalog.allAiMasters");
                    return string.Empty;
                }
                foreach (var res in list)
                {
                    if (res == null || res.name == null)
                    {
                        numPos++;
                        continue;
                    }
                    //by num
                    if ((int.TryParse(name, out int parsedNum) && parsedNum == numPos) ||
                        //by prefab name
                        res.name.Equals(name, StringComparison.InvariantCultureIgnoreCase) ||
                        //by prefab name without 'Master'
                        res.name.ToLower().Replace("master", string.Empty).Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return res.name;
                    }
                    numPos++;
                }
            }
            catch (Exception ex)
            {
                Tools.Log(string.Format("GetMasterName error: {0}", ex));
            }
            return string.Empty;
        }
    }
}
