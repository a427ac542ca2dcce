/*
 * Holds one input key down for a set time, reading a duration and then a case-insensitive key name
 * from the command arguments. Each key runs under its own timer id, so several keys can be held
 * together. The finish action releases the key and clears its flag, and ForceEnd finishes the
 * timer of every key ever held through this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModHelper;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Patchers;
using REPO_standalone.Wrappers;
using UnityEngine;
using static REPO_standalone.Services.ServiceProvider;
using Object = System.Object;

namespace REPO_standalone.Commands;

internal class HoldPlayerInput : IRepoStandaloneCommand, IForceEnd
{
	public string Id => "hold_input";
	public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
	/// <summary>
	/// Entries are never removed, so a key whose hold has ended keeps a false flag.
	/// </summary>
	public bool IsActive => isActive.Any(item => item.Value);
	private readonly Dictionary<InputKey, bool> isActive = new Dictionary<InputKey, bool>();

	public bool Execute(IEnumerable<string> args)
	{
		var argsList = new CommandArgsReaderWrapper(args);
		var duration = argsList.ReadFloat();

		var rawKeyName = argsList.ReadString();
		// A name that doesn't parse is logged and returns false before anything is held or
		// scheduled.
		if (!Enum.TryParse<InputKey>(rawKeyName, true, out var key))
		{
			Utils.logger.LogError($"{Id} can't find key for name {rawKeyName}");
			return false;
		}

		isActive[key] = true;
		ChaosInputManager.HoldKey(key);

		// The id joins the command id and the key, for example "hold_input_Forward", which keeps
		// each key's timer apart.
		inst.scheduleManager.AppendTimerTask(new TimerTaskData
		{
			id = GetTimerKey(key),
			durationInSec = duration,
			finishAction = () => {
				isActive[key] = false;
				ChaosInputManager.UnholdKey(key);
				Utils.logger.LogInfo($"{Id} ends");
			}
		}, false);

		return true;
	}

	string GetTimerKey(InputKey key) => $"{Id}_{key}";

	public void ForceEnd()
	{
		// The key list is copied before looping, because each finish action writes into isActive.
		foreach(var key in isActive.Keys.ToList())
		{
			inst.scheduleManager.FinishImmediatlyTimerTask(GetTimerKey(key));
		}
	}
}
