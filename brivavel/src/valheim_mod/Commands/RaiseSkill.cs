/*
 * Raises player skills by a level amount: one named skill, one random skill, or all of them.
 * Execute reads the skill parameter, defaulting to "random", and the level, defaulting to 1. It
 * then either sends both through the bft_RaiseSkill RPC or calls SwitchFunc locally. SwitchFunc
 * handles the two reserved words and otherwise treats the parameter as a skill name. The random
 * and all paths read the current player's skill list and fall back to raising Run when that list
 * is empty.
 */
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valheim_mod.Commands
{
    public class RaiseSkill : IConsoleCommand
    {
        /// <summary>
        /// Reserved argument values; they must not match any entry in skillList, or that skill
        /// could never be named directly.
        /// </summary>
        private const string randomSkill = "random";
        private const string allSkills = "all";
        public static RaiseSkill sharedInstance;

        public string Id => "player_addskill";

        /// <summary>
        /// Skill names accepted by validation besides the two reserved words. Array Contains uses
        /// default string equality, so the match is exact and case-sensitive.
        /// </summary>
        private readonly string[] skillList = new string[]
        {
            "Swords"          
            ,"Knives"          
            ,"Clubs"           
            ,"Polearms"        
            ,"Spears"          
            ,"Blocking"        
            ,"Axes"            
            ,"Bows"            
            ,"ElementalMagic"  
            ,"BloodMagic"      
            ,"Unarmed"         
            ,"Pickaxes"        
            ,"WoodCutting"   
            ,"Crossbows"     
            ,"Jump"          
            ,"Sneak"         
            ,"Run"           
            ,"Swim"          
            ,"Fishing"       
            ,"Cooking"       
            ,"Farming"       
            ,"Crafting"      
            ,"Dodge"         
            ,"Ride"          
        };

        public RaiseSkill()
        {
            sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argsEnumerator = args?.GetEnumerator();
            // With no arguments, the command raises one random skill by one level.
            string skillParam = CommandsArgsReader.ReadString(argsEnumerator, randomSkill);
            int lvl = CommandsArgsReader.ReadInt(argsEnumerator, 1);

            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZPackage package = new ZPackage();
                package.Write(skillParam);
                package.Write(lvl);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_RaiseSkill", package);
            }
            else
            {
                SwitchFunc(skillParam, lvl);
            }           

            return true;
        }
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            // Only the first argument is validated here; the level argument is not checked.
            return CommandsValidator.IsValidString(args?.GetEnumerator(), name => name == randomSkill || name == allSkills || skillList.Contains(name), false);
        }

        public void SwitchFunc(string skillParam, int lvl)
        {
            // Any string other than the two reserved words goes unchanged to RaiseCurrentSkill.
            switch (skillParam)
            {
                case randomSkill:
                    RaiseRandomSkill(lvl);
                    return;
                case allSkills:
                    RaiseAllSkills(lvl);
                    return;
                default:
                    RaiseCurrentSkill(skillParam, lvl);
                    return;
            }
        }

        /// <summary>
        /// Builds names from the enum value of each entry in the current player's skill list, using
        /// ToString, so the names are spelled as the enum members.
        /// </summary>
        public List<string> GetAvailableSkills()
        {
            List<Skills.Skill> skills = GameProxy.CurrentPlayer.GetSkills().GetSkillList();

            List<string> resultSkillList = new List<string>();

            for (int i = 0; i < skills.Count; i++)
            {
                string skillName = skills[i].m_info.m_skill.ToString();
                resultSkillList.Add(skillName);
            }

            return resultSkillList;
        }

        public void RaiseAllSkills(int lvl)
        {
            List<string> skills = GetAvailableSkills();

            // A player with no skill entries falls through to raising Run, so the command still
            // has an effect.
            if (skills != null && skills.Count > 0)
            {
                foreach (string skillName in skills)
                {
                    LoggerFactory.Logger.Log("RaiseAllSkills skill " + skillName);

                    GameProxy.CurrentPlayer.GetSkills().CheatRaiseSkill(skillName, lvl, true);
                }
            }
            else
            {
                LoggerFactory.Logger.Log("RaiseAllSkills skill list is empty raise Run");

                GameProxy.CurrentPlayer.GetSkills().CheatRaiseSkill("Run", lvl, true);
            }
        }

        public void RaiseRandomSkill(int lvl)
        {
            List<string> skills = GetAvailableSkills();

            if (skills != null && skills.Count > 0)
            {
                string skillName = UtilityRandom.GetRandomItemFromList(skills);
                LoggerFactory.Logger.Log("RaiseRandomSkill skill " + skillName);

                GameProxy.CurrentPlayer.GetSkills().CheatRaiseSkill(skillName, lvl, true);
            }
            else
            {
                LoggerFactory.Logger.Log("RaiseRandomSkill skill list is empty raise Run");

                GameProxy.CurrentPlayer.GetSkills().CheatRaiseSkill("Run", lvl, true);
            }
        }

        public void RaiseCurrentSkill(string skill, int lvl)
        {
            LoggerFactory.Logger.Log("Add 1 lvl to skill " + skill);

            // The name is not checked again here; when the call arrives through the RPC, it
            // depends on validation done where the command was issued.
            GameProxy.CurrentPlayer.GetSkills().CheatRaiseSkill(skill, lvl, true);
        }
    }
}
