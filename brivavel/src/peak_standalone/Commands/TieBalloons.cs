/*
 * Command that ties balloons to the local character, reading how many from the first argument as
 * an int with a default of 3.
 */
using ModHelper.Interfaces;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Photon.Pun;
using System.Collections.Generic;

namespace peak_standalone.Commands
{
    internal class TieBalloons : SyncLocalCommand, IInternalStandaloneCommand
    {
        public string Id => "tie_ballons";

        public bool Execute(IEnumerable<string> args)
        {
            int balloonsCount = ArgsReaderFactory.NewReader(args).ReadInt(3);
            
            // A count of zero or less skips the loop and ties nothing.
            for (int i = 0; i < balloonsCount; i++)
            {
                Character.localCharacter.refs.balloons.TieNewBalloon(0);
            }
            
            return true; // exit fast
        }
    }
}
