/*
 * Console command change_carb that reads an operation and a min/max range, draws one random
 * integer from that range, and then adds it to, subtracts it from or sets the player's
 * carbohydrate nutrition value.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace brivavel.Command
{
    internal class ChangeCarb : IConsoleCommand
    {
        public string Id => "change_carb";
        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argsIter = args?.GetEnumerator();

            CommandArgsReader reader = Helper.CommandArgsReaderFactory.Reader;
            string type = reader.ReadString(argsIter, "set");
            int min = reader.ReadInt(argsIter, 100);
            // The upper bound defaults to the lower one, so "change_carb add 50" gives exactly 50.
            int max = reader.ReadInt(argsIter, min);

            // Unity's integer Random.Range excludes the upper bound, so "add 10 20" yields a value
            // from 10 through 19.
            int amount = Random.Range(min, max);

            // An unrecognised operation matches no case and changes nothing, yet Execute still
            // returns true.
            switch (type)
            {
                case "add":
                    AddCarb(amount);
                    break;
                case "dec":
                    AddCarb(-amount);
                    break;
                case "set":
                    SetCarb(amount);
                    break;
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void AddCarb(float carb)
        {
            var currentCarb = Helper.Game.PlayerCondition.m_NutritionCarbo;
            Helper.Game.PlayerCondition.m_NutritionCarbo = currentCarb + carb;
        }

        public void SetCarb(float carb)
        {
            Helper.Game.PlayerCondition.m_NutritionCarbo = carb;
        }

    }
}
