/*
 * Changes the player's protein nutrition value from a console command: the first argument picks
 * add, dec or set, and the next two give the bounds of a random whole amount.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Command to change proteins in a human body
/// </summary>
namespace brivavel.Command
{
    class ChangeProt : IConsoleCommand
    {
        public string Id => "change_prot";

        public bool Execute(IEnumerable<string> args)
        {
            var argValues = args?.GetEnumerator();
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;
            var operation = reader.ReadString(argValues, "set"); // add || dec || set
            var minValue = reader.ReadInt(argValues, 100);
            // The upper bound defaults to the lower one, so a single number such as "add 30" makes
            // the range 30 to 30 and adds exactly 30.
            var maxValue = reader.ReadInt(argValues, minValue);
            var randValue = UnityEngine.Random.Range(minValue, maxValue);

            switch (operation)
            {
                case "add":
                    AddProt(randValue);
                    break;
                case "dec":
                    // "dec" reuses the add path with a negated amount, so "dec 20" subtracts 20;
                    // no lower limit is applied here.
                    AddProt(-randValue);
                    break;
                case "set":
                    SetProt(randValue);
                    break;
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void AddProt(float prot)
        {
            float newProt = Game.PlayerCondition.m_NutritionProteins + prot;

            Game.PlayerCondition.m_NutritionProteins = newProt;
        }

        public void SetProt(float prot)
        {
            Game.PlayerCondition.m_NutritionProteins = prot;
        }
    }
}
