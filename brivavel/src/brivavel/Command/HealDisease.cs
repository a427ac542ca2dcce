/*
 * Heals the player's diseases on command by zeroing dirtiness and then asking the diseases module
 * to heal everything, ignoring any arguments.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;

/// <summary>
/// Command to heal all player diseases
/// </summary>
namespace brivavel.Command
{
    class HealDisease : IConsoleCommand
    {
        public string Id => "heal_all_diseases";

        public bool Execute(IEnumerable<string> args)
        {
            // Arguments are ignored; the heal runs on every call and the command always reports
            // success.
            HealAllDiseases();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void HealAllDiseases()
        {
            PlayerConditionModule playerCondition = PlayerConditionModule.Get();
            playerCondition.m_Dirtiness = 0f;
            Game.Diseases.HealAllDiseases();
            LoggerFactory.Logger.Log("All diseases are healed");
        }
    }
}
