/*
 * A read-only key with a typed value, like one dictionary entry.
 */
namespace ModHelper.Interfaces
{
	public interface IDictionaryItem<T>
	{
		string Key { get; }

		T Value { get; }
	}
}
