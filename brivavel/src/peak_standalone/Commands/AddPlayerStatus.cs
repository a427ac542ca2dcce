/*
 * Adds an amount of a named status to the local character's afflictions, reading the status name
 * and the amount from the command arguments. For "Hunger", when the character currently cannot get
 * hungry, any NoHunger affliction is removed before the status is added.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Peak.Afflictions;
using ModHelper;

namespace peak_standalone.Commands
{
    internal class AddPlayerStatus : SyncLocalCommand, IInternalStandaloneCommand
    {
        public string Id => "add_status";

        public bool Execute(IEnumerable<string> args)
        {
            // Arguments are read in order: the status name (default empty string), then the amount
            // (default 0).
            var reader = ArgsReaderFactory.NewReader(args);
            var statusText = reader.ReadString("");
            var statusValue = reader.ReadFloat(0);
            var statusType = GameUtils.NameToPlayerStatusType(statusText);

            // Only the exact text "Hunger" takes this branch, and it runs before AddStatus, so the
            // removal happens first.
            if (statusText == "Hunger" && !Character.localCharacter.refs.afflictions.canGetHungry)
            {
                ClearNoHunger();
            }

            Character.localCharacter.refs.afflictions.AddStatus(
                statusType,
                statusValue,
                false,
                true,
                true,
                false,
                false
            );
            return true;
        }

        /// <summary>
        /// Looks up the NoHunger affliction and removes it if present; if it is absent, nothing
        /// happens.
        /// </summary>
        private void ClearNoHunger()
        {
            Affliction noHungerAffliction;
            if (Character.localCharacter.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.NoHunger, out noHungerAffliction))
            {
                Character.localCharacter.refs.afflictions.RemoveAffliction(noHungerAffliction, false, true);
            }
        }
    }
}
