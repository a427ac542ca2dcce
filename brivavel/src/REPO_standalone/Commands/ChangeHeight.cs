/*
 * Command registered under the id change_height whose Execute returns true without reading its
 * arguments or touching any game state.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Services;
using REPO_standalone.Wrappers;
using UnityEngine;

namespace REPO_standalone.Commands;

internal class ChangeHeight : IRepoStandaloneCommand
{
    public string Id => "change_height";

    /// <summary>
    /// IsActive can be set only from inside this class.
    /// </summary>
    public bool IsActive { get; private set; }
    private Vector3 basePlayerScale;
    private int sizeTriggerCount = 0;

    public bool Execute(IEnumerable<string> args)
    {
        return true;
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
