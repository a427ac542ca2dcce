/*
 * Applies a condition named by a ConsumeEffect enum value to the player by adding, subtracting or
 * setting a randomly chosen level. Execute reads the name, the operation and the level bounds in
 * that order. AddState falls back to SetState when the condition is not yet active, and both route
 * DirtSickness through the dirtiness value, which CalcDirt converts from a level. Other conditions
 * go through the diseases module directly.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Command
{
    /// <summary>
    /// Command to set or add some state: Dirty, rads, cold, diseases
    /// </summary>
    class PlayerState : IConsoleCommand
    {
        public string Id => "player_state";

        public bool Execute(IEnumerable<string> args)
        {
            var argValues = args?.GetEnumerator();
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;
            string stateName = reader.ReadString(argValues, "DirtSickness"); // ConsumeEffect
            var operation = reader.ReadString(argValues, "set"); // add || dec || set
            var minValue = reader.ReadInt(argValues, 100); // 1 - 5
            var maxValue = reader.ReadInt(argValues, minValue);
            // As in the other commands, integer Random.Range excludes the upper bound, so
            // "DirtSickness add 1 3" picks level 1 or 2, and equal bounds give that exact level.
            var randValue = UnityEngine.Random.Range(minValue, maxValue);

            switch (operation)
            {
                case "add":
                    AddState(stateName, randValue);
                    break;
                case "dec":
                    AddState(stateName, -randValue);
                    break;
                case "set":
                    SetState(stateName, randValue);
                    break;
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        /// <summary>
        /// Calculate dirty level with specified dirty state
        /// </summary>
        /// <param name="stateLvl"></param>
        /// <returns></returns>
        private float CalcDirt(int stateLvl)
        {
            Disease state = Game.Diseases.GetDisease(Enums.ConsumeEffect.DirtSickness);
            // Each level is worth an equal share of the maximum dirtiness; with a maximum of 100
            // and a max level of 5, level 2 gives 2 * 20 = 40.
            float lvlStateDirt = stateLvl * (PlayerConditionModule.Get().m_MaxDirtiness / state.m_MaxLevel);

            LoggerFactory.Logger.Log(string.Format("CalcDirt m_MaxDirtiness {0} m_MaxLevel {1}", PlayerConditionModule.Get().m_MaxDirtiness, state.m_MaxLevel));
            return lvlStateDirt;
        }

        /// <summary>
        /// Increase state level
        /// </summary>
        /// <param name="state"></param>
        /// <param name="stateLvl"></param>
        public void AddState(string state, int stateLvl)
        {
            LoggerFactory.Logger.Log(string.Format("AddState {0} lvl {1}", state, stateLvl));
            // Enum.Parse is case-sensitive and throws ArgumentException for a name not in
            // ConsumeEffect, so a bad name changes nothing.
            var consumeState = (Enums.ConsumeEffect)Enum.Parse((typeof(Enums.ConsumeEffect)), state);
            Disease diseaseState = Game.Diseases.GetDisease(consumeState);

            if (diseaseState.IsActive())
            {
                LoggerFactory.Logger.Log("AddState disease are active");
                if(state == "DirtSickness")
                {
                    // For an active DirtSickness the level is turned into extra dirtiness rather
                    // than raising the disease level directly.
                    PlayerConditionModule.Get().m_Dirtiness += CalcDirt(stateLvl);
                }
                else
                {
                    diseaseState.IncreaseLevel(stateLvl);
                }
            }
            else
            {
                LoggerFactory.Logger.Log("AddState disease not active");
                // A negative level from "dec" on an inactive condition is ignored, so decreasing
                // never starts a condition.
                if (stateLvl >= 0)
                {
                    SetState(state, stateLvl);
                }
            }
        }

        /// <summary>
        /// Set specific state level
        /// </summary>
        /// <param name="state"></param>
        /// <param name="stateLvl"></param>
        public void SetState(string state, int stateLvl)
        {
            LoggerFactory.Logger.Log(string.Format("SetState {0} lvl {1}", state, stateLvl));
            var consumeState = (Enums.ConsumeEffect)Enum.Parse((typeof(Enums.ConsumeEffect)), state);

            if (state == "DirtSickness")
            {
                // DirtSickness is set through the dirtiness level, so it's handled separately
                PlayerDiseasesModule.Get().RequestDisease(Enums.ConsumeEffect.DirtSickness, 0.0f, 0, 0);
                PlayerConditionModule.Get().m_Dirtiness = CalcDirt(stateLvl);
            }
            else
            {
                // The level goes into RequestDisease's third argument, the same position where the
                // DirtSickness branch above passes 0.
                Game.Diseases.RequestDisease(consumeState, 0.0f, stateLvl, 0);
            }
        }
    }
}
