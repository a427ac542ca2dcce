/*
 * Debug trigger that logs and shows a two-second help text the first time Execute runs. Afterwards
 * isActivated makes every call return at once, and nothing in the class resets it.
 */
using GardaTec.Services;
using GTA;
using GTA.Math;
using GTA.UI;
using ModHelper;
using WebSocketSharp;

namespace GardaTec.Events
{
    internal class SpawnTestCar
    {
        private bool isActivated;

        public SpawnTestCar()
        {
            isActivated = false;
        }

        public void Execute()
        {
            if (isActivated)
            {
                return;
            }

            isActivated = true;
            ServiceProvider.inst.logger.LogInfo("test key trigger");
            Screen.ShowHelpText("test key", 2000);
        }
    }
}
