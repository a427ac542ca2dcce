/*
 * Console command "change_sanity" that draws one random level from a given range and uses an
 * operation word to add it to, subtract it from or assign it to the player's sanity.
 */
using System;
using System.Collections.Generic;
using ModHelper;

namespace brivavel.Command
{
    internal class ChangeSanity : ModHelper.Interfaces.IConsoleCommand
    {
        public virtual string Id { get; } = "change_sanity";
        public virtual bool Execute(IEnumerable<string> args)
        {
           IEnumerator<string> args2 = args?.GetEnumerator();
            CommandArgsReader commandArgsReader = Helper.CommandArgsReaderFactory.Reader;
            string parameter = commandArgsReader.ReadString(args2,"set");
            // Both bounds default so that "set" alone gives Range(100, 100), which returns 100.
            // With two integers the upper bound is exclusive, so "add 5 10" adds 5 to 9.
            int minLvlArg = commandArgsReader.ReadInt(args2, 100);
            int maxLvlArg = commandArgsReader.ReadInt(args2, minLvlArg);
            int hydrationLvl = UnityEngine.Random.Range(minLvlArg, maxLvlArg);

            switch (parameter) 
            {
                case "add":
                    this.AddSanity(hydrationLvl);
                    break;
                case "dec":
                    this.AddSanity(-hydrationLvl);
                    break;
                case "set":
                    this.SetSanity(hydrationLvl);
                    break;
                // Unknown operation words change nothing, yet the command still returns true.
                default:
                    break;
            }
            return true;
        }
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void AddSanity(int sanity)
        { 
            // No bounds are applied here, so "dec" can push sanity below zero.
            int newLvl = Helper.Game.PlayerCondition.m_Sanity + sanity;
            Helper.Game.PlayerCondition.m_Sanity = newLvl;
        }

        public void SetSanity(int sanity)
        {
            // A value of exactly 100 goes through the sanity module's reset and returns early. Any
            // other value is written straight to the condition field.
            if (sanity == 100)
            {
                Helper.Game.PlayerSanityModule.ResetSanity();
                Helper.LoggerFactory.Logger.Log("SetSanity ResetSanity");
                return;
            }
 
            Helper.Game.PlayerCondition.m_Sanity = sanity;
            if (sanity > Helper.Game.PlayerSanityModule.GetAIHallucinationsSanityLevel())
            {
                Helper.LoggerFactory.Logger.Log("sanity > AIHallucinationsSanityLevel");
            }
        }
    }
}
