/*
 * Exposes the app version as a string and returns the IGameInfo for a given GameNames value.
 */
using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
	public interface ICommonInfo
	{
		string GetAppVersion();

		IGameInfo GetGameInfo(GameNames name);
	}
}
