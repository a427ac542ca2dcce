/*
 * Contracts for Id-keyed commands: console commands that validate and run string arguments,
 * optionally with event data, plus an all-players targeting flag.
 */
using System.Collections.Generic;
using EventsIO.Interfaces;

namespace ModHelper.Interfaces
{
	public interface ICommand
	{
		string Id { get; }
	}

	public interface IConsoleCommand
	{
		string Id { get; }

		bool Execute(IEnumerable<string> args);

		bool IsValidCommandArgs(IEnumerable<string> args);
	}

	public interface IConsoleCommandWithData : IConsoleCommand
	{
		bool Execute(IEnumerable<string> args, IEventsData data);
	}

	public interface ICommandTargets
	{
		bool IsAllPlayers { get; }
	}
}
