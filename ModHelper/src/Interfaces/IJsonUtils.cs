/*
 * Deserializes an object of a class type from a file path or a string.
 */
using System.Runtime.CompilerServices;

namespace ModHelper.Interfaces
{
	public interface IJsonUtils
	{
		T FromFile<T>(string path) where T : class;

		T FromString<T>(string s) where T : class;
	}
}
