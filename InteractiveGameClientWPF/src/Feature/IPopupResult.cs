/*
 * Generic popup result exposing HasValue, GetResult, and a GetResultOrDefault that takes a
 * fallback value of type T.
 */
namespace InteractiveGameClientWPF.Feature
{
	public interface IPopupResult<T>
	{
		T GetResult();
		T GetResultOrDefault(T defaultValue);
		bool HasValue { get; }
	}
}
