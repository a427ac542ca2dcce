/*
 * Parses strings into enums and booleans, falling back to a default on failure.
 */
namespace ModHelper.Interfaces
{
	public interface IParseManager
	{
		bool TryParseEnum<TEnum>(string arg, out TEnum result, TEnum defaultValue = default);

		bool TryParseBool(string arg, out bool result, bool defaultValue = false);
	}
}
