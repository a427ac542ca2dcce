/*
 * Scales the current extraction point's haul goal by a factor from the first argument. It reads
 * the RoundDirector's private goal through Traverse and applies the result through the extraction
 * point's HaulGoalSet.
 */
using System.Collections.Generic;
using HarmonyLib;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class ChangeExtractGoalPercents : IRepoStandaloneCommand, INetworkCommand
{
    public string Id => "change_extract_goal_percents";

    public bool Execute(IEnumerable<string> args)
    {
        CommandArgsReaderWrapper wrapper = new CommandArgsReaderWrapper(args);
        float percents = wrapper.ReadFloat(0);

        Traverse roundDirTraverse = Traverse.Create(RoundDirector.instance);
        int currentExtractHaulGoal = roundDirTraverse.Field<int>("extractionHaulGoal").Value;
        // The factor is a multiplier, not a percentage: a goal of 1000 with 0.5 gives 500. The int
        // cast truncates toward zero and the result is floored at 1, so a factor of 0 or a
        // negative factor yields 1.
        int diff = Mathf.Max(1, (int)(currentExtractHaulGoal * percents));

        Traverse epCurrentTraverse = Traverse.Create(roundDirTraverse.Field<ExtractionPoint>("extractionPointCurrent").Value);
        epCurrentTraverse.Method("HaulGoalSet", diff).GetValue();
        return true;
    }

    public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer) => Execute(args);
    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
