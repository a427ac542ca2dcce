/*
 * Swaps the player's movement directions for a duration by applying binding overrides to the
 * Forward input action, taken from InputManager's private inputActions dictionary. The bindings
 * named up and down trade paths, and so do left and right. Execute queues a timer keyed by Id
 * before it shuffles, and the timer's finish action clears those overrides and IsActive. ForceEnd
 * finishes the timer early through the same path. If the action dictionary can't be reached,
 * Execute returns false, but the timer has already been queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using ModHelper;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using UnityEngine;
using UnityEngine.InputSystem;
using static REPO_standalone.Services.ServiceProvider;
using Object = System.Object;

namespace REPO_standalone.Commands;

internal class ShufflePlayerMovement : 
    IRepoStandaloneCommand, IForceEnd
{
    public string Id => "shuffle_player_movement";
    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
    public bool IsActive { get; private set; } = false;
    /// <summary>
    /// These are the binding names looked up on the Forward action. Their order matters, because
    /// ShuffleBinds pairs index 0 with 1 and index 2 with 3.
    /// </summary>
    private readonly string[] ways = { "up", "down", "left", "right" };

    public bool Execute(IEnumerable<string> args)
    {
        var wrapper = new CommandArgsReaderWrapper(args);
        var duration = wrapper.ReadFloat();

        inst.scheduleManager.AppendTimerTask(new TimerTaskData
        {
            id = Id,
            durationInSec = duration,
            finishAction = () => {
                IsActive = false;
                RestoreInput();
                Utils.logger.LogInfo($"{Id} ends");
            }
        }, false);

        // IsActive is set only when the overrides were applied.
        var result = ShuffleBinds();
        if (result)
        {
            IsActive = true;
        }

        return result;
    }

    /// <summary>
    /// Reaches the private field through Traverse. Any missing step logs and returns null, which
    /// both callers treat as failure.
    /// </summary>
    Dictionary<InputKey, InputAction> GetInputActions()
    {

        var inputManager = InputManager.instance;
        if (inputManager == null)
        {
            Utils.logger.LogError($"{Id}->RestoreInput->InputManager null");
            return null;
        }
        var actions = Traverse.Create(inputManager).Field("inputActions");
        if (actions == null)
        {
            Utils.logger.LogError($"{Id}->RestoreInput->InputManager->inputActions null");
            return null;
        }

        var dict =  actions.GetValue<Dictionary<InputKey, InputAction>>();
        if (dict == null)
        {
            Utils.logger.LogError($"{Id}->RestoreInput->InputManager->inputActions value null");
            return null;
        }

        return dict;
    }

    bool ShuffleBinds()
    {
        var actions = GetInputActions();
        if (actions == null)
        {
            return false;
        }

        // The dictionary indexer throws KeyNotFoundException if there is no Forward entry.
        var forwardAction = actions[InputKey.Forward];
        // InputBinding is a struct, so the array holds copies. A slot whose name isn't found stays
        // a default binding, and a later binding with the same name replaces an earlier one.
        InputBinding[] forBinds = new InputBinding[4];
        foreach(var bind in forwardAction.bindings.Where(b=>ways.Contains(b.name)))
        {
            if(ways[0] == bind.name)
            {
                forBinds[0] = bind;
            }
            else if (ways[1] == bind.name)
            {
                forBinds[1] = bind;
            }
            else if (ways[2] == bind.name)
            {
                forBinds[2] = bind;
            }
            else if (ways[3] == bind.name)
            {
                forBinds[3] = bind;
            }
        }
        // Up trades paths with down, and left trades paths with right.
        SwapBinds(forwardAction, forBinds[0], forBinds[1]);
        SwapBinds(forwardAction, forBinds[2], forBinds[3]);

        return true;
    }

    /// <summary>
    /// The overrides are set on struct copies and then applied back to the action. Each copy takes
    /// the other's path rather than its effectivePath, so running Execute again applies the same
    /// swap instead of flipping it back.
    /// </summary>
    void SwapBinds(InputAction action, InputBinding bind1, InputBinding bind2)
    {
        Utils.logger.LogInfo($"rebind {bind1.name} from {bind1.path} to {bind2.path}");
        Utils.logger.LogInfo($"rebind {bind2.name} from {bind2.path} to {bind1.path}");

        bind1.overridePath = bind2.path;
        bind2.overridePath = bind1.path;

        action.ApplyBindingOverride(bind1);
        action.ApplyBindingOverride(bind2);
    }

    void RestoreInput()
    {
        var actions = GetInputActions();
        if (actions == null)
        {
            return;
        }

        var forwardAction = actions[InputKey.Forward];

        // The matching bindings are copied into an array before any override is cleared.
        foreach(var item in forwardAction.bindings.Where(b=>ways.Contains(b.name)).ToArray())
        {
            var bind = item;
            // A null overridePath removes the override, so the binding falls back to its own path.
            bind.overridePath = null;
            Utils.logger.LogInfo($"reset bind {bind.name} to {bind.path}");
            forwardAction.ApplyBindingOverride(bind);
        }
    }

    public void ForceEnd()
    {
        inst.scheduleManager.FinishImmediatlyTimerTask(Id);
    }
}
