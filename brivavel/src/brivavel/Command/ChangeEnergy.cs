/*
 * Reads an operation and a value range from console arguments, picks a random whole number in that
 * range, and adds it to, subtracts it from or assigns it to the player's energy.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Command to change energy in a human body
/// </summary>
namespace brivavel.Command
{
    class ChangeEnergy : IConsoleCommand
    {
        public string Id => "change_energy";

        public bool Execute(IEnumerable<string> args)
        {
            var argValues = args?.GetEnumerator();
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;
            // Arguments are consumed in order from one enumerator: the operation first, then the
            // lower bound, then the upper bound, which falls back to the lower bound.
            var operation = reader.ReadString(argValues, "set"); // add || dec || set
            var minValue = reader.ReadInt(argValues, 100);
            var maxValue = reader.ReadInt(argValues, minValue);
            // Integer Random.Range excludes the upper bound, so "add 10 20" yields 10 to 19, and
            // equal bounds such as the defaults 100 and 100 give exactly 100.
            var randValue = UnityEngine.Random.Range(minValue, maxValue);

            switch (operation)
            {
                case "add":
                    AddEnergy(randValue);
                    break;
                case "dec":
                    AddEnergy(-randValue);
                    break;
                case "set":
                    SetEnergy(randValue);
                    break;
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void AddEnergy(float energy)
        {
            float newEnergy = Game.PlayerCondition.m_Energy + energy;

            Game.PlayerCondition.m_Energy = newEnergy;
        }

        public void SetEnergy(float energy)
        {
            Game.PlayerCondition.m_Energy = energy;
        }
    }
}
