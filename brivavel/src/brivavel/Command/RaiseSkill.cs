/*
 * Console command "player_skills" that reads an operation word and a level range and changes the
 * skill values held in the skills manager's list. "all" gives every skill its own random value in
 * the range, while "set", "add" and "dec" draw one value and apply it to one randomly chosen
 * skill. The helpers differ in bounds: adding clamps the result to 1..100, setting caps only at
 * 100, and assigning all skills applies no bounds. Each helper logs instead of acting when the
 * list is null or empty.
 */
using ModHelper;
using System;
using System.Collections.Generic;

namespace brivavel.Command
{
    /// <summary>
    /// Command to change the player's skill levels
    /// </summary>
    internal class RaiseSkill : ModHelper.Interfaces.IConsoleCommand
    {
        public virtual string Id { get; } = "player_skills";

        public virtual bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> args2 = args?.GetEnumerator();
            CommandArgsReader commandArgsReader = Helper.CommandArgsReaderFactory.Reader;

            string parameter = commandArgsReader.ReadString(args2, "all");
            // With the defaults, "all" gets Range(1, 1), which returns 1, so every skill ends at
            // level 1. The upper integer bound is exclusive, so "all 10 20" yields 10 to 19.
            int minLvlArg = commandArgsReader.ReadInt(args2, 1);
            int maxLvlArg = commandArgsReader.ReadInt(args2, minLvlArg);
            int lvl = UnityEngine.Random.Range(minLvlArg, maxLvlArg);
            switch (parameter) 
            {
                case "all":
                    RaiseAllSkills(minLvlArg,maxLvlArg);
                    break;
                case "set":
                    SetRandomSkill(lvl);
                    break;
                case "dec":
                    // "dec" negates the drawn level so the same helper lowers the skill; "dec 5"
                    // subtracts 5.
                    RaiseRandomSkill(-lvl);
                    break;
                case "add":
                    RaiseRandomSkill(lvl);
                    break;
                // Unknown words change nothing and still return true.
                default:
                    break;    
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        /// <summary>
        /// Returns the manager's list itself, so edits to its skills change the live values.
        /// </summary>
        public List<Skill> GetSkillsList() 
        {
            return Helper.Game.SkillsManager.m_Skills;
        }
        /// <summary>
        /// Changes the skill level from lvlMin to lvlMax
        /// </summary>
        /// <param name="lvlMin"></param>
        /// <param name="lvlMax"></param>

        public void RaiseAllSkills(int lvlMin, int lvlMax)
        { 
             List<Skill> list = this.GetSkillsList();
            if (list != null && list.Count > 0)
            {
                foreach (Skill item in list)
                {
                    // Drawn separately for each skill, so skills end at different levels. No clamp
                    // is applied, so "all 150 200" stores values above 100.
                    int randomLvl = UnityEngine.Random.Range(lvlMin, lvlMax);
                    item.m_Value = randomLvl;
                    Helper.LoggerFactory.Logger.Log(string.Format("RaiseAllSkills skill {0} lvl {1}",item.m_Name, item.m_Value));
                }               
            }
            else
            {
                Helper.LoggerFactory.Logger.Log("RaiseAllSkills skill list is empty");
            }
        }

        /// <summary>
        /// Adds a random skill level to the skill.
        /// Can also be negativ to decrese it
        /// </summary>
        /// <param name="lvl"></param>
        public void RaiseRandomSkill(int lvl)
        {
            List<Skill> list = this.GetSkillsList();
            if (list != null && list.Count > 0)
            {
                var randomSkill = UtilityRandom.GetRandomItemFromList<Skill>(list);
                float newLvl = randomSkill.m_Value + lvl;
                // A result at or below zero becomes 1, not 0, and anything at or above 100 becomes
                // 100. For example, value 3 with "dec 5" gives -2, which is stored as 1.
                newLvl = newLvl <= 0f ? 1 : newLvl;
                newLvl = newLvl >= 100f ? 100 : newLvl;
                randomSkill.m_Value = newLvl;
                Helper.LoggerFactory.Logger.Log(string.Format("Raise Random Skill at {0} skill {1} new lvl {2}",lvl, randomSkill.m_Name,randomSkill.m_Value));
                return;
            }
            Helper.LoggerFactory.Logger.Log("RaiseRandomSkill skill list is empty");
        }

        /// <summary>
        /// Set a random skill to the specific value
        /// </summary>
        /// <param name="lvl"></param>
        public void SetRandomSkill(int lvl)
        { 
            List<Skill> list = this.GetSkillsList();
            if (list != null && list.Count > 0)
            {
                var randomSkill = UtilityRandom.GetRandomItemFromList<Skill>(list);
                Helper.LoggerFactory.Logger.Log(string.Format("Set Random Skill at {0} skill {1}",lvl, randomSkill.m_Name));
                // Only the upper bound is applied, so "set -5" stores -5 unchanged.
                randomSkill.m_Value = lvl <= 100 ? lvl : 100;
                return;
            }
            Helper.LoggerFactory.Logger.Log("RaiseRandomSkill skill list is empty");

        }

        /// <summary>
        /// Adds the level to the skill with the given name.
        /// Can be negativ
        /// </summary>
        /// <param name="skillName"></param>
        /// <param name="lvl"></param>
        public void RaiseCurrentSkill(string skillName,int lvl)
        {
            Helper.LoggerFactory.Logger.Log("Add lvl to skill " + skillName);
            List<Skill> list = this.GetSkillsList();
            if (list != null && list.Count > 0)
            {
                foreach (Skill item in list)
                {
                    // Every skill whose name matches is changed. Only the lower bound applies, so
                    // the value can exceed 100.
                    if (item.m_Name == skillName)
                    {
                        float newLvl = item.m_Value + lvl;
                        item.m_Value = newLvl <= 0f ? 1 : newLvl;
                        Helper.LoggerFactory.Logger.Log(string.Format("RaiseAllSkills skill {0} lvl {1}", item.m_Name, item.m_Value));
                    }
                }
            }
        }
    }
}
