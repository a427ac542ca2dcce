/*
 * Parses a string of data into a string-to-string dictionary.
 */
using System.Collections.Generic;
using EventsIO.Interfaces;

namespace ModHelper.Interfaces
{
	public interface IDictManager
	{
		Dictionary<string, string> ParseDict(string data);
	}
}
