/*
 * Adds a signed amount of money to the player, read from the first argument with 50000 as the
 * reader's default, and floors the result at zero.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class GiveMoney : IStoryModeConsoleCommand
    {
        public string Id => "give_money";

        public bool Execute(IEnumerable<string> args)
        {
            var argEnumerator = args?.GetEnumerator();
            var money = HelperServices.inst.commandArgsReader.ReadInt(argEnumerator, 50000);

            ActivateGiveMoney(money);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateGiveMoney(int money)
        {
            Tools.Log($"parsed money = {money}");

            // A negative amount can take money away; for example 300 held and -1000 given sums to
            // -700, so the balance is set to 0 instead.
            if (GTA.Game.Player.Money + money <= 0)
            {
                GTA.Game.Player.Money = 0;
            }
            else
            {
                GTA.Game.Player.Money += money;
            }
        }
    }
}
