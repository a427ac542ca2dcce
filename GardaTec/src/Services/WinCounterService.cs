/*
 * Counts wins and, from construction onward, draws "wins/WinLimit" (for example 2/5) on every
 * update through the shared emitter, which must be registered before this is built.
 */
using GardaTec.Data;
using GardaTec.Tools;

namespace GardaTec.Services
{
	class WinCounterService
	{
		private int winCounter;

		private Settings Settings => ServiceProvider.inst.settingsService.Settings;

		public WinCounterService()
		{
			ServiceProvider.inst.eventEmitter.ReplaceOrAddOnUpdateHandler("WinCounterService", OnUpdate);
		}

		public void OnUpdate(object sender, float dt)
		{
			HelperFX.DrawText($"{winCounter}/{Settings.WinLimit}");
		}

		public void AddWin() => winCounter++;

		public void DecriceWin() => winCounter--;
	}
}
