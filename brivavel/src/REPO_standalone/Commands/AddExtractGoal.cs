/*
 * Raises or lowers the current extraction point's haul goal by a whole-number offset from the
 * first argument. It uses Harmony Traverse to read the RoundDirector's private goal field and to
 * call the extraction point's HaulGoalSet method.
 */
using System.Collections.Generic;
using HarmonyLib;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class AddExtractGoal : IRepoStandaloneCommand, INetworkCommand
{
    public string Id => "add_extract_goal";

    public bool Execute(IEnumerable<string> args)
    {
        CommandArgsReaderWrapper wrapper = new CommandArgsReaderWrapper(args);
        int newTarget = wrapper.ReadInt(0);

        Traverse roundDirTraverse = Traverse.Create(RoundDirector.instance);
        int currentExtractHaulGoal = roundDirTraverse.Field<int>("extractionHaulGoal").Value;
        // The new goal is the current goal plus the offset, floored at 1. For example, a goal of 5
        // with offset -10 gives 1, not -5.
        int diff = Mathf.Max(1, currentExtractHaulGoal + newTarget);
        
        Traverse epCurrentTraverse = Traverse.Create(roundDirTraverse.Field<ExtractionPoint>("extractionPointCurrent").Value);
        epCurrentTraverse.Method("HaulGoalSet", diff).GetValue();
        return true;
    }

    public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer) => Execute(args);
    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
