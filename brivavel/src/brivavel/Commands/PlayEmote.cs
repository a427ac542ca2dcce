/*
 * Makes the local player play an emote while gameplay input is off. Execute first takes the player
 * out of a golf cart, disables Gameplay controls, and schedules a timer that re-enables them after
 * the duration. It then resolves the emote name and calls SetEmoteToPlay.
 */
using brivavel.Commands.Interfaces;
using ModHelper;
using System.Collections.Generic;
using System.Linq;
using System;
using brivavel.Services;
using ModHelper.Utilities;

namespace brivavel.Commands
{
    internal class PlayEmote : IInternalStandaloneCommand, IForceEnd
    {
        public string Id => "play_emote";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        public bool IsActive { get; private set; } = false;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var emoteName = reader.ReadString("");
            var durationInSec = reader.ReadFloat(2f);

            PlayerInfo player = GameUtils.GetCurrentPlayer();
            player.ExitGolfCart(GolfCartExitType.WAS_BUSY_TOO_LONG); // fix issue when player applied this command while sitting on golf cart


            // The timer is scheduled before the name is resolved. Input is locked for the full
            // duration, 2 seconds by default, whichever emote ends up playing.
            IsActive = true;
            InputManager.Controls.Gameplay.Disable();
            ServiceProvider.inst.scheduleManager.NewTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    InputManager.Controls.Gameplay.Enable();
                    Utils.logger.LogInfo(Id + " ends");
                },
            });

            Utils.logger.LogInfo($"try to play emote '{emoteName}'");
            // The literal "random", and any name Enum.TryParse rejects (including the empty
            // default), both lead to a random emote other than None. Parsing is case-sensitive.
            if (emoteName == "random")
            {
                var emote = GetRandomEmote();
                player.SetEmoteToPlay(emote);
                Utils.logger.LogInfo($"random selected '{emote}'");
                return true;
            }

            if (!Enum.TryParse<Emote>(emoteName, out var result))
            {
                Utils.logger.LogWarning($"can't parse '{emoteName}', use random");
                result = GetRandomEmote();
            }
            player.SetEmoteToPlay(result);
            return true;
        }

        private Emote GetRandomEmote()
        {
            var itemsList = Enum.GetValues(typeof(Emote)).Cast<Emote>().Where(e => e != Emote.None).ToList();
            return itemsList.GetRandomItemFromList();
        }

        /// <summary>
        /// Passes this Id to the scheduler's immediate finish, the same Id the Gameplay-restoring
        /// timer was registered under.
        /// </summary>
        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
