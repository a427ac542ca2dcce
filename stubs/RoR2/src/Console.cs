// Stand-in for the game's console (namespaces RoR2, RoR2.Console), not the game: a command's arguments and the
// cheats console variable, written from what the mod calls.
using System.Collections.Generic;

namespace RoR2
{
    /// <summary>Arguments of a console command: the user's words after the command name, and who sent it.</summary>
    public struct ConCommandArgs
    {
        public List<string> userArgs;
        public NetworkUser sender;

        public int Count => userArgs.Count;

        public string this[int index] => userArgs[index];
    }
}

namespace RoR2.Console
{
    /// <summary>The console variable that allows cheats; off when the game starts.</summary>
    public class CheatsConVar
    {
        public static readonly CheatsConVar instance = new CheatsConVar();

        private bool _boolValue;

        public bool boolValue => _boolValue;

        public void SetString(string newValue) => _boolValue = int.TryParse(newValue, out var value) && value != 0;
    }
}
