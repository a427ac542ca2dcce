using ModHelper;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Command
{
    internal class ChangeHydration : ModHelper.Interfaces.IConsoleCommand
    {
        public virtual string Id { get; } = "change_hydration";
        /// <summary>
        /// Arguments are the mode (default "set"), the minimum (default 100) and the maximum
        /// (defaults to the minimum), so a bare command sets hydration to 100. The maximum is
        /// exclusive when the bounds differ.
        /// </summary>
        public virtual bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> args2 = args?.GetEnumerator();
            CommandArgsReader commandArgsReader = Helper.CommandArgsReaderFactory.Reader;
            string parameter = commandArgsReader.ReadString(args2, "set");
            int minLvlArg = commandArgsReader.ReadInt(args2, 100);
            int maxLvlArg = commandArgsReader.ReadInt(args2, minLvlArg);
            int hydrationLvl = UnityEngine.Random.Range(minLvlArg, maxLvlArg);

            switch (parameter)
            {
                case "add":
                    this.AddHydration(hydrationLvl);
                    break;
                case "dec":
                    this.AddHydration(-hydrationLvl);
                    break;
                case "set":
                    this.SetHydration(hydrationLvl);
                    break;
                default:
                    break;
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void AddHydration(int hydration) 
        {
            // No clamping is done, so the sum is written as is, including negative results.
            float newLvl = Helper.Game.PlayerCondition.m_Hydration + hydration;
            Helper.Game.PlayerCondition.m_Hydration = newLvl;
        }

        public void SetHydration(int hydration) 
        {
            Helper.Game.PlayerCondition.m_Hydration = hydration;
        }

    }
}
